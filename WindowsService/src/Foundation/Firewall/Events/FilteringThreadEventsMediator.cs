using System;

namespace WindowsService.Foundation.Firewall.Events
{
    /// <summary>
    /// Raises the filtering thread events reported by the driver handler to the subscribers of
    /// IFilteringThreadEvents.
    /// </summary>
    internal sealed class FilteringThreadEventsMediator : IFilteringThreadEvents, IFilteringThreadEventsInternal
    {
        public event EventHandler ThreadStart;
        public event EventHandler ThreadEnd;

        public void OnThreadStart()
        {
            this.ThreadStart?.Invoke(this, EventArgs.Empty);
        }

        public void OnThreadEnd()
        {
            this.ThreadEnd?.Invoke(this, EventArgs.Empty);
        }
    }
}
