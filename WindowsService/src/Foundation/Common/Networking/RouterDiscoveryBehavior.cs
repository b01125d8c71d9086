/*
 * Settings numbered 0 to 2, plus Unchanged at -1, outside that range.
 */
namespace WindowsService.Foundation.Common.Networking
{
    public enum RouterDiscoveryBehavior
    {        
        Disabled = 0,
        Enabled = 1,
        Dhcp = 2,
        Unchanged = -1
    }
}
