using Backend.UserApi.Misc;
using Backend.UserApi.Model.Nodes;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi.Parameters
{
    /// <summary>
    /// Custom locations of a carrier for one protocol; the carrier's token and the protocol are
    /// required.
    /// </summary>
    public sealed class LocationsParams : BaseRequestParam
    {
        public LocationsParams(Carrier carrier, ProtocolType protocolType)
        {
            Carrier = carrier;
            ProtocolType = protocolType;
            ThrowIfNotIntegral();
        }

        public Carrier Carrier { get; }
        public ProtocolType ProtocolType { get; }

        public override void ThrowIfNotIntegral()
        {
            (Carrier?.Token).ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(Carrier.Token)));
            ProtocolType.ThrowIfNull(RequestParametersException.Create(nameof(ProtocolType)));
        }
    }
}
