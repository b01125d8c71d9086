/*
 * Windows releases with implicit values starting at 0. Unknown comes first, so
 * default(OperatingSystem) is Unknown, and inserting a member renumbers every member after it.
 */
namespace WindowsService.OSVersionExt
{
    internal enum OperatingSystem
    {
        Unknown,
        Windows2000,
        WindowsXP,
        WindowsXPProx64,

        WindowsHomeServer,

        WindowsServer2003,
        WindowsServer2003R2,
        WindowsVista,

        WindowsServer2008,
        WindowsServer2008R2,
        Windows7,
        
        WindowsServer2012,
        Windows8,
        Windows81,
        WindowsServer2012R2,
        WindowsServer20162019,
        Windows10
    }
}
