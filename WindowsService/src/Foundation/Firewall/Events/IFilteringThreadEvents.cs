/*
 * Pairs thread start and end events for subscribers with matching On methods for the code that
 * raises them.
 */
using System;

namespace WindowsService.Foundation.Firewall.Events
{
    internal interface IFilteringThreadEvents
    {
        event EventHandler ThreadStart;
        event EventHandler ThreadEnd;
    }

    internal interface IFilteringThreadEventsInternal
    {
        void OnThreadStart();
        void OnThreadEnd();
    }
}
