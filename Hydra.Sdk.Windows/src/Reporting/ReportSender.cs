using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using Hydra.Sdk.Backend.IoC;
using Hydra.Sdk.Windows.Logger;
using Hydra.Sdk.Windows.Provider;
using Hydra.Sdk.Windows.Reporting.Comparer;
using Hydra.Sdk.Windows.Reporting.Events;
using Hydra.Sdk.Windows.Reporting.Model;

namespace Hydra.Sdk.Windows.Reporting
{
    /// <summary>
    /// Posts connection events as JSON to the reporting service. An event that cannot be sent is
    /// kept by the report file manager and sent again on every timer tick until it goes through or
    /// runs out of attempts.
    /// </summary>
    public sealed class ReportSender : IReportSender
    {
        /// <summary>
        /// The appSettings key of the host application's config that holds the reporting service
        /// address. Without it nothing is sent.
        /// </summary>
        public const string ReportingUrlKey = "HydraReportingUrl";

        readonly DataContractJsonSerializer eventSerializer = new DataContractJsonSerializer(typeof(ReportingEvent),
            new DataContractJsonSerializerSettings
            {
                EmitTypeInformation = System.Runtime.Serialization.EmitTypeInformation.Never
            });

        private readonly IReportFileManager reportFileManager;

        private readonly IBackendConfigurationProvider backendConfigurationProvider;

        private readonly string reportingUrl;

        /// <summary>
        /// Attempts made by the timer for each stored message; the file does not keep them.
        /// </summary>
        private readonly Dictionary<ReportMessage, int> sendingAttempts = new Dictionary<ReportMessage, int>(new ReportMessageComparer());

        /// <summary>
        /// One timer pass at a time; a tick that finds a pass running is skipped.
        /// </summary>
        private readonly SemaphoreSlim sendingLock = new SemaphoreSlim(1, 1);

        private ReportSettings reportSettings;

        private Timer eventSenderTimer;

        public ReportSender(IReportFileManager reportFileManager, IBackendConfigurationProvider backendConfigurationProvider)
        {
            this.reportFileManager = reportFileManager;
            this.backendConfigurationProvider = backendConfigurationProvider;
            reportingUrl = ConfigurationManager.AppSettings[ReportingUrlKey];
        }

        /// <summary>
        /// Whether requests go through the system proxy, as in the backend proxy.
        /// </summary>
        public bool UseProxy { get; set; } = true;

        public void ApplySettings(ReportSettings reportSettings)
        {
            this.reportSettings = reportSettings;
        }

        /// <summary>
        /// Sends the stored events every SendingTimerInterval milliseconds, the first time after one
        /// interval.
        /// </summary>
        public void StartEventSenderTimer()
        {
            StopEventSenderTimer();
            eventSenderTimer = new Timer(state => SendUnsentEventsAsync(), null, reportSettings.SendingTimerInterval,
                reportSettings.SendingTimerInterval);
        }

        public void StopEventSenderTimer()
        {
            eventSenderTimer?.Dispose();
            eventSenderTimer = null;
        }

        /// <summary>
        /// Builds the reporting event and posts it; a failed post keeps it for the timer.
        /// </summary>
        public async Task SendReportAsync(BaseConnectionEvent connectionEvent, string eventType)
        {
            if (string.IsNullOrEmpty(reportingUrl))
            {
                HydraLogger.Trace("Reporting address is not set, " + eventType + " is not sent");
                return;
            }

            // The SSID and the engine's protocol version are not known to the SDK.
            var reportingEvent = new ReportingEvent(connectionEvent, eventType, DateTimeOffset.UtcNow.GetTimestamp(),
                Process.GetCurrentProcess().ProcessName, null, null,
                (backendConfigurationProvider as BackendServerConfiguration)?.VpnServerUrl,
                backendConfigurationProvider.CarrierId);

            if (!await PostAsync(reportingEvent).ConfigureAwait(false))
            {
                reportFileManager.SaveUnsentEvent(reportingEvent);
            }
        }

        /// <summary>
        /// Sends every stored event once. Sent events, and those that reached SendingAttemptsNumber
        /// attempts, are removed from the file.
        /// </summary>
        private async Task SendUnsentEventsAsync()
        {
            if (string.IsNullOrEmpty(reportingUrl) || !sendingLock.Wait(0))
            {
                return;
            }

            try
            {
                var finishedMessages = new List<ReportMessage>();

                // A copy: the file manager hands out its shared list.
                foreach (var message in reportFileManager.GetEventsFromFile().ToList())
                {
                    sendingAttempts.TryGetValue(message, out int attempts);
                    message.CurrentSendingAttemptsNumber = attempts + 1;
                    sendingAttempts[message] = message.CurrentSendingAttemptsNumber;

                    if (await PostAsync(message.ReportingEvent).ConfigureAwait(false))
                    {
                        message.IsSent = true;
                        message.ReportingEventDate = DateTime.Now;
                        finishedMessages.Add(message);
                    }
                    else if (message.CurrentSendingAttemptsNumber >= reportSettings.SendingAttemptsNumber)
                    {
                        HydraLogger.Trace("Report " + message.ReportingEvent?.EventType + " dropped after " +
                                          message.CurrentSendingAttemptsNumber + " attempts");
                        finishedMessages.Add(message);
                    }
                }

                reportFileManager.DeleteSentEventsFromFile(finishedMessages);
                finishedMessages.ForEach(message => sendingAttempts.Remove(message));
            }
            catch (Exception exception)
            {
                HydraLogger.Error("Exception during send unsent reports.", exception);
            }
            finally
            {
                sendingLock.Release();
            }
        }

        private async Task<bool> PostAsync(ReportingEvent reportingEvent)
        {
            try
            {
                var httpWebRequest = WebRequest.CreateHttp(new Uri(reportingUrl));
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";

                // An empty proxy sends the request directly, past the system proxy.
                if (!UseProxy)
                {
                    httpWebRequest.Proxy = new WebProxy();
                }

                using (var requestStream = await httpWebRequest.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    eventSerializer.WriteObject(requestStream, reportingEvent);
                }

                // Status codes of 400 and above throw, so getting a response means the event was taken.
                using (var response = (HttpWebResponse)await httpWebRequest.GetResponseAsync().ConfigureAwait(false))
                {
                    HydraLogger.Trace("Report " + reportingEvent.EventType + " sent: " + (int)response.StatusCode);
                    return true;
                }
            }
            catch (Exception exception)
            {
                HydraLogger.Error("Exception during send report " + reportingEvent?.EventType, exception);
                return false;
            }
        }
    }
}
