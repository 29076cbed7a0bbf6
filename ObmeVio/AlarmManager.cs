/*
 * Schedules a local notification, under the given id, for the next time the clock shows
 * hour:minute (today if that is still to come, else tomorrow).
 */
using System;
using Plugin.LocalNotifications;

namespace ObmeVio
{
    internal class AlarmManager
    {
        static readonly AlarmManager instance = new AlarmManager();

        public static AlarmManager INSTANCE()
        {
            return instance;
        }

        public void StartAlarm(int hour, int minute, string title, string message, string id)
        {
            var time = DateTime.Today.AddHours(hour).AddMinutes(minute);
            if (time <= DateTime.Now)
                time = time.AddDays(1);
            CrossLocalNotifications.Current.Show(title, message, int.Parse(id), time);
        }
    }
}
