using BrabeTia.Logic.Model;

namespace BrabeTia.Logic.Vpn.Traffic
{
    public interface ITrafficDataFormatter
    {
        /// <summary>
        /// Adds size suffix to bytes (B, KB, MB, GB)
        /// </summary>
        string Format(long bytes);

        /// <summary>
        /// Devides bytes for chuncks and divides them (GB, MB, KB)
        /// </summary>
        TrafficViewModel FormatToPair( long bytes);
    }
}
