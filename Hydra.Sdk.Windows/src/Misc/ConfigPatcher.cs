using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Windows.Misc
{
    /// <summary>
    /// Picks config patches out of the remote config reply.
    /// </summary>
    internal static class ConfigPatcher
    {
        /// <summary>
        /// Returns the JSON text of the reply's top-level section named key (e.g. "sd",
        /// "fireshield"); null when there is no data or no such section.
        /// </summary>
        internal static string FindConfigPatch(string patchData, string key)
        {
            if (string.IsNullOrWhiteSpace(patchData))
            {
                return null;
            }

            return JObject.Parse(patchData)[key]?.ToString(Formatting.None);
        }
    }
}
