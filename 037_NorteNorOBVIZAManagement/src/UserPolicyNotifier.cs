/*
 * Warns about enrolled users whose logon or session policy is uncompleted. Configure chooses
 * whether administrators or non-administrators are checked. On a worker thread each matching user
 * gets a user operation, and the scan stops at the first uncompleted policy. Errors are traced,
 * and the result, null or a single message, goes to SetNotification.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using static NorteNor.DP;
using NorteNor.Interop;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Management
{
    internal class UserPolicyNotifier : PolicyNotifierBase
    {
        private readonly IUserOperationFactory userOperationFactory;
        private readonly IDPApiCore apiCore;
        /// <summary>
        /// False until Configure is called, so by default only non-administrators are checked.
        /// </summary>
        private bool forAdmins;

        public UserPolicyNotifier(INotificationManager notificationManager, IUserOperationFactory userOperationFactory, IDPApiCore apiCore) : base(notificationManager)
        {
            this.userOperationFactory = userOperationFactory;
            this.apiCore = apiCore;
        }

        public void Configure(bool forAdmins)
        {
            this.forAdmins = forAdmins;
        }

        protected override async Task RefreshAsync(IHaveNotification tile)
        {
            string warning = null;
            try
            {
                await Task.Run(() =>
                {
                    // Only users whose IsAdministrator() equals forAdmins are checked.
                    foreach (var userName in apiCore.GetEnrolledUsers().Where(p => p.IsAdministrator() == forAdmins))
                    {
                        // Each user operation is disposed before the next user is checked.
                        using (var userOperation = userOperationFactory.Create(userName))
                        {
                            // The logon check runs first; if it finds a problem, the session check
                            // is skipped because warning is no longer null.
                            if (warning == null && PolicyValidator.HasUncompletedPolicy(userOperation, apiCore.GetUserLogOnPolicy(userName)))
                                warning = Properties.Resources.PolicyEditor_Notification_UncompletedLogonPolicy;
                            if (warning == null && PolicyValidator.HasUncompletedPolicy(userOperation, apiCore.GetUserSessionPolicy(userName)))
                                warning = Properties.Resources.PolicyEditor_Notification_UncompletedSessionPolicy;
                        }
                        // Example: if the first user has only an uncompleted session policy,
                        // warning takes the session message and the loop ends there.
                        if (warning != null) break;
                    }
                });
            }
            catch (Exception e)
            {
                // A failure is traced and is not rethrown, and whatever warning was found before
                // it is still shown.
                using (Trace.Hdr(this))
                   Trace.Error(e);
            }
            // A null warning clears the tile's notification, unless the last warning was also
            // null.
            SetNotification(tile, warning);
        }
    }
}
