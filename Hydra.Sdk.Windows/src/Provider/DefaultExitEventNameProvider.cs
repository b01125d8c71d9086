namespace Hydra.Sdk.Windows.Provider
{
    /// <summary>
    /// Gives back the name it was created with, null included.
    /// </summary>
    public class DefaultExitEventNameProvider : IExitEventNameProvider
    {
        public DefaultExitEventNameProvider(string exitEventName)
        {
            ExitEventName = exitEventName;
        }

        public string ExitEventName { get; }
    }
}
