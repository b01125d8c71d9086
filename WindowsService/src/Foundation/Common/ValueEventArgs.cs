using System;

namespace WindowsService.Foundation.Common
{
    /// <summary>
    /// Event arguments that carry one value of type T; the payload of ValueEventHandler events.
    /// </summary>
    internal class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
