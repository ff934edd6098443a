using NorteNor.Interop;

namespace NorteNor.OBVIZA.Pin
{
    /// <summary>
    /// Notifier for the PIN credential; everything is in the shared base, fixed to the Pin
    /// credential type.
    /// </summary>
    internal class PinNotifier : CredentialNotifierBase
    {
        public PinNotifier(IApplicationContext applicationContext, INotificationManager notificationManager)
            : base(applicationContext, notificationManager, CredentialTypes.Pin, false)
        {
        }
    }
}
