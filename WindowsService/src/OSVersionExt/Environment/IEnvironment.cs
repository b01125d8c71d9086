/*
 * Reports whether the operating system is 64-bit, behind an interface.
 */
namespace WindowsService.OSVersionExt.Environment
{
    internal interface IEnvironment
    {
        bool Is64BitOperatingSystem();
    }
}
