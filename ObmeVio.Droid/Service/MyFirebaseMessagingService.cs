/*
 * Handles incoming FCM messages. Each message's notification body is logged, stored in
 * BusCode.message, and Page1.Flag is set. A local notification titled with the sender is then
 * raised; it plays the raw LI sound and opens MainActivity on tap.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Firebase.Messaging;
using ObmeVio.Views;

namespace ObmeVio.Droid.Service
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        string messagebody;
        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);
            // GetNotification returns null for data-only messages, which then have no body.
            Log.Debug(TAG, "Notification Message Body: " + message.GetNotification()?.Body);

            messagebody = message.GetNotification()?.Body;
            BusCode.message = messagebody;
            Page1.Flag = true;
            sendNotification(message.From, message.GetNotification()?.Body);
         
        }
       

        public void sendNotification(String title, String message)
        {
            var uri = Android.Net.Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + Resource.Raw.LI);

            var intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            // OneShot lets the tap intent be used once, and its request code is NOTIFICATION_ID.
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
            // The ID is the same on every call, so a new message replaces the notification already
            // shown instead of adding another.
            notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());



        }

    }
}
