using System;
using Hydra.Sdk.Windows.Enum;

namespace Hydra.Sdk.Windows.EventArgs
{
	/// <summary>
	///   Arguments for <see cref="IHydraSdk.ConnectionStateChanged"/> event.
	/// </summary>
	public class ConnectionStateChangedEventArgs : System.EventArgs
	 {
	     /// <summary>
	     /// Arguments for <see cref="IHydraSdk.ConnectionStateChanged"/> event.
	     /// </summary>
	     /// <param name="state"><see cref="VpnConnectionState"/> changed state of vpn connection.</param>
	     public ConnectionStateChangedEventArgs(VpnConnectionState state)
	    {
		    // ErrorCode keeps its default of 0 with this overload.
		    State = state;
	    }

	    /// <summary>
	    /// Arguments for <see cref="IHydraSdk.ConnectionStateChanged"/> event.
	    /// </summary>
	    /// <param name="state"><see cref="VpnConnectionState"/> changed state of vpn connection.</param>
	    /// <param name="errorCode">Error code.</param>
	    public ConnectionStateChangedEventArgs(VpnConnectionState state, int errorCode)
	    {
		    // For states reported with an error from the vpn service. The code is passed through
		    // unchanged and cannot be changed afterwards.
		    State = state;
		    ErrorCode = errorCode;
	    }

	    /// <summary>
	    /// Vpn connection state.
	    /// </summary>
	    public VpnConnectionState State { get; }

	    /// <summary>
	    /// Error code (initial it is 0). Will associate with error which occurred in the vpn service.
	    /// </summary>
	    public int ErrorCode { get; }
    }
}
