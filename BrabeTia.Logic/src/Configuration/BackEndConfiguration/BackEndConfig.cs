using System.Configuration;

namespace BrabeTia.Logic.Configuration.BackEndConfiguration
{
    /// <summary>
    /// The VPN backend the client signs in to, from the host application's appSettings.
    /// </summary>
    public static class BackEndConfig
    {
        /// <summary>
        /// The carrier (VPN project) of anonymous sign-in: appSettings "BackEndCarrierId".
        /// </summary>
        public static string CarrierId => ConfigurationManager.AppSettings["BackEndCarrierId"];

        /// <summary>
        /// The backend's base address, e.g. http://127.0.0.1:port/: appSettings "BackEndAddress".
        /// </summary>
        public static string Address => ConfigurationManager.AppSettings["BackEndAddress"];
    }
}
