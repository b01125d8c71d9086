/*
 * Holds the domain and path of the page named by the "alert_page" entry of a fireshield patch.
 */
using System.Runtime.Serialization;

namespace Hydra.Sdk.Windows.Config.Model.PluginChain
{
    [DataContract]
    internal class AlertPage
    {
        [DataMember( Name = "domain" )]
        internal string Domain { get; set; }

        [DataMember( Name = "path" )]
        internal string Path { get; set; }
    }
}
