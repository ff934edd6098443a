/*
 * Keeps a count of warning-level notifications for the warning badge, recalculated from the whole
 * notification collection each time it changes.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Caliburn.Micro;

namespace NorteNor.OBVIZA
{
    [Extension("FC7F2534-A787-4737-9F97-50B9D22437C6", "A4B1D6E7-0B5C-4990-BD53-AC0F2C3B35C9", Order = 1000)]
    public class CounterWarningViewModel : Screen, IExtension
    {
        private readonly INotificationManager notificationManager;
        private int _count;

        public CounterWarningViewModel(INotificationManager notificationManager)
        {
            if (notificationManager == null)
            {
                throw new ArgumentNullException(nameof(notificationManager));
            }

            this.notificationManager = notificationManager;

            Ctor();
        }

        public int Count
        {
            get { return _count; }
            // Only the change handler updates the count, and a change notification is raised only
            // when the value differs.
            private set
            {
                if (_count != value)
                {
                    _count = value;
                    NotifyOfPropertyChange(nameof(Count));
                }
            }
        }

        private void Ctor()
        {
            // A collection without change events is never watched, so Count stays 0; it is also 0
            // until the first change arrives.
            if(this.notificationManager.Notifications is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged += OnNotificationsChanged;
            }
        }

        private void OnNotificationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Count = notificationManager.Notifications.Count(p => p.Level == NotificationLevel.Warning);
        }
    }
}
