/*
 * Public entry point that forwards each user API call to a single PartnerBackendServiceProxy bound
 * to the server URI. Most methods first check the integrity of their parameters. When the check
 * fails, they return an already completed task holding an error-state response, so no request is
 * sent and the caller sees no exception. IsVpnAsync, GetConfigAsync, NodesAsync and
 * RemoteConfigAsync go straight to the proxy, and CurrentAsync checks only the access token.
 * UseProxy passes through to the proxy and applies to requests started after it is set.
 */
using System;
using System.Threading.Tasks;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;
using Hydra.Sdk.Backend.Extension;
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Backend.Proxy;
using Hydra.Sdk.Backend.Response;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi
{
    public class BackendService : IBackendService
    {
        private readonly PartnerBackendServiceProxy vpnPartnerBackendServiceProxy;

        /// <summary>
        /// Only the string form of the URI is kept, and a null serverUri throws here.
        /// </summary>
        public BackendService(Uri serverUri)
        {
            // Every request of this service goes to this base address.
            vpnPartnerBackendServiceProxy = new PartnerBackendServiceProxy(serverUri.ToString());
        }

        /// <summary>
        /// Each request reads the flag when it is created, so a change affects only later calls.
        /// </summary>
        public bool UseProxy
        {
            get => vpnPartnerBackendServiceProxy.UseProxy;
            set => vpnPartnerBackendServiceProxy.UseProxy = value;
        }

        /// <summary>
        /// Logout
        /// </summary>
        public Task<LogoutResponse> LogoutAsync(LogoutParams parameters)
        {
            // IsIntegral reports failure as a value instead of throwing, and its ErrorMessage
            // becomes the Error of the response.
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<LogoutResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.LogoutAsync(parameters);
        }

        /// <summary>
        /// Is connected
        /// </summary>
        public Task<GetIsConnectedResponse> IsVpnAsync()
        {
            // No checks: the proxy sends only the path and nocache.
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
        public Task<CountersResponse> CountersAsync(CountersParams parameters)
        {
            // Counters, remaining traffic and purchase are checked only here; the proxy methods
            // for them have no check of their own.
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<CountersResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.GetCounters(parameters);
        }

        /// <summary>
        /// Login
        /// </summary>
        public Task<LoginResponse> LoginAsync(LoginParams parameters)
        {
            // Login parameters are checked twice: here as a value, and again in the proxy through
            // ThrowIfNotIntegral.
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<LoginResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.LoginAsync(parameters);
        }

        /// <summary>
        /// Get countries
        /// </summary>
        public Task<NodesResponse> NodesAsync(NodesParams parameters)
        {
            // Only the carrier's token is passed on; a null token leaves access_token out of the
            // query.
            return vpnPartnerBackendServiceProxy.GetCountriesAsync(parameters.Carrier.Token);
        }

        /// <summary>
        /// Get custom locations
        /// </summary>
        public Task<LocationsResponse> LocationsAsync(LocationsParams parameters)
        {
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<LocationsResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.GetLocationsAsync(parameters);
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
        public Task<ProvideResponse> ProvideAsync(ProvideParams parameters)
        {
            // Provide and credentials take the same ProvideParams and the same check, but they
            // reach different backend paths.
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<ProvideResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.GetProvideAsync(parameters);
        }

        /// <summary>
        /// Get credentials
        /// </summary>
        public Task<GetCredentialsResponse> GetCredentialsAsync(ProvideParams parameters)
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
        public Task<RemainingTrafficResponse> RemainingTrafficAsync(RemainingTrafficParams parameters)
        {
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<RemainingTrafficResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.GetRemainingTrafficAsync(parameters);
        }

        /// <summary>
        /// Get remote config
        /// </summary>
        public Task<RemoteConfigResponse> RemoteConfigAsync(RemoteConfigParams parameters)
        {
            // No integrity check here; the proxy fills in a missing carrier id from configuration.
            return vpnPartnerBackendServiceProxy.GetRemoteConfig(parameters);
        }

        /// <summary>
        /// Post purchase
        /// </summary>
        public Task<PurchaseResponse> PurchaseAsync(PurchaseParams parameters)
        {
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<PurchaseResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.PostPurchaseAsync(parameters);
        }

        /// <summary>
        /// Get current user. Checks existing access token and returns if it's active along
        /// with currently logged in user's vpn usage details.
        /// </summary>
        public Task<CurrentResponse> CurrentAsync(CurrentParams parameters)
        {
            try
            {
                // A failed token check throws, and the catch below turns its message into a
                // completed error response.
                parameters.AccessToken.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(parameters.AccessToken)));

                return vpnPartnerBackendServiceProxy.GetCurrentUserAsync(parameters.AccessToken);
            }
            catch (Exception e)
            {
                // The catch covers only exceptions thrown before the task is returned. Failures of
                // the request itself already come back as error responses from ProxyRequest.
                return CreateErrorTaskResult<CurrentResponse>(e.Message);
            }
        }

        /// <summary>
        /// Get the carrier's bypass domains
        /// </summary>
        public Task<BypassDomainsResponse> BypassDomainsAsync(BypassDomainsParams parameters)
        {
            // Bypass domains and network rules are checked here and again in the proxy before any
            // request is built.
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<BypassDomainsResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.GetBypassDomainsAsync(parameters);
        }

        /// <summary>
        /// Get the carrier's network rules
        /// </summary>
        public Task<NetworkRulesResponse> NetworkRulesAsync(NetworkRulesParams parameters)
        {
            RequestParamsIntegrity integrity = parameters.IsIntegral();
            if (!integrity.IsIntegral)
            {
                return CreateErrorTaskResult<NetworkRulesResponse>(integrity.ErrorMessage);
            }

            return vpnPartnerBackendServiceProxy.GetNetworkRulesAsync(parameters);
        }

        /// <summary>
        /// Task.FromResult gives an already completed task, so callers await a failed validation
        /// the same way as a network reply.
        /// </summary>
        private Task<T> CreateErrorTaskResult<T>(string message) where T : BaseResponse
        {
            return Task.FromResult(Activator.CreateInstance<T>().SetErrorState(message));
        }
    }
}
