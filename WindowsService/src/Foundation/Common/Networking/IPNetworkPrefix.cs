/*
 * Represents an IP network as a prefix address plus prefix length, built from a length, a subnet
 * mask or "address/length" text. Instances are immutable values compared by address and length, so
 * the default instance serves as the Invalid marker. Contains and GetSubnetMaskBytes both rebuild
 * the mask from PrefixLength, and Contains uses it to compare an address with the prefix byte by
 * byte.
 */
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System;

namespace WindowsService.Foundation.Common.Networking
{
    [Serializable]
    internal readonly struct IPNetworkPrefix : IEquatable<IPNetworkPrefix>
    {
        #region Internals

        /// <summary>
        /// Never assigned, so it equals default(IPNetworkPrefix): a null Prefix with length 0,
        /// which is also what a failed TryParse returns.
        /// </summary>
        internal static readonly IPNetworkPrefix Invalid;

        private IPNetworkPrefix(IPAddress prefix, byte prefixLength)
        {
            this.Prefix = prefix;
            this.PrefixLength = prefixLength;
        }

        /// <summary>
        /// Gets the prefix of the network. e.g. a network such as 192.168.0.0/24 will have the prefix value of 192.168.0.0
        /// </summary>
        internal IPAddress Prefix { get; }

        /// <summary>
        /// Gets the length of the network prefix which is determined by the number of bits set in the subnet mask. e.g. a 
        /// network such as 192.168.0.0/24 will have a prefix length of 24.
        /// </summary>
        internal byte PrefixLength { get; }

        /// <summary>
        /// A null Prefix, as in Invalid, reports Unknown rather than throwing.
        /// </summary>
        internal AddressFamily AddressFamily => Prefix?.AddressFamily ?? AddressFamily.Unknown;

        /// <summary>
        /// True only for a single-address network: /32 for IPv4 or /128 for IPv6.
        /// </summary>
        internal bool IsDirectHost =>
            (AddressFamily == AddressFamily.InterNetwork && PrefixLength == MaxPrefixLengthIPv4) ||
            (AddressFamily == AddressFamily.InterNetworkV6 && PrefixLength == MaxPrefixLengthIPv6);

        public static bool operator ==(IPNetworkPrefix left, IPNetworkPrefix right) => left.Equals(right);

        public static bool operator !=(IPNetworkPrefix left, IPNetworkPrefix right) => !left.Equals(right);

        /// <summary>
        /// Any family other than IPv4 gets the IPv6 length of 128.
        /// </summary>
        public static IPNetworkPrefix CreateDirect(IPAddress hostAddress) =>
            Create(
                hostAddress,
                hostAddress.AddressFamily == AddressFamily.InterNetwork ? MaxPrefixLengthIPv4 : MaxPrefixLengthIPv6);

        /// <summary>
        /// The static object.Equals lets two null prefixes compare equal, so Invalid equals any
        /// default instance.
        /// </summary>
        public bool Equals(IPNetworkPrefix other) =>
            Equals(Prefix, other.Prefix) && PrefixLength.Equals(other.PrefixLength);

        public override bool Equals(object obj)
        {
            if (obj is IPNetworkPrefix other)
            {
                return Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Combines the address hash and the length with the multiplier 397, treating a null Prefix
        /// as 0 so Invalid can be hashed.
        /// </summary>
        public override int GetHashCode() =>
            ((Prefix != null ? Prefix.GetHashCode() : 0) * 397) ^ PrefixLength.GetHashCode();

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Prefix, PrefixLength);

        /// <summary>
        /// Returns null for Invalid, otherwise a 4-byte mask for IPv4 or a 16-byte mask for other
        /// families.
        /// </summary>
        public byte[] GetSubnetMaskBytes()
        {
            if (this == Invalid)
            {
                return null;
            }

            var bytes = new byte[AddressFamily == AddressFamily.InterNetwork ? 4 : 16];

            // Whole bytes covered by the prefix are filled with 255; for /20 that is bytes 0 and
            // 1.
            var maskBytes = this.PrefixLength / 8;
            for (int i = 0; i < maskBytes; ++i)
            {
                bytes[i] = 255;
            }

            // Leftover bits go into the next byte; at /32 or /128 this is 0, so no index past the
            // array end is touched.
            var maskBits = this.PrefixLength % 8;
            // Each pass shifts right and then sets the top bit, so 3 bits give 0→128→192→224,
            // which is 11100000.
            for (int i = 0; i < maskBits; ++i)
            {
                // Setting most significant bid in byte
                bytes[maskBytes] >>= 1;
                bytes[maskBytes] ^= 128;
            }

            return bytes;
        }

        internal static IPNetworkPrefix Create(IPAddress prefix, byte prefixLength) => new IPNetworkPrefix(prefix, prefixLength);

        internal static IPNetworkPrefix Create(IPAddress prefix, IPAddress subnetMask)
        {
            byte bits = CountBits(subnetMask.GetAddressBytes());
            return Create(prefix, bits);
        }

        internal static bool TryParse(string value, out IPNetworkPrefix networkPrefix)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var parts = value.Split('/');
                if (parts.Length == 2 &&
                    IPAddress.TryParse(parts[0], out IPAddress prefix) &&
                    byte.TryParse(parts[1], out byte bits) &&
                    (prefix.AddressFamily == AddressFamily.InterNetwork && bits <= MaxPrefixLengthIPv4 ||
                    prefix.AddressFamily == AddressFamily.InterNetworkV6 && bits <= MaxPrefixLengthIPv6))
                {
                    networkPrefix = Create(prefix, bits);
                    return true;
                }
            }

            // On failure the output is the Invalid value.
            networkPrefix = default(IPNetworkPrefix);
            return false;
        }

