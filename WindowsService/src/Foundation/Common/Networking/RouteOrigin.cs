/*
 * Route origins numbered 0 to 4 in declaration order, starting from Manual.
 */
namespace WindowsService.Foundation.Common.Networking
{
    internal enum RouteOrigin
    {
        Manual = 0,
        WellKnown,
        Dhcp,
        RouterAdvertisement,
        V6ToV4
    }
}
