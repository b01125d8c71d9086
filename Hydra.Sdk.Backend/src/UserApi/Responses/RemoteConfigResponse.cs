using System.Collections.Generic;

namespace Backend.UserApi.Responses
{
    /// <summary>
    /// Support emails, IP addresses and a bypass hash; all null on failure.
    /// </summary>
    public class RemoteConfigResponse : BaseResponse
    {
        public List<string> SupportEmails { get; set; }

        public List<string> IpAddresses { get; set; }

        public string ByPassHash { get; set; }

        /// <summary>
        /// Hash of the carrier's network rules list ("files.cnl"); unset when absent.
        /// </summary>
        public string ClientNetworksListHash { get; set; }

        /// <summary>
        /// The whole remote config reply, from which the SDK picks its config patches by key.
        /// </summary>
        public string PatchData { get; set; }
    }
}
