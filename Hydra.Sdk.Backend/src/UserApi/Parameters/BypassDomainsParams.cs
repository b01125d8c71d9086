using Backend.UserApi.Model.Nodes;
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi.Parameters
{
    /// <summary>
    /// The carrier's bypass domains for a provided server; the carrier's token and the list hash are
    /// required.
    /// </summary>
    public sealed class BypassDomainsParams : BaseRequestParam
    {
        public BypassDomainsParams(Carrier carrier, VpnServerItem server, string hash)
        {
            Carrier = carrier;
            Server = server;
            Hash = hash;
            ThrowIfNotIntegral();
        }

        public Carrier Carrier { get; }
        public VpnServerItem Server { get; }
        public string Hash { get; }

        public override void ThrowIfNotIntegral()
        {
            (Carrier?.Token).ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(Carrier.Token)));
            Hash.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(Hash)));
        }
    }
}
