/*
 * Wraps a VPN protocol name string. The two presets name the TCP and UDP types, and other names
 * can be passed to the constructor.
 */
using System;

namespace Backend.UserApi.Misc
{
    public class ProtocolType
    {
        public ProtocolType(string vpnType){
            Type = vpnType;
        }

        public virtual string Type { get; }

        public static readonly ProtocolType HydraTcp = new ProtocolType("hydra-tcp");
        public static readonly ProtocolType HydraUdp = new ProtocolType("hydra-udp");
    }
}
