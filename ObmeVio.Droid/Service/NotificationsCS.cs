/*
 * Gives shared code, through DependencyService as INotificationsCS, a way to raise a local
 * notification with a chosen title and text. It is built like the one in
 * MyFirebaseMessagingService: it plays the raw LI sound and reopens MainActivity on tap.
 */
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using ObmeVio.Services;
using Xamarin.Forms;
using ObmeVio.Droid.Service;

[assembly: Dependency(typeof(NotificationsCS))]
namespace ObmeVio.Droid.Service
{
    class NotificationsCS : INotificationsCS
    {
        public void sendNotification(string title, string message)
        {
            

            // SetDefaults(0) below clears default sound, vibration and lights, so this URI is the
            // only sound set on the builder.
            var uri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/" + Resource.Raw.LI);

            var intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            // With OneShot, the pending intent can fire only once.
            var pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);
            var notificationBuilder = new NotificationCompat.Builder(Android.App.Application.Context, MainActivity.CHANNEL_ID)
                         .SetSmallIcon(Resource.Drawable.notification_tile_bg)
                         .SetDefaults(0)
                         .SetSound(uri)
                         .SetContentTitle(title)
                         .SetContentText(message)
                         .SetAutoCancel(true)
                         .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(Android.App.Application.Context);
            // Shares NOTIFICATION_ID with MyFirebaseMessagingService, so a notification raised
            // here replaces a push notification still on screen, and the reverse.
            notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
        }
    }
}
