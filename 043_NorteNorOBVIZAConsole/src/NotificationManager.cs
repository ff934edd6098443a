/*
 * Keeps notifications in an ObservableCollection behind IList, so bound views see additions and
 * removals.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NorteNor.OBVIZA.Console
{
    internal class NotificationManager : INotificationManager
    {
        public IList<NotificationData> Notifications { get; } = new ObservableCollection<NotificationData>();
    }
}
