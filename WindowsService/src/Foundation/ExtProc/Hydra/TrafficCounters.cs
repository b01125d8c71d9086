namespace WindowsService.Foundation.ExtProc.Hydra
{
    /// <summary>
    /// Bytes received (Rx) and sent (Tx) through the tunnel.
    /// </summary>
    internal sealed class TrafficCounters
    {
        internal long Rx { get; set; }

        internal long Tx { get; set; }
    }
}
