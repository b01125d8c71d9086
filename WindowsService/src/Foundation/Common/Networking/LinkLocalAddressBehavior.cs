/*
 * Settings numbered 0 to 2, plus Unchanged at -1, outside that range.
 */
namespace WindowsService.Foundation.Common.Networking
{
    public enum LinkLocalAddressBehavior
    {        
        AlwaysOff = 0,
        Delayed = 1,
        AlwaysOn = 2,
        Unchanged = -1
    }
}
