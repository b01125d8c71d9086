/*
 * Traffic counters for one connection; two instances are equal when both byte counts match.
 */
using System;

namespace Hydra.Sdk.Windows.EventArgs
{
	/// <summary>
	/// Statistics about traffic, related to one vpn connection.
	/// </summary>
	public class VpnStatistics : IEquatable<VpnStatistics>
	{
		public long BytesSent { get; set; }

		public long BytesReceived { get; set; }

		public bool Equals(VpnStatistics other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return BytesSent == other.BytesSent && BytesReceived == other.BytesReceived;
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			// Requires the exact runtime type, so a subclass instance never equals a base
			// instance.
			return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((VpnStatistics)obj);
		}

		public override int GetHashCode()
		{
			// For example, 1 sent and 2 received give 1*397 = 397, and 397 XOR 2 = 399.
			return (BytesSent.GetHashCode() * 397) ^ BytesReceived.GetHashCode();
		}
	}
}
