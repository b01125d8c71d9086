/*
 * Byte-sized product types numbered 1 to 3; zero has no member.
 */
namespace WindowsService.OSVersionExt.Win32API.Enum
{
    internal enum ProductType : byte
    {
        Workstation = 0x0000001,
        DomainController = 0x0000002,
        Server = 0x0000003
    }
}
