/*
 * Timestamp is UTC for STATE lines and local time for "exiting" reports. State is the raw text,
 * which VpnClient compares ignoring case.
 */
using System;

namespace Hydra.Sdk.Vpn2.Server
{
    public class StateChangedEventArgs : EventArgs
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
