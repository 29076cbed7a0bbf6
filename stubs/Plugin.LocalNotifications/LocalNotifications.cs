/*
 * Stand-in for the local-notifications plug-in, which is not served here: CrossLocalNotifications
 * .Current shows a notification now, or schedules it for a time, printing it the way the phone
 * shows it ("[notification] title | body"). Showing an id again replaces the one scheduled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Plugin.LocalNotifications.Abstractions;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id = 0);
        void Show(string title, string body, int id, DateTime notifyTime);
    }
}

namespace Plugin.LocalNotifications
{
    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new LocalNotificationsImplementation();
    }

    public class LocalNotificationsImplementation : ILocalNotifications
    {
        public static int NotificationIconId { get; set; }

        readonly Dictionary<int, Timer> scheduled = new Dictionary<int, Timer>();

        public void Show(string title, string body, int id = 0)
        {
            Console.WriteLine("[notification] " + title + " | " + body);
        }

        public void Show(string title, string body, int id, DateTime notifyTime)
        {
            var delay = notifyTime - DateTime.Now;
            if (delay < TimeSpan.Zero)
                delay = TimeSpan.Zero;
            lock (scheduled)
            {
                if (scheduled.TryGetValue(id, out var old))
                    old.Dispose();
                scheduled[id] = new Timer(_ => Show(title, body, id), null, delay, Timeout.InfiniteTimeSpan);
            }
            Console.WriteLine("[scheduled] " + id + " at " + notifyTime.ToString("yyyy-MM-dd HH:mm") + " | " + title + " | " + body);
        }
    }
}
