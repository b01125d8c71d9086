using System;
using System.Collections.Generic;

namespace Hydra.Sdk.Windows.Config
{
    /// <summary>
    /// Throttling limit of one client, in bytes per second; a negative value means unlimited.
    /// </summary>
    public class SpeedLimit
    {
        public Guid ClientId { get; set; }

        public double In { get; set; }

        public double Out { get; set; }

        /// <summary>
        /// Processes the limit applies to.
        /// </summary>
        public List<ThrottledProcess> ProcessesList { get; set; } = new List<ThrottledProcess>();
    }

    /// <summary>
    /// A process put under a speed limit, by its executable name.
    /// </summary>
    public class ThrottledProcess
    {
        public string ProcessName { get; set; }
    }
}
