namespace NorteNor.OBVIZA
{
    using System.Linq;
    using Caliburn.Micro;
    using NorteNor.Interop;
    using NorteNor.OBVIZA.Properties;

    /// <summary>
    /// Warns on a credential's tile, and in the application's notifications, when the signed-in
    /// user's logon or session policy asks for the credential and no entry of that policy is
    /// enrolled yet, or (for a credential that is always expected) when it is not enrolled.
    /// </summary>
    public abstract class CredentialNotifierBase
    {
        private readonly IApplicationContext applicationContext;
        private readonly INotificationManager notificationManager;
        private readonly CredentialTypes credentialType;
        private readonly bool isNotEnrolledNotified;
        private readonly object tag = new object();

        protected CredentialNotifierBase(IApplicationContext applicationContext, INotificationManager notificationManager, CredentialTypes credentialType, bool isNotEnrolledNotified)
        {
            this.applicationContext = applicationContext;
            this.notificationManager = notificationManager;
            this.credentialType = credentialType;
            this.isNotEnrolledNotified = isNotEnrolledNotified;
        }

        protected string NotEnrolledMessage { get; set; } = Resources.Notification_NotEnrolled;

        protected string UncompletedLogonPolicyMessage { get; set; } = Resources.Notification_UncompletedLogonPolicy;

        protected string UncompletedSessionPolicyMessage { get; set; } = Resources.Notification_UncompletedSessionPolicy;

        /// <summary>Refreshes the tile's notification each time the tile is activated.</summary>
        public void RefreshWith<T>(T tile) where T : class, IActivate, IHaveNotification
        {
            tile.Activated += (s, e) => Refresh(tile);
        }

        private void Refresh(IHaveNotification tile)
        {
            var message = GetMessage(applicationContext.UserOperation);
            notificationManager.RemoveAll(tag);
            tile.Notification = message == null ? null : new TriangleNotificationViewModel(message);
            if (message != null) notificationManager.Add(NotificationLevel.Warning, tag);
        }

        private string GetMessage(IUserOperation userOperation)
        {
            if (userOperation == null || userOperation.EnrolledCredentials.HasFlag(credentialType)) return null;

            if (IsUncompleted(userOperation, userOperation.GetLogOnPolicy())) return UncompletedLogonPolicyMessage;
            if (IsUncompleted(userOperation, userOperation.GetSessionPolicy())) return UncompletedSessionPolicyMessage;
            return isNotEnrolledNotified ? NotEnrolledMessage : null;
        }

        /// <summary>The policy names this credential and none of its entries is fully enrolled.</summary>
        private bool IsUncompleted(IUserOperation userOperation, CredentialTypes[] policy)
        {
            return policy.Any(p => p.HasFlag(credentialType)) && !policy.Any(p => p != CredentialTypes.None && userOperation.EnrolledCredentials.HasFlag(p));
        }
    }
}
