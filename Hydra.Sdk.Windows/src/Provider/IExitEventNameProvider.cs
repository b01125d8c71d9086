namespace Hydra.Sdk.Windows.Provider
{
    /// <summary>
    /// Name of the event that tells the engine to exit.
    /// </summary>
    public interface IExitEventNameProvider
    {
        string ExitEventName { get; }
    }
}
