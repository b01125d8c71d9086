using System;

namespace WindowsService.Foundation.Common
{
    internal static class ValueEventHandlerExtensions
    {
        /// <summary>
        /// Wraps value in ValueEventArgs and raises the event; a null handler does nothing, and an
        /// exception from a subscriber reaches the caller.
        /// </summary>
        internal static void Emit<T>(this ValueEventHandler<T> handler, object sender, T value)
        {
            handler?.Invoke(sender, new ValueEventArgs<T>(value));
        }

        /// <summary>
        /// Like SafeInvoke: each subscriber is called on its own and its exceptions are discarded.
        /// </summary>
        internal static void SafeEmit<T>(this EventHandler<ValueEventArgs<T>> handler, object sender, T value)
        {
            handler.SafeInvoke(sender, new ValueEventArgs<T>(value));
        }
    }
}
