using System;
using Hydra.Sdk.Windows.Misc;

namespace Hydra.Sdk.Windows.EventArgs
{
	/// <summary>
	///   Arguments for <see cref="IHydraSdk.Disconnected"/> event.
	/// </summary>
	public class VpnDisconnectedEventArgs : System.EventArgs
	{
		/// <summary>
		/// Arguments for <see cref="IHydraSdk.Disconnected"/> event.
		/// </summary>
		/// <param name="error">Error, returned from service.</param>
		public VpnDisconnectedEventArgs(VpnError error)
		{
			// Read-only after construction. A null error is not rejected.
			Error = error;
		}

		/// <summary>
		/// Error, returned from service.
		/// </summary>
		public VpnError Error { get; }
	}
}
