/*
 * Builds a warning for the signed-in user's own policies and shows it on a tile. On a worker
 * thread it checks whether the logon policy, the session policy and, when
 * IsIntelAuthenticateEnabled is set, the VPN policy are uncompleted. It adds one line per
 * uncompleted policy. The joined text then goes to the base class, which shows or clears the tile
 * notification.
 */
using System.Text;
using System.Threading.Tasks;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.Management
{
    internal class MyPolicyNotifier : PolicyNotifierBase
    {
        private readonly IApplicationContext applicationContext;

        public MyPolicyNotifier(IApplicationContext applicationContext, INotificationManager notificationManager) : base(notificationManager)
        {
            this.applicationContext = applicationContext;
        }

        protected override async Task RefreshAsync(IHaveNotification tile)
        {
            var warning = new StringBuilder();
            // The checks run on the thread pool so the caller is not blocked while they run; the
            // StringBuilder is read only after the await finishes.
            await Task.Run(() =>
            {
                if (PolicyValidator.HasUncompletedPolicy(applicationContext.UserOperation, applicationContext.UserOperation.GetLogOnPolicy()))
                    warning.AppendLine(Properties.Resources.MyPolicy_Notification_UncompletedLogonPolicy);
                if (PolicyValidator.HasUncompletedPolicy(applicationContext.UserOperation, applicationContext.UserOperation.GetSessionPolicy()))
                    warning.AppendLine(Properties.Resources.MyPolicy_Notification_UncompletedSessionPolicy);
                // The VPN check runs only when IsIntelAuthenticateEnabled is true, and it casts
                // UserOperation to IIntelUserOperation; the && stops the cast from running
                // otherwise.
                if (SynoVex.IsIntelAuthenticateEnabled && PolicyValidator.HasUncompletedPolicy(applicationContext.UserOperation, ((IIntelUserOperation)applicationContext.UserOperation).GetUserVpnPolicy()))
                    warning.AppendLine(Properties.Resources.MyPolicy_Notification_UncompletedVpnPolicy);
            });
            // Trim drops the newline after the last line, so when nothing is uncompleted an empty
            // string is passed and the base clears the notification.
            SetNotification(tile, warning.ToString().Trim());
        }
    }
}
