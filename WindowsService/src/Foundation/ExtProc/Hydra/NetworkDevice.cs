/*
 * Device choice for the process; Auto is 0, the enum's default.
 */
namespace WindowsService.Foundation.ExtProc.Hydra
{
    internal enum NetworkDevice
    {
        Auto = 0,
        Wfp,
        TunTap
    }
}
