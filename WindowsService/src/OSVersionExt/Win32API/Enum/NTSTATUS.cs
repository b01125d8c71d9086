/*
 * Status codes backed by uint; only success, zero, is named here.
 */
namespace WindowsService.OSVersionExt.Win32API.Enum
{
    internal enum NTSTATUS : uint
    {
        /// Success
        STATUS_SUCCESS = 0x00000000
    }
}
