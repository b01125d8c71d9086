/*
 * Flags enum whose values equal NF_FILTERING_FLAG up to NF_CONTROL_FLOW, so casting keeps the
 * numbers; Block | ControlFlow is 513. Allow is zero, so HasFlag(Allow) is always true.
 */
using System;

namespace WindowsService.Foundation.Firewall.Rules
{
    [Flags]
    internal enum FilteringFlags
    {
        Allow                     = 0,
        Block                     = 1,
        Filter                    = 2,
        Suspended                 = 4,
        Offline                   = 8,
        IndicateConnectRequests   = 16, 
        DisableRedirectProtection = 32, 
        PendConnectRequest        = 64, 
        FilterAsIPPackets         = 128,
        ReadOnly                  = 256,
        ControlFlow               = 512
    }
}
