using System.Threading.Tasks;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Backend.Response;

namespace Hydra.Sdk.Backend.Service
{
    /// <summary>
    /// Contract for the partner backend; each call returns a response object carrying a
    /// ResponseResult rather than throwing for backend errors.
    /// </summary>
    public interface IPartnerBackendService
    {
        Task<PostLoginResponse> LoginAsync(LoginParam parameters);

        Task<GetCredentialsResponse> GetCredentialsAsync(GetCredentialsParam parameters);

        /// <summary>
        /// Takes the same parameter type as GetCredentialsAsync.
        /// </summary>
        Task<GetProvideResponse> GetProvideAsync(GetCredentialsParam parameters);

        /// <summary>
        /// The access token is optional here but required for the current user.
        /// </summary>
        Task<GetCountriesResponse> GetCountriesAsync(string accessToken = null);

        Task<GetVerifyResponse> VerifyAsync(VerifyParam parameters);

        Task<GetLogoutResponse> LogoutAsync(LogoutRequestParam parameters);

        Task<GetIsConnectedResponse> IsConnectedAsync();

        Task<GetConfigResponse> GetConfigAsync();

        Task<GetCountersResponse> GetTrafficCountersAsync(GetCountersRequestParam parameters);

        Task<GetRemainingTrafficResponse> GetRemainingTrafficAsync(GetRemaningTrafficParam parameters);

        Task<GetRemoteConfigResponse> GetRemoteConfigAsync(RemoteConfigParam parameters);

        Task<PostPurchaseResponse> PostPurchaseAsync(PurchaseParam parameters);

        Task<GetCurrentUserResponse> GetCurrentUserAsync(string accessToken);
    }
}
