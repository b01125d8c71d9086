/*
 * Adapter states: Invalid at -1, Unknown at 0, then Ready through IPCollision as 1 to 6.
 */
namespace WindowsService.Foundation.Common.Networking
{
    internal enum NetworkAdapterStatus
    {
        Invalid = -1,
        Unknown = 0,
        Ready,
        Busy,
        Removed,
        Disabled,
        HardwareDisabled,
        IPCollision
    }
}
