/*
 * Error detail for disconnect events. A new instance has the default Category and code 0.
 */
namespace Hydra.Sdk.Vpn2.Service.ErrorHandling
{
    public class VpnError
    {
        public VpnErrorCategory Category { get; set; }
        public int Code { get; set; }
    }
}
