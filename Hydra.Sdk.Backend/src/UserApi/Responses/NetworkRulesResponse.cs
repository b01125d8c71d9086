namespace Backend.UserApi.Responses
{
    /// <summary>
    /// The carrier's network rules as the JSON array text the SDK caches and parses; null when
    /// the call failed.
    /// </summary>
    public class NetworkRulesResponse : BaseResponse
    {
        public string Rules { get; set; }
    }
}
