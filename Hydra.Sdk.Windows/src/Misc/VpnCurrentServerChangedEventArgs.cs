namespace Hydra.Sdk.Windows.Misc
{
    /// <summary>
    /// Raised when a provide assigns another server.
    /// </summary>
    public class VpnCurrentServerChangedEventArgs : System.EventArgs
    {
        public VpnCurrentServerChangedEventArgs(CurrentServerInfo currentServer)
        {
            CurrentServer = currentServer;
        }

        public CurrentServerInfo CurrentServer { get; }
    }
}
