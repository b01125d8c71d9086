using Backend.UserApi.Model.Nodes;

namespace Hydra.Sdk.Windows.Services
{
    /// <summary>
    /// The carrier whose rules apply.
    /// </summary>
    public interface IMultiCarrierService
    {
        Carrier CurrentCarrier { get; set; }
    }
}
