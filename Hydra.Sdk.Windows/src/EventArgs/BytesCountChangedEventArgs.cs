using System;

namespace Hydra.Sdk.Windows.EventArgs
{
	/// <summary>
	///   Arguments for <see cref="IHydraSdk.BytesCountChanged"/> event.
	/// </summary>
	public class BytesCountChangedEventArgs : System.EventArgs
	{
	    /// <summary>
	    /// Arguments for <see cref="IHydraSdk.BytesCountChanged"/> event.
	    /// <param name="bytesIn">Count received bytes.</param>
	    /// <param name="bytesOut">Count sent bytes.</param>
	    /// </summary>
	    public BytesCountChangedEventArgs(long bytesIn, long bytesOut)
		{
			// Counts are stored as given. Nothing keeps them non-negative, and handlers can
			// overwrite them.
			BytesIn = bytesIn;
			BytesOut = bytesOut;
		}

	    /// <summary>
	    /// Received bytes
	    /// </summary>
	    public long BytesIn { get; set; }

	    /// <summary>
	    /// Sent bytes
	    /// </summary>
	    public long BytesOut { get; set; }
	}
}
