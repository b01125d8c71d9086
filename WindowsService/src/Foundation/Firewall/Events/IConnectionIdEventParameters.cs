/*
 * Base for event parameters keyed by a 64-bit connection id; the TCP and UDP socket parameter
 * types extend it.
 */
namespace WindowsService.Foundation.Firewall.Events
{
    internal interface IConnectionIdEventParameters
    {
        ulong ConnectionId { get; }
    }
}
