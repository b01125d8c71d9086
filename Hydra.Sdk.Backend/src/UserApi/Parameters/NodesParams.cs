using Backend.UserApi.Misc;
using Backend.UserApi.Model.Nodes;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi.Parameters
{
    /// <summary>
    /// Countries of a carrier; the carrier is required, its token may be empty as for the
    /// country list.
    /// </summary>
    public sealed class NodesParams : BaseRequestParam
    {
        public NodesParams(Carrier carrier, ProtocolType protocolType)
        {
            Carrier = carrier;
            ProtocolType = protocolType;
            ThrowIfNotIntegral();
        }

        public Carrier Carrier { get; }

        /// <summary>
        /// The country list is always asked for "hydra-tcp".
        /// </summary>
        public ProtocolType ProtocolType { get; }

        public override void ThrowIfNotIntegral()
        {
            Carrier.ThrowIfNull(RequestParametersException.Create(nameof(Carrier)));
        }
    }
}
