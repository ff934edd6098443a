/*
 * Specializes CredentialNotifierBase for the face credential, passing the injected context and
 * notification manager along with CredentialTypes.Face and false.
 */
using System.Windows.Media.Effects;
using Caliburn.Micro;
using NorteNor.OBVIZA.Framework;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.Face {
    public class FaceNotifier : CredentialNotifierBase {
        public FaceNotifier(IApplicationContext applicationContext, INotificationManager notificationManager)
            : base(applicationContext, notificationManager, CredentialTypes.Face, false) { }
    }
}
