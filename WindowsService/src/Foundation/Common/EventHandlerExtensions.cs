/*
 * Raises an event by calling each subscriber separately and swallowing any exception it throws. A
 * failing handler therefore neither stops later handlers nor reaches the code raising the event.
 */
using System;

namespace WindowsService.Foundation.Common
{
    internal static class EventHandlerExtensions
    {
        internal static void SafeInvoke<TArgs>(this EventHandler handler, object sender, TArgs args)
            where TArgs : EventArgs
        {
            if (handler == null)
                return;

            // The invocation list is taken once, so handlers added or removed during the loop
            // don't affect this raise; a null handler (no subscribers) returns early.
            foreach (EventHandler handlerItem in handler.GetInvocationList())
            {
                try
                {
                    handlerItem.Invoke(sender, args);
                }
                catch (Exception)
                {
                }
            }
        }

        internal static void SafeInvoke<TArgs>(this EventHandler<TArgs> handler, object sender, TArgs args)
            where TArgs : EventArgs
        {
            if (handler == null)
                return;

            foreach (EventHandler<TArgs> handlerItem in handler.GetInvocationList())
            {
                try
                {
                    handlerItem(sender, args);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
