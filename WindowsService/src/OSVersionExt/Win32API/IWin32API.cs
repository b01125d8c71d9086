/*
 * Wraps two system calls: a version query that fills a structure passed by reference and returns
 * an NTSTATUS, and a metric lookup.
 */
using WindowsService.OSVersionExt.Win32API.Enum;

namespace WindowsService.OSVersionExt.Win32API
{
    internal interface IWin32API
    {
        NTSTATUS RtlGetVersion(ref OSVERSIONINFOEX versionInfo);
        int GetSystemMetrics(SystemMetric systemMetric);
    }
}
