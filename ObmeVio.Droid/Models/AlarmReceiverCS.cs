/*
 * Plays the device's default alarm ringtone once, whatever intent it receives.
 */
using Android.Content;
using Android.Media;

namespace ObmeVio.Droid.Models
{
    [BroadcastReceiver(Enabled = true)]
    class AlarmReceiverCS : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var notification = RingtoneManager.GetDefaultUri(RingtoneType.Alarm);
            var r = RingtoneManager.GetRingtone(context, notification);
            r?.Play();
        }
    }
}
