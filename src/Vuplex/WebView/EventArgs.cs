// Stand-in for Vuplex 3D WebView's EventArgs<T>: an event's single value.
using System;

namespace Vuplex.WebView
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
