namespace WindowsService.Foundation.Common.Interop
{
    /// <summary>
    /// A Win32 error code as the native functions return it; two values are equal when their codes
    /// are. Being one int, it is returned by value straight from the native calls.
    /// </summary>
    internal readonly struct Win32Error
    {
        internal static readonly Win32Error ERROR_SUCCESS = new Win32Error(0);

        internal static readonly Win32Error RPC_S_SERVER_UNAVAILABLE = new Win32Error(1722);

        private readonly int value;

        internal Win32Error(int value)
        {
            this.value = value;
        }

        internal int Value => value;

        public static bool operator ==(Win32Error left, Win32Error right) => left.value == right.value;

        public static bool operator !=(Win32Error left, Win32Error right) => left.value != right.value;

        public override bool Equals(object obj) => obj is Win32Error other && other.value == value;

        public override int GetHashCode() => value;
    }
}
