using Newtonsoft.Json;


namespace Hydra.Sdk.Backend.Response
{
    /// <summary>
    /// Current user's subscriber details; null when the call failed.
    /// </summary>
    public class GetCurrentUserResponse : BaseApiResult
    {
        public GetCurrentUser.Subscriber Subscriber { get; set; }
    }
}
