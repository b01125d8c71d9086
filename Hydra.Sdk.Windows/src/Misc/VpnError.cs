/*
 * Mutable pair of an error category and a numeric error code.
 */
using Hydra.Sdk.Windows.Enum;

namespace Hydra.Sdk.Windows.Misc
{
    public class VpnError
    {
        public VpnErrorCategory Category { get; set; }

        public int Code { get; set; }
    }
}
