/*
 * Sends connection events to the reporting service. ApplySettings must come before
 * StartEventSenderTimer, because the implementation reads the sending interval from those
 * settings.
 */
using System.Threading.Tasks;
using Hydra.Sdk.Windows.Reporting.Events;

namespace Hydra.Sdk.Windows.Reporting
{
    /// <summary>
    /// Sends connection events to the reporting service
    /// </summary>
    public interface IReportSender
    {
        bool UseProxy { get; set; }

        void ApplySettings(ReportSettings reportSettings);

        void StartEventSenderTimer();

        void StopEventSenderTimer();

        Task SendReportAsync(BaseConnectionEvent connectionEvent, string eventType);
    }
}
