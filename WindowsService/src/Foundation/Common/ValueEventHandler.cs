/*
 * Event delegate whose arguments carry a value of type T alongside the sender.
 */
namespace WindowsService.Foundation.Common
{
    internal delegate void ValueEventHandler<T>(object sender, ValueEventArgs<T> e);
}
