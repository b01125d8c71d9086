/*
 * Event data pairing a state string with the time it was recorded; both properties stay settable
 * after construction.
 */
using System;

namespace WindowsService
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(DateTime timestamp, string state)
        {
            this.Timestamp = timestamp;
            this.State = state;
        }

        public DateTime Timestamp { get; set; }
        public string State { get; set; }
    }
}
