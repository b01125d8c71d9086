namespace Hydra.Sdk.Windows.Services
{
    /// <summary>
    /// Applies the connection rules on demand.
    /// </summary>
    public interface IRulesService
    {
        void ForceCheck();

        void ForceReconnect();
    }
}
