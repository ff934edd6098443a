/*
 * Counts critical notifications for a badge and lets the user jump to a configured navigation
 * target. The count is recomputed from the notification manager's collection on every change
 * event. Navigate needs Configure to have set the target first, and CanNavigate reports whether it
 * has.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace NorteNor.OBVIZA
{
    [Extension("256C0D53-115D-43C7-A7A1-BD218FF2BDD0", "A4B1D6E7-0B5C-4990-BD53-AC0F2C3B35C9", Order = 500)]
    public class CounterCriticalViewModel : Screen, IExtension
    {
        private readonly INotificationManager notificationManager;
        private readonly INavigationManager navigationManager;
        private int _count;
        private string navigateToId;

        public CounterCriticalViewModel(INotificationManager notificationManager, INavigationManager navigationManager)
        {
            if (notificationManager == null)
            {
                throw new ArgumentNullException(nameof(notificationManager));
            }
            if (navigationManager == null)
            {
                throw new ArgumentNullException(nameof(navigationManager));
            }

            this.notificationManager = notificationManager;
            this.navigationManager = navigationManager;

            Ctor();
        }

        public int Count
        {
            // Both the getter and the setter are public so the view can bind to the count.
            get { return _count; }
            set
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
            // Only a collection that raises change events is watched; otherwise Count stays 0.
            // Count is first computed on the first change, not at construction.
            if (this.notificationManager.Notifications is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged += OnNotificationsChanged;
            }
        }

        private void OnNotificationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Does a full rescan on every change, whatever was added or removed: with three
            // critical and two warning items, Count becomes 3.
            Count = notificationManager.Notifications.Count(p => p.Level == NotificationLevel.Critical);
        }

        public void Configure(string navigateToId)
        {
            // Rejecting empty ids keeps CanNavigate's null check sufficient, because once
            // configured the target is always non-empty.
            if (string.IsNullOrEmpty(navigateToId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(navigateToId));
            }

            this.navigateToId = navigateToId;
        }

        public async Task Navigate()
        {
            await navigationManager.NavigateToAsync(navigateToId);
        }

        public bool CanNavigate()
        {
            return navigateToId != null;
        }
    }
}
