using System.Collections.Generic;

namespace Hydra.Sdk.Windows.Config
{
    /// <summary>
    /// The whole throttling setup sent to the service in one "configure" command.
    /// </summary>
    public class ThrottlingConfiguration
    {
        public bool IsEnabled { get; set; }

        public SpeedLimit GlobalSpeedLimit { get; set; }

        public List<SpeedLimit> SpeedLimits { get; set; } = new List<SpeedLimit>();
    }
}
