/*
 * A service that does no work of its own. It asks Android to restart it, redelivering the last
 * intent, if its process is killed. When the app's task is swiped away, it arms a repeating
 * wake-up alarm that broadcasts to AlarmReceiver.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;


namespace ObmeVio.Droid
{
    [Service]
    public class LongRunningTaskService : Android.App.Service
    {
        public override IBinder OnBind(Intent intent)
        {
            // This method must be overridden however it does not need to return a value for what we are trying to achieve
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // We return REDELIVER_INTENT so that the system will restart the Service and redeliver the last intent if it is killed.
           
            return StartCommandResult.RedeliverIntent;
        }

        public override void OnDestroy()
        {
            // Base class does little however if it did this method would still need to be called
        
            base.OnDestroy();

        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            // Schedules a repeating alarm once the application has been removed from the recent apps list

            Intent intentVal = new Intent(this, typeof(AlarmReceiver));

            var alarmMgr = GetSystemService(AlarmService).JavaCast<AlarmManager>();
            // Flags 0 return the broadcast PendingIntent already armed by MainActivity as it is,
            // keeping its ServiceURL and EmailAccount extras. With ElapsedRealtimeWakeup the
            // first alarm is 14400 ms (14.4 s) from now on the since-boot clock, and the interval
            // is 14400 ms.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(this, 0, intentVal, 0);

            // repeatedly checks the status of service
            alarmMgr.SetRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + 14400, 14400, pendingIntent);

        }

    }

   
}
