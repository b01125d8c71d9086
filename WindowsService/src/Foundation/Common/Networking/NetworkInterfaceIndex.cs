namespace WindowsService.Foundation.Common.Networking
{
    /// <summary>
    /// The index Windows gives a network interface. Unknown is index 0, which no interface has;
    /// Loopback is index 1, the loopback pseudo-interface. Equal indexes are equal values.
    /// </summary>
    internal readonly struct NetworkInterfaceIndex
    {
        internal static readonly NetworkInterfaceIndex Unknown = new NetworkInterfaceIndex(0);

        internal static readonly NetworkInterfaceIndex Loopback = new NetworkInterfaceIndex(1);

        internal NetworkInterfaceIndex(int index)
        {
            Index = index;
        }

        internal int Index { get; }

        public static explicit operator NetworkInterfaceIndex(int index) => new NetworkInterfaceIndex(index);

        public static explicit operator int(NetworkInterfaceIndex index) => index.Index;

        public static bool operator ==(NetworkInterfaceIndex left, NetworkInterfaceIndex right) => left.Index == right.Index;

        public static bool operator !=(NetworkInterfaceIndex left, NetworkInterfaceIndex right) => left.Index != right.Index;

        public override bool Equals(object obj) => obj is NetworkInterfaceIndex other && other.Index == Index;

        public override int GetHashCode() => Index;
    }
}
