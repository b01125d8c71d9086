namespace Hydra.Sdk.Windows.EventArgs
{
	/// <summary>
	///   Arguments for <see cref="IHydraSdk.UnsecureDomainBlocked"/> event.
	/// </summary>
	public class UnsecureDomainBlockedEventArgs : System.EventArgs
	{
		/// <summary>
		/// Arguments for <see cref="IHydraSdk.UnsecureDomainBlocked"/> event.
		/// </summary>
		/// <param name="domainsBlockedCount">Count of unsecure domains</param>
		public UnsecureDomainBlockedEventArgs(long domainsBlockedCount)
		{
			// A count, not the domains themselves; handlers can overwrite it.
			DomainsBlockedCount = domainsBlockedCount;
		}

		/// <summary>
		/// Count of unsecure domains that was blocked.
		/// </summary>
        public long DomainsBlockedCount { get; set; }
    }
}
