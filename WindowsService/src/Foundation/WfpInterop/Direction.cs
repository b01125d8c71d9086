/*
 * Traffic direction as integers; Outbound is zero, so it is the default.
 */
namespace WindowsService.Foundation.WfpInterop
{
    enum Direction
    {
        Outbound = 0,   // FWP_DIRECTION_OUTBOUND
        Inbound = 1,    // FWP_DIRECTION_INBOUND
    }
}
