using Hydra.Sdk.Windows.EventArgs;

namespace Hydra.Sdk.Windows.Misc
{
    /// <summary>
    /// Carries the traffic counters the service last reported.
    /// </summary>
    public class VpnStatisticsChangedEventArgs : System.EventArgs
    {
        public VpnStatisticsChangedEventArgs(VpnStatistics data)
        {
            Data = data;
        }

        public VpnStatistics Data { get; }
    }
}
