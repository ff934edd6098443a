/*
 * Event payload carrying a single device of any type, fixed at construction.
 */
using System;

namespace NorteNor.Interop.Bluetooth
{
    public class DeviceEventArgs<T> : EventArgs
    {
        public T Device { get; private set; }

        public DeviceEventArgs(T device)
        {
            Device = device;
        }
    }
}
