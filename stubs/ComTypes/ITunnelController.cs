// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    /// <summary>
    /// The callbacks the engine makes to the object passed to ITunnelManager.AssignController.
    /// </summary>
    [ComImport]
    [Guid("3e5169d9-2626-41e5-938a-b98f5214fcd3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITunnelController
    {
        void NotifyState(TunnelState state);

        void NotifyError(TunnelError error);

        void NotifyFin();

        void NotifyExit(int exitCode);

        void AuditSocketCreate([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] byte[] sockAddr, byte protocol);

        void AuditSocketClose([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] byte[] sockAddr, byte protocol);

        void AuditTraffic(TRAFFIC_COUNTERS counters);

        void FireshieldDomainBlocked(uint domainsBlockedCount);

        void FireshieldUnsafeResource(UNSAFE_BLOCKED_RESOURCE unsafeResource);
    }
}
