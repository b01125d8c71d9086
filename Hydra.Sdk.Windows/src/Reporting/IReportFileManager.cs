using System.Collections.Generic;
using Hydra.Sdk.Windows.Reporting.Events;
using Hydra.Sdk.Windows.Reporting.Model;

namespace Hydra.Sdk.Windows.Reporting
{
    /// <summary>
    /// Keeps the events that are not sent yet
    /// </summary>
    public interface IReportFileManager
    {
        List<ReportMessage> GetEventsFromFile();

        void SaveUnsentEvent(ReportingEvent reportingEvent);

        void DeleteSentEventsFromFile(List<ReportMessage> reportMessages);
    }
}
