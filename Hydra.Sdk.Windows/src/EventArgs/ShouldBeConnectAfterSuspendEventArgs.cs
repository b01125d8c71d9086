namespace Hydra.Sdk.Windows.EventArgs
{
	/// <summary>
	///   Arguments for <see cref="IHydraSdk.ShouldBeConnectAfterSuspend"/> event.
	/// </summary>
	public class ShouldBeConnectAfterSuspendEventArgs : System.EventArgs
	{
	    /// <summary>
	    /// Arguments for <see cref="IHydraSdk.ShouldBeConnectAfterSuspend"/> event.
	    /// </summary>
	    public ShouldBeConnectAfterSuspendEventArgs(bool connected)
		{
			// The value is fixed at construction, so handlers cannot change it.
			ShouldBeConnectAfterSuspend = connected;
		}

	    /// <summary>
	    /// If false then hydra sdk should not be connected after system was woken up.
	    /// </summary>
	    public bool ShouldBeConnectAfterSuspend { get; }
	}
}
