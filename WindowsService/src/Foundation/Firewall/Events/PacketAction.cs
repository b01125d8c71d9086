/*
 * Post is 0, the enum's default value; Ignore and Postpone follow as 1 and 2.
 */
namespace WindowsService.Foundation.Firewall.Events
{
    internal enum PacketAction
    {
        Post = 0,
        Ignore,
        Postpone
    }
}
