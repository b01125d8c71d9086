using Hydra.Sdk.Backend.Misc;

namespace Hydra.Sdk.Backend.Response
{
    /// <summary>
    /// Holds provide credentials; the property stays null on failure.
    /// </summary>
    public class GetProvideResponse : BaseApiResult
    {
        public VpnProvideCredentials VpnProvideCredentials { get; set; }
    }
}
