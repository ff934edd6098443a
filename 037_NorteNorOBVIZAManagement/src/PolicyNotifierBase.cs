/*
 * Shows a warning on a tile and registers it with a notification manager. RefreshWith hooks a tile
 * so that each activation runs the subclass's RefreshAsync. That method in turn calls
 * SetNotification with the warning text. Unchanged text is ignored. Otherwise the old entry is
 * removed, and a new Attention entry is added only when there is text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using static NorteNor.DP;

namespace NorteNor.OBVIZA.Management
{
    internal abstract class PolicyNotifierBase
    {
        private readonly INotificationManager notificationManager;
        private string error;
        private string warning;
        protected abstract Task RefreshAsync(IHaveNotification tile);

        /// <summary>
        /// Private key that marks this notifier's entries, so that RemoveAll removes only its own.
        /// </summary>
        private readonly object tag = new object();

        protected PolicyNotifierBase(INotificationManager notificationManager)
        {
            this.notificationManager = notificationManager;
        }

        public void RefreshWith<T>(T tile) where T : class, IActivate, IHaveNotification
        {
            // The handler is attached once per call; calling RefreshWith twice on a tile runs
            // RefreshAsync twice per activation.
            tile.Activated += async (s, args) => await RefreshAsync(tile);
        }

        protected void SetNotification(IHaveNotification tile, string warning)
        {
            // The last warning is cached, so repeated refreshes that give the same text leave the
            // tile and manager untouched.
            if (this.warning == warning) return;
            this.warning = warning;
            notificationManager.RemoveAll(tag);
            // The error and warning texts are joined line by line, and empty ones are left out.
            var message = string.Join("\r\n", new[] { error, warning }.Where(p => !string.IsNullOrEmpty(p)));
            if (!string.IsNullOrEmpty(warning))
            {
                tile.Notification = new TriangleNotificationViewModel(message);
                notificationManager.Add(NotificationLevel.Attention, tag);
            }
            else
                tile.Notification = null;
        }
    }
}
