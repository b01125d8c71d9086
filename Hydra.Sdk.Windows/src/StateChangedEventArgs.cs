/*
 * Event data pairing a timestamp with a state string, both set by the constructor and writable
 * afterwards.
 */
using System;

namespace Hydra.Sdk.Windows
{
    public class StateChangedEventArgs : System.EventArgs
    {
        public StateChangedEventArgs(DateTime timestamp, string state)
        {
            Timestamp = timestamp;
            State = state;
        }

        public DateTime Timestamp { get; set; }
        public string State { get; set; }
    }
}
