using System.Collections.Generic;

namespace Hydra.Sdk.Backend.Response
{
    /// <summary>
    /// Support emails, IP addresses and a bypass hash; all null on failure.
    /// </summary>
    public class GetRemoteConfigResponse : BaseApiResult
    {
        public List<string> SupportEmails { get; set; }

        public List<string> IpAddresses { get; set; }

        public string ByPassHash { get; set; }
    }
}
