namespace WindowsService.Foundation.Firewall.Events
{
    /// <summary>
    /// Carries only the driver's connection id; the TCP and UDP parameters build on it.
    /// </summary>
    internal class ConnectionIdEventParameters : IConnectionIdEventParameters
    {
        public ConnectionIdEventParameters(ulong id)
        {
            ConnectionId = id;
        }

        public ulong ConnectionId { get; }
    }
}
