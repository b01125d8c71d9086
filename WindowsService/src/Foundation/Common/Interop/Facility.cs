/*
 * Maps facility names to fixed numeric codes; the values are explicit and sparse.
 */
namespace WindowsService.Foundation.Common.Interop
{
    internal enum Facility
    {
        Null = 0,
        Rpc = 1,
        Dispatch = 2,
        Storage = 3,
        Itf = 4,
        Win32 = 7,
        Windows = 8,
        Control = 10,
        Ese = 0xE5E,
        Pktmgr = 0xAF
    }
}
