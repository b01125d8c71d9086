using System;

namespace Hydra.Sdk.Windows.Vpn.VpnStateMediator
{
    /// <summary>
    /// Life cycle of the engine process behind the service.
    /// </summary>
    [Flags]
    public enum VpnState
    {
        VpnProcessStarting = 1,
        VpnProcessStarted = 2,
        VpnProcessExited = 4,
        VpnProcessFailedToStart = 8,
        VpnDisabledState = VpnProcessExited | VpnProcessFailedToStart
    }
}
