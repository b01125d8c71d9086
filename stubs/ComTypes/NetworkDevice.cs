// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

namespace Foundation.ExtProc.Hydra.ComTypes
{
    public enum NetworkDevice
    {
        NetworkDeviceAuto = 0,
        NetworkDeviceWfp = 1,
        NetworkDeviceTunTap = 2,
    }
}
