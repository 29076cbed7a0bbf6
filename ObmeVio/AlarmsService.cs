/*
 * Schedules two local alarms from the first stored child's bus schedule: one at the schedule's
 * FinTime and one fifteen minutes before its MorTime. Each time must pass TimeChecker.FormatCheck,
 * then its "hours:minutes" parts are turned into integers for AlarmManager.
 */
using System;

namespace ObmeVio
{
    public static class AlarmsService
    {
        public static void StartAlarms()
        {
            var id = Store.Instance().GetSChildren()[0].SchedulId;
            var mySchdTime = Store.Instance().GetScheduleById(id).FinTime;
            if (TimeChecker.FormatCheck(mySchdTime))
            {
                AlarmManager.INSTANCE().StartAlarm(Convert.ToInt32(mySchdTime.Split(':')[0]), Convert.ToInt32(mySchdTime.Split(':')[1]), "Bus", "Your Bus Is Reach Your School", "19");
            }
            var time = Store.Instance().GetScheduleById(id).MorTime;
            if (TimeChecker.FormatCheck(time))
            {
                var hours = Convert.ToInt32(time.Split(':')[0]);
                hours *= 60;
                var minutes = hours + Convert.ToInt32(time.Split(':')[1]);
                // Works in minutes since midnight, so hour boundaries carry over: "7:10" is 430
                // minutes, minus 15 gives 415, which is 6:55.
                int arriveTime = minutes - 15;
                // Minutes aren't zero-padded here ("7:5"), which still parses.
                var timeString = arriveTime / 60 + ":" + arriveTime % 60;
                AlarmManager.INSTANCE().StartAlarm(Convert.ToInt32(timeString.Split(':')[0]), Convert.ToInt32(timeString.Split(':')[1]), "Bus", "Your Chid(s) Is Went To Scholl", "1");
            }

        }
    }
}
