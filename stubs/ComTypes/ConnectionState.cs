// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

namespace Foundation.ExtProc.Hydra.ComTypes
{
    public enum ConnectionState
    {
        ConnectionSuccessful = 0,
        ConnectionSocketError = 1,
        ConnectionUnexpectedClose = 2,
        ConnectionTimeout = 3,
        ConnectionErrorServerAuth = 4,
        ConnectionDisconnected = 5,
    }
}
