namespace Hydra.Sdk.Windows.Reporting
{
    /// <summary>
    /// Contains properties that represents reporter settings
    /// </summary>
    public class ReportSettings
    {
        /// <summary>
        /// Values are stored as given with no range check, so zero or negative intervals and
        /// attempt counts reach the sender unchanged.
        /// </summary>
        public ReportSettings(bool enableReporting, int sendingTimerInterval, int sendingAttemptsNumber)
        {
            EnableReporting = enableReporting;
            SendingTimerInterval = sendingTimerInterval;
            SendingAttemptsNumber = sendingAttemptsNumber;
        }

        /// <summary>
        /// A flag that represents reporting option
        /// </summary>
        public bool EnableReporting { get; private set; }

        /// <summary>
        /// A time period between sending attempts
        /// </summary>
        public int SendingTimerInterval { get; private set; }

        /// <summary>
        /// A maximum number of attempts to send the message 
        /// </summary>
        public int SendingAttemptsNumber { get; private set; }
    }
}
