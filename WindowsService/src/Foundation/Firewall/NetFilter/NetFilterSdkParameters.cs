/*
 * Holds a settable driver name and a fixed handler-thread count of zero for the SDK parameters
 * interface.
 */
namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkParameters : INetFilterSdkParameters
    {
        public string DriverName { get; set; }

        public uint HandlerThreads => 0;
    }
}
