/*
 * Outcome of a connection attempt: 0 is success, and 1 to 5 name the ways it failed or ended.
 */
namespace WindowsService.Foundation.ExtProc.Hydra
{
    internal enum ConnectionState
    {
        ConnectionSuccessful = 0,
        ConnectionSocketError,
        ConnectionUnexpectedClose,
        ConnectionTimeout,
        ConnectionErrorServerAuth,
        ConnectionDisconnected,
    }
}
