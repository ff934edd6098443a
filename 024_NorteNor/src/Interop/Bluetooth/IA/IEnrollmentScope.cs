/*
 * Contract for one disposable enrollment session: check enrollment, list devices, enroll or delete
 * with an owner window handle, and pair asynchronously while passing the pairing code to a
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorteNor.Interop.Bluetooth.IA
{
    public interface IEnrollmentScope : IDisposable
    {
        bool IsEnrolled();
        IReadOnlyList<IBluetoothDevice> GetDevices();
        void Enroll(IntPtr windowHandle, IBluetoothDevice device);
        void Delete(IntPtr windowHandle);
        Task Pair(System.IntPtr windowHandle, IBluetoothDevice device, Action<string> pairCodeCallback);
    }
}
