// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System;
using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    /// <summary>
    /// The engine's tunnel object, registered in the running object table by hydra.exe.
    /// </summary>
    [ComImport]
    [Guid("670891d2-a03c-403b-a220-849bd648f622")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITunnelManager
    {
        void AssignController([MarshalAs(UnmanagedType.Interface)] ITunnelController controller);

        void AssignConfiguration([MarshalAs(UnmanagedType.BStr)] string configuration);

        void AssignInterfaceConfiguration([MarshalAs(UnmanagedType.BStr)] string localAddress, [MarshalAs(UnmanagedType.BStr)] string remoteAddress, [MarshalAs(UnmanagedType.BStr)] string mask);

        void AssignDnsAddress([MarshalAs(UnmanagedType.BStr)] string address);

        [return: MarshalAs(UnmanagedType.BStr)]
        string DebugGetConfiguration();

        void AssignPemCertificate([MarshalAs(UnmanagedType.BStr)] string certificate);

        void AssignIsolatedStoragePath([MarshalAs(UnmanagedType.BStr)] string path);

        NETWORK_DEVICE_INFO InitNetworkDevice(NetworkDevice networkDevice, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] supportedAdapters);

        void EnableIPLeakPrevention([MarshalAs(UnmanagedType.VariantBool)] bool enable);

        void EnableAuditOutstandingSockets([MarshalAs(UnmanagedType.VariantBool)] bool enable);

        void EnableAuditTraffic([MarshalAs(UnmanagedType.VariantBool)] bool enable);

        void EnableFireshieldDomainBlocked([MarshalAs(UnmanagedType.VariantBool)] bool enable);

        void EnableDhcp([MarshalAs(UnmanagedType.VariantBool)] bool enable);

        void Start();

        CONNECTION_INFO QueryConnectionInfo();

        TRAFFIC_COUNTERS QueryTrafficCounters();

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)]
        SOCKET_INFO[] QueryOutstandingSockets();

        Guid QuerySessionId();

        PROTECTED_SOCKET_INFO CreateProtectedSocket(int processId);

        void ReleaseProtectedSocket(uint handle);

        void Quit(int exitCode);

        VERSION_INFO GetVersionInfo();
    }
}
