/*
 * CredentialNotifierBase fixed to the Pin credential type; only console mode registers it, and the
 * home tile resolves it while activating.
 */
using NorteNor.Interop;


namespace NorteNor.OBVIZA.Pin.IA
{
    internal class PinIANotifier : CredentialNotifierBase
    {
        public PinIANotifier(
            IApplicationContext applicationContext,
            INotificationManager notificationManager)
            : base(applicationContext, notificationManager, CredentialTypes.Pin, false)
        {
        }

    }
}
