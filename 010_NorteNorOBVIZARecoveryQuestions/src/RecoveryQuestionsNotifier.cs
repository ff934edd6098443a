/*
 * Notifier for the recovery-question credential type, built on a shared credential-notifier base.
 * The constructor passes the Questions type to the base and uses the same not-enrolled text for
 * the not-enrolled, logon-policy and session-policy messages.
 */
using NorteNor.OBVIZA.RecoveryQuestions.Properties;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.RecoveryQuestions
{
    internal class RecoveryQuestionsNotifier : CredentialNotifierBase
    {
        public RecoveryQuestionsNotifier(IApplicationContext applicationContext, INotificationManager notificationManager)
            : base(
                applicationContext, 
                notificationManager,
                CredentialTypes.Questions,
                true)
        {
            NotEnrolledMessage = Resources.Notification_NotEnrolled;
            UncompletedLogonPolicyMessage = Resources.Notification_NotEnrolled;
            UncompletedSessionPolicyMessage = Resources.Notification_NotEnrolled;
        }
    }
}
