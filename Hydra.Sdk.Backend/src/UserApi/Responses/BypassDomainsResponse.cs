using System.Collections.Generic;

namespace Backend.UserApi.Responses
{
    /// <summary>
    /// Domains the carrier routes past the tunnel; null when the call failed.
    /// </summary>
    public class BypassDomainsResponse : BaseResponse
    {
        public List<string> Domains { get; set; }
    }
}
