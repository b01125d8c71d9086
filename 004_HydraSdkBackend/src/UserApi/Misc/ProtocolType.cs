using System;

namespace Hydra.Sdk.Backend.Misc
{
    /// <summary>
    /// Named VPN protocol; only the two static instances below are defined here.
    /// </summary>
    class VpnType
    {
        public VpnType(string vpnType){
            Type = vpnType;
        }

        public virtual string Type { get; }

        public static readonly VpnType HydraTcp = new VpnType("hydra-tcp");
        public static readonly VpnType HydraUdp = new VpnType("hydra-udp");
    }
}
