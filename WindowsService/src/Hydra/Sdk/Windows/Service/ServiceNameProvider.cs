namespace Hydra.Sdk.Windows.Service
{
    /// <summary>
    /// Provides the ServiceNameProvider class which allows to get and set the service name.
    /// </summary>
    static class ServiceNameProvider
    {
        /// <summary>
        /// Set only by Main from the second argument. It stays null when the process runs as the
        /// service.
        /// </summary>
        public static string Name { get; set; }
    }
}
