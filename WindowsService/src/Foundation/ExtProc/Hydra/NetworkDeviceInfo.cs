namespace WindowsService.Foundation.ExtProc.Hydra
{
    /// <summary>
    /// The device the engine set up, the index of the primary adapter and, if there is one, of the
    /// virtual adapter.
    /// </summary>
    internal sealed class NetworkDeviceInfo
    {
        internal NetworkDevice NetDeviceType { get; set; }

        internal int PrimaryAdapterIndex { get; set; }

        internal int? VirtualAdapterIndex { get; set; }
    }
}
