/*
 * Four states numbered 0 to 3, starting from Idle.
 */
namespace WindowsService.Foundation.ExtProc.Hydra
{
    internal enum OperationalState
    {
        Idle = 0,
        Connecting,
        Connected,
        Disconnected
    }
}
