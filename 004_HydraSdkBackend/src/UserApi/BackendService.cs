using System;
using System.Threading.Tasks;
using Hydra.Sdk.Backend.Extension;
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Backend.Proxy;
using Hydra.Sdk.Backend.Response;
using Hydra.Sdk.Common.Extension;
using Hydra.Sdk.Windows.IoC;

namespace Hydra.Sdk.Backend.Service
{
    /// <summary>
    /// Facade over the partner backend proxy: checks request parameters up front and turns bad
    /// input into a failed result instead of throwing.
    /// </summary>
    internal class PartnerBackendService : IPartnerBackendService
    {
        private readonly PartnerBackendServiceProxy vpnPartnerBackendServiceProxy;

        public PartnerBackendService()
        {
            // The proxy comes from the shared container, so its base URL is fixed by whatever was
            // registered there before this service is built.
            vpnPartnerBackendServiceProxy = HydraIoc.Container.Resolve<PartnerBackendServiceProxy>();
        }

        /// <summary>
        /// Logout
        /// </summary>
        public Task<GetLogoutResponse> LogoutAsync(LogoutRequestParam parameters)
        {
            // A parameter set that fails its integrity check never reaches the network; the caller
            // gets a completed task whose result carries the check's message.
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<GetLogoutResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.LogoutAsync(parameters);
        }

        /// <summary>
        /// Is connected
        /// </summary>
        public Task<GetIsConnectedResponse> IsConnectedAsync()
        {
            // No parameters to check, so the call goes straight to the proxy.
            return vpnPartnerBackendServiceProxy.IsConnectedAsync();
        }

        /// <summary>
        /// Get config
        /// </summary>
        public Task<GetConfigResponse> GetConfigAsync()
        {
            return vpnPartnerBackendServiceProxy.GetConfigAsync();
        }

        /// <summary>
        /// Get traffic counters
        /// </summary>
        public Task<GetCountersResponse> GetTrafficCountersAsync(GetCountersRequestParam parameters)
        {
            // Only this wrapper checks the counter parameters; the proxy method itself does not
            // check them again.
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<GetCountersResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.GetCounters(parameters);
        }

        /// <summary>
        /// Login
        /// </summary>
        public Task<PostLoginResponse> LoginAsync(LoginParam parameters)
        {
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<PostLoginResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.LoginAsync(parameters);
        }

        /// <summary>
        /// Get countries
        /// </summary>
        public Task<GetCountriesResponse> GetCountriesAsync(string accessToken = null)
        {
            // A null token is allowed here; the proxy then leaves the access_token query value out
            // entirely.
            return vpnPartnerBackendServiceProxy.GetCountriesAsync(accessToken);
        }

        /// <summary>
        /// Authenticate
        /// </summary>
        public Task<GetVerifyResponse> VerifyAsync(VerifyParam parameters)
        {
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<GetVerifyResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.VerifyAsync(parameters);
        }

        /// <summary>
        /// Get provide with certificate
        /// </summary>
        /// <param name="parameters">Parameters for the request</param>
        /// <returns>Credentials about provide</returns>
        public Task<GetProvideResponse> GetProvideAsync(GetCredentialsParam parameters)
        {
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<GetProvideResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.GetProvideAsync(parameters);
        }

        /// <summary>
        /// Get credentials
        /// </summary>
        public Task<GetCredentialsResponse> GetCredentialsAsync(GetCredentialsParam parameters)
        {
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<GetCredentialsResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.GetCredentialsAsync(parameters);
        }

        /// <summary>
        /// Remaining traffic
        /// </summary>
        public Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(GetRemaningTrafficParam parameters)
        {
            // As with counters, only this wrapper checks the parameters; the proxy sends them as
            // given.
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<GetRemainingTrafficResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.GetRemainingTrafficAsync(parameters);
        }

        /// <summary>
        /// Get remote config
        /// </summary>
        public Task<GetRemoteConfigResponse> GetRemoteConfigAsync(RemoteConfigParam parameters)
        {
            // Remote config parameters are not checked here or in the proxy before the request is
            // built.
            return vpnPartnerBackendServiceProxy.GetRemoteConfig(parameters);
        }

        /// <summary>
        /// Post purchase
        /// </summary>
        public Task<PostPurchaseResponse> PostPurchaseAsync(PurchaseParam parameters)
        {
            // Purchase parameters are checked only here; the proxy method sends them without a
            // second check.
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<PostPurchaseResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.PostPurchaseAsync(parameters);
        }

        /// <summary>
        /// Get current user. Checks existing access token and returns if it's active along
        /// with currently logged in user's vpn usage details.
        /// </summary>
        public Task<GetCurrentUserResponse> GetCurrentUserAsync(string accessToken)
        {
            // The try turns the null-or-empty token exception, or any exception thrown while the
            // request is started, into a failed result, so callers never see a faulted task from
            // this method.
            try
            {
                accessToken.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(accessToken)));

                return vpnPartnerBackendServiceProxy.GetCurrentUserAsync(accessToken);
            }
            catch (Exception e)
            {
                return CreateErrorTaskResult<GetCurrentUserResponse>(e.Message);
            }
        }

        /// <summary>
        /// Builds an already-completed task holding a fresh result marked as failed. T needs a
        /// public parameterless constructor, or Activator throws.
        /// </summary>
        private Task<T> CreateErrorTaskResult<T>(string message) where T : BaseApiResult
        {
            return Task.FromResult(Activator.CreateInstance<T>().SetErrorState(message));
        }
    }
}
