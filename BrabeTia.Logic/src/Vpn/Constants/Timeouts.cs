namespace BrabeTia.Logic.Vpn.Constants
{
    /// <summary>
    /// Values are in milliseconds and passed as int delays.
    /// </summary>
    public static class Timeouts
    {
        /// <summary>
        /// Милисекунды
        /// </summary>
        public const int Disconnecting = 1000;

        /// <summary>
        /// Used to prevent auto-connect from connection (kind of timeout between them).
        /// </summary>
        public const int AutomaticConnectDelay = 3000;
    }
}
