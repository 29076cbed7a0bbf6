/*
 * Stand-in for Android.App and the support libraries (part of stubs/Android, the phone
 * stand-in): activities, services, alarms that really fire their receiver, pending intents,
 * notification channels and notifications (printed), permissions (all granted).
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public bool AutoVerify { get; set; }
        public int Priority { get; set; }
    }

    public class Application : Context
    {
        public static Context Context => Phone.AppContext;
    }

    public class Activity : Context
    {
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Only marks the activity as finishing and prints; unlike on Android, no OnPause, OnStop
        /// or OnDestroy follows.
        /// </summary>
        public void Finish()
        {
            IsFinishing = true;
            Phone.Print("activity", GetType().Name + " finished");
        }

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Never null in this stub: any id gives a new, empty View, where Android returns null for
        /// an id that is not in the layout.
        /// </summary>
        public View FindViewById(int id) => new View(this) { Id = id };
    }

    public enum StartCommandResult { NotSticky = 2, RedeliverIntent = 3, Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public virtual void OnTaskRemoved(Intent rootIntent) { }
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x08000000 }

    /// <summary>
    /// As on Android, asking again for a pending intent with the same request code, target and
    /// action gives the same one; UpdateCurrent replaces its extras.
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        static readonly Dictionary<string, PendingIntent> existing = new Dictionary<string, PendingIntent>();

        PendingIntent(bool broadcast, Intent intent) { IsBroadcast = broadcast; Intent = intent; }

        internal bool IsBroadcast { get; }
        internal Intent Intent { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

        static PendingIntent Get(bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The key leaves out the intent's data and categories, which Android's intent matching
            // compares, and the OneShot flag has no effect here.
            var key = broadcast + "/" + requestCode + "/" + intent.Component + "/" + intent.Action;
            lock (existing)
            {
                if (!existing.TryGetValue(key, out var pending))
                    existing[key] = pending = new PendingIntent(broadcast, intent);
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                    pending.Intent.Extras = intent.Extras.Copy();
                return pending;
            }
        }

        internal static void Forget()
        {
            lock (existing) existing.Clear();
        }
    }

    /// <summary>
    /// Alarms really fire: the pending intent's receiver gets it at the time asked, and again
    /// each interval for a repeating alarm. A new alarm for the same pending intent replaces the
    /// old one.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        readonly Dictionary<PendingIntent, Timer> alarms = new Dictionary<PendingIntent, Timer>();

        /// <summary>
        /// Fires at exactly each interval, while Android has treated SetRepeating as inexact since
        /// API 19.
        /// </summary>
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Set(type, triggerAtMillis, intervalMillis, operation);

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, -1, operation);

        void Set(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            long now = type == AlarmType.Rtc || type == AlarmType.RtcWakeup ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : SystemClock.ElapsedRealtime();
            long due = Math.Min(Math.Max(0, triggerAtMillis - now), uint.MaxValue - 1);
            lock (alarms)
            {
                if (alarms.TryGetValue(operation, out var old))
                    old.Dispose();
                alarms[operation] = new Timer(_ => Phone.Deliver(operation), null, due, intervalMillis > 0 ? intervalMillis : Timeout.Infinite);
            }
            Phone.Print("alarm", (operation.Intent.Component?.Name ?? operation.Intent.Action) + " in " + due / 1000 + " s" + (intervalMillis > 0 ? ", every " + intervalMillis / 1000 + " s" : ""));
        }

        internal void CancelAll()
        {
            lock (alarms)
            {
                foreach (var timer in alarms.Values)
                    timer.Dispose();
                alarms.Clear();
            }
        }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId, Title, Text;
        internal int SmallIcon;
        internal Android.Net.Uri Sound;
        internal PendingIntent ContentIntent;
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) => Phone.Print("channel", channel.Id + " '" + channel.Name + "' " + channel.Importance);
    }
}

namespace Android.Support.V4.App
{
    using Android.App;

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetDefaults(int defaults) => this;
            public Builder SetSound(Android.Net.Uri sound) { notification.Sound = sound; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() => notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>
        /// The id is ignored, so a second Notify with the same id prints again instead of replacing
        /// the shown notification as Android does.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Phone.Print("notification", notification.Title + " | " + notification.Text);
            if (notification.Sound != null)
                Phone.Print("sound", notification.Sound.ToString());
        }
    }

    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        /// <summary>
        /// No dialog is shown and no OnRequestPermissionsResult callback follows; the call only
        /// prints.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Phone.Print("permissions", "granted " + string.Join(", ", permissions));
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}

namespace Android.Support.Design.Widget
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        readonly string text;
        Snackbar(string text) { this.text = text; }
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);
        /// <summary>
        /// The action and its handler are dropped, so the handler is never called.
        /// </summary>
        public Snackbar SetAction(string text, Action<View> clickHandler) => this;
        public void Show() => Phone.Print("snackbar", text);
    }
}