        /// <summary>
        /// Throws FormatException for a wrong part count or an out-of-range length; IPAddress.Parse
        /// and byte.Parse throw their own exceptions for bad fields.
        /// </summary>
        internal static IPNetworkPrefix Parse(string value)
        {
            var parts = value.Split('/');
            if (parts.Length != 2)
            {
                throw new FormatException($"Does not contain '/' parts");
            }

            var prefix = IPAddress.Parse(parts[0]);
            var bits = byte.Parse(parts[1], CultureInfo.InvariantCulture);
            if (prefix.AddressFamily == AddressFamily.InterNetwork && bits > MaxPrefixLengthIPv4 ||
                prefix.AddressFamily == AddressFamily.InterNetworkV6 && bits > MaxPrefixLengthIPv6)
            {
                throw new FormatException($"Wrong bits count for address family");
            }

            return Create(prefix, bits);
        }

        internal bool Contains(IPAddress address)
        {
            if (this == Invalid)
            {
                return false;
            }

            // Addresses from another family never match, so an IPv4 address is never inside an
            // IPv6 network.
            if (address.AddressFamily != AddressFamily)
            {
                return false;
            }

            var subnetBytes = address.GetAddressBytes();
            var prefixBytes = Prefix.GetAddressBytes();
            var maskBytes = GetSubnetMaskBytes();

            for (int i = 0; i < maskBytes.Length; i++)
            {
                if ((subnetBytes[i] & maskBytes[i]) != (prefixBytes[i] & maskBytes[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Computes the Hamming Weight of an array of bytes. Used to compute the cardinality of a network mask
        /// </summary>
        private static byte CountBits(byte[] bytes)
        {
            int c = 0;
            foreach (byte b in bytes)
            {
                // Shifts the value right until it is zero, adding the low bit each time; 0xF0 adds
                // 4.
                for (byte v = b; v != 0; v >>= 1)
                {
                    c += v & 1;
                }
            }

            return (byte)c;
        }

        #endregion

        #region Constants

        private const byte MaxPrefixLengthIPv4 = 32;
        private const byte MaxPrefixLengthIPv6 = 128;

        #endregion
    }
}
