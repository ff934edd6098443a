using System;
using System.Collections.Generic;
using System.Linq;
using NorteNor.Interop;

namespace NorteNor.OBVIZA
{
    /// <summary>What the application shares with its modules: the signed-in user's operation and the reboot flag.</summary>
    public interface IApplicationContext
    {
        IUserOperation UserOperation { get; set; }

        bool IsRebootRequired { get; set; }

        void RebootRequired();
    }

    /// <summary>A window or shell that blocks its input while work runs.</summary>
    public interface IBusyManager
    {
        void Block();

        void Unblock();
    }

    public interface IHaveBusy
    {
        bool IsBusy { get; set; }
    }

    public static class BusyManagerExtensions
    {
        /// <summary>Blocks now and unblocks once when the scope is disposed.</summary>
        public static IDisposable GetBusyScope(this IBusyManager busyManager)
        {
            if (busyManager == null) throw new ArgumentNullException(nameof(busyManager));

            busyManager.Block();
            return new BusyScope(busyManager);
        }

        private sealed class BusyScope : IDisposable
        {
            private IBusyManager busyManager;

            public BusyScope(IBusyManager busyManager)
            {
                this.busyManager = busyManager;
            }

            public void Dispose()
            {
                busyManager?.Unblock();
                busyManager = null;
            }
        }
    }

    public enum NotificationLevel
    {
        Attention,
        Warning,
        Critical,
    }

    public class NotificationData
    {
        public NotificationLevel Level { get; set; }

        /// <summary>Who raised the notification, so that it can withdraw it again.</summary>
        public object Tag { get; set; }
    }

    /// <summary>The application's notifications; views follow the list's changes.</summary>
    public interface INotificationManager
    {
        IList<NotificationData> Notifications { get; }
    }

    public static class NotificationManagerExtensions
    {
        public static void Add(this INotificationManager notificationManager, NotificationLevel level, object tag)
        {
            notificationManager.Notifications.Add(new NotificationData { Level = level, Tag = tag });
        }

        public static void RemoveAll(this INotificationManager notificationManager, object tag)
        {
            foreach (var notification in notificationManager.Notifications.Where(p => Equals(p.Tag, tag)).ToArray())
            {
                notificationManager.Notifications.Remove(notification);
            }
        }
    }
}
