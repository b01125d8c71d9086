/*
 * Notification kinds 0 to 3, implicit after MibParameterNotification at 0.
 */
namespace WindowsService.Foundation.Common.Networking
{
    internal enum MibNotificationType
    {
        MibParameterNotification = 0,
        MibAddInstance,
        MibDeleteInstance,
        MibInitialNotification
    }
}
