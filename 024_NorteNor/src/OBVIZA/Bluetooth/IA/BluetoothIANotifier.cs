/*
 * Specializes CredentialNotifierBase for the Bluetooth credential type, passing the application
 * context, the notification manager and a fixed false flag to the base.
 */
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Bluetooth.IA;

namespace NorteNor.OBVIZA.Bluetooth.IA
{
    class BluetoothIANotifier : CredentialNotifierBase
    {
        public BluetoothIANotifier(IApplicationContext applicationContext, INotificationManager notificationManager) : base(applicationContext, notificationManager, CredentialTypes.Bluetooth, false) { }
    }
}
