using System;
using System.Runtime.Serialization;
using Hydra.Sdk.Windows.Reporting.Events;

namespace Hydra.Sdk.Windows.Reporting.Model
{
    /// <summary>
    /// Represents a report message
    /// </summary>
    [DataContract]
    public class ReportMessage
    {
        /// <summary>
        /// A status property that shows whether the concrete message was sent
        /// </summary>
        [DataMember(Name = "is_sent")]
        public bool IsSent { get; set; }

        /// <summary>
        /// Reporting event
        /// </summary>
        [DataMember(Name = "reporting_event")]
        public ReportingEvent ReportingEvent { get; set; }

        /// <summary>
        /// If message is successfully sent - stores its sending's date
        /// </summary>
        [DataMember(Name = "reporting_event_date")]
        public DateTime ReportingEventDate { get; set; }

        /// <summary>
        /// Message sending attempts
        /// </summary>
        [DataMember(Name = "sending_attempts_number")]
        public int CurrentSendingAttemptsNumber { get; set; }
    }
}
