/*
 * Module state; None is the enum's default, so an unset State reads as None.
 */
namespace WindowsService.Foundation.Firewall.Modules
{
    internal enum State
    {
        None,
        Inactive,
        Active
    }
}
