using System.Collections.Generic;
using Hydra.Sdk.Windows.Reporting.Model;

namespace Hydra.Sdk.Windows.Reporting.Comparer
{
    /// <summary>
    /// Messages are equal when they carry the same event: type, timestamp and connection attempt id.
    /// Send status, date and attempts are left out, so a message read back from the file equals the
    /// one that was stored.
    /// </summary>
    public class ReportMessageComparer : IEqualityComparer<ReportMessage>
    {
        public bool Equals(ReportMessage x, ReportMessage y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x?.ReportingEvent == null || y?.ReportingEvent == null)
            {
                return false;
            }

            return x.ReportingEvent.EventType == y.ReportingEvent.EventType
                   && x.ReportingEvent.Timestamp == y.ReportingEvent.Timestamp
                   && x.ReportingEvent.Properties?.Caid == y.ReportingEvent.Properties?.Caid;
        }

        public int GetHashCode(ReportMessage obj)
        {
            return obj?.ReportingEvent?.Timestamp.GetHashCode() ?? 0;
        }
    }
}
