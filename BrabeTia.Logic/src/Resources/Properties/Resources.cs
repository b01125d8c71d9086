namespace BrabeTiaLogic.Resources.Properties
{
    /// <summary>
    /// Texts shown by the client logic.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Name shown for a wired (non Wi-Fi) network.
        /// </summary>
        public static string DefaultNetworkNameLan => "Local network";
    }
}
