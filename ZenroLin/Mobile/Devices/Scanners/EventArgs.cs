using System;

namespace ZenroLin.Mobile.Devices.Scanners
{
    /// <summary>
    /// Event data holding one value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            this.Value = value;
        }

        public T Value { get; private set; }
    }
}
