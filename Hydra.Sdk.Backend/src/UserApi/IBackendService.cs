/*
 * Declares the backend user API as asynchronous calls, each mapping a parameter object to its own
 * typed response; UseProxy is a shared setting that decides whether those requests go through the
 * system proxy.
 */
using System.Threading.Tasks;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Backend.Response;

namespace Backend.UserApi
{
    public interface IBackendService
    {
        /// <summary>
        /// Whether requests go through the system proxy; true unless set otherwise.
        /// </summary>
        bool UseProxy { get; set; }

        Task<LoginResponse> LoginAsync(LoginParams parameters);

        /// <summary>
        /// Takes the same ProvideParams type as ProvideAsync, so one parameter object can serve
        /// both calls.
        /// </summary>
        Task<GetCredentialsResponse> GetCredentialsAsync(ProvideParams parameters);

        Task<ProvideResponse> ProvideAsync(ProvideParams parameters);

        /// <summary>
        /// The carrier's access token is optional here but required for the current user.
        /// </summary>
        Task<NodesResponse> NodesAsync(NodesParams parameters);

        Task<LocationsResponse> LocationsAsync(LocationsParams parameters);

        Task<GetVerifyResponse> VerifyAsync(VerifyParam parameters);

        Task<LogoutResponse> LogoutAsync(LogoutParams parameters);

        /// <summary>
        /// This and GetConfigAsync take no parameters, unlike every other call here.
        /// </summary>
        Task<GetIsConnectedResponse> IsVpnAsync();

        Task<GetConfigResponse> GetConfigAsync();

        Task<CountersResponse> CountersAsync(CountersParams parameters);

        Task<RemainingTrafficResponse> RemainingTrafficAsync(RemainingTrafficParams parameters);

        Task<RemoteConfigResponse> RemoteConfigAsync(RemoteConfigParams parameters);

        Task<PurchaseResponse> PurchaseAsync(PurchaseParams parameters);

        Task<CurrentResponse> CurrentAsync(CurrentParams parameters);

        Task<BypassDomainsResponse> BypassDomainsAsync(BypassDomainsParams parameters);

        Task<NetworkRulesResponse> NetworkRulesAsync(NetworkRulesParams parameters);
    }
}
