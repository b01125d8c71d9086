using System;
using Hydra.Sdk.Windows.Misc;

namespace Hydra.Sdk.Windows.EventArgs
{
	/// <summary>
	/// Arguments for <see cref="IHydraSdk.Connected"/> event.
	/// </summary>
	public class VpnConnectedEventArgs : System.EventArgs
	{
		/// <summary>
		/// Connection info.
		/// </summary>
		public ConnectionInfo Info { get; set; }
	}
}
