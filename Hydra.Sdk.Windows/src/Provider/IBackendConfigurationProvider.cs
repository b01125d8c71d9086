namespace Hydra.Sdk.Windows.Provider
{
    /// <summary>
    /// Backend settings of this installation: the carrier can change at run time, the device and
    /// application version cannot.
    /// </summary>
    public interface IBackendConfigurationProvider
    {
        string ApplicationVersion { get; }

        string CarrierId { get; }

        string DeviceId { get; }

        void UpdateCarrierId(string carrierId);
    }
}
