/*
 * Serves as the launcher activity. It initializes Xamarin.Forms, maps, popups, local-notification
 * icon and Firebase, then loads the shared App. After that it asks for runtime permissions,
 * records Google Play Services status in msgText, creates the notification channel and logs the
 * Firebase token. Last, it schedules a wake-up alarm every minute that broadcasts to
 * AlarmReceiver, passing ServiceURL and EmailAccount from the App's persisted properties. Order
 * matters: those properties can only be read after LoadApplication, and the layout resources must
 * be set before the base OnCreate.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Plugin.LocalNotifications;

namespace ObmeVio.Droid
{
    /// <summary>
    /// Handling ScreenSize and Orientation changes here keeps the activity alive on rotation, so
    /// OnCreate and its alarm scheduling do not rerun then. The second filter opens VIEW links on
    /// the declared http host for any path, and AutoVerify requests app-link verification.
    /// </summary>
    [Activity(Label = "Safe Bus", Icon = "@drawable/logo", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.ActionView, Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "transit-portal.example", DataPathPrefix = "/", AutoVerify = true)]

    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        // The single permissions that RequestSMSPermission and RequestGeoPermission check before
        // requesting their matching groups.
        private const string permissionS = Manifest.Permission.ReceiveSms;
        private const string permission = Manifest.Permission.AccessFineLocation;
        private const string permissionAccountManager = Manifest.Permission.ReadContacts;
        
        static readonly string TAG = "MainActivity";
        // Channel ID registered by CreateNotificationChannel; on API 26 and later, notifications
        // must name this exact ID to appear in that channel.
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        // Set in OnCreate; alarmMethod uses it as the intent context, so it only works after
        // OnCreate has run.
        public static Activity ThisActivity { get; set; }
        public static Bundle Bundle { get; set; }

        // Holds the Play Services status text written by IsPlayServicesAvailable.
        public static string msgText { get; set; }
       
        readonly string[] PermissionsSMS =
        {
            Manifest.Permission.ReceiveSms, Manifest.Permission.ReadSms,Manifest.Permission.BroadcastSms, Manifest.Permission.WriteSms         };

        readonly string[] PermissionsLocation =
       {
            Manifest.Permission.AccessCoarseLocation,Manifest.Permission.AccessFineLocation         };

        // RequestAccountsManagerPermission requests this array as one group and checks entries by
        // position: 2 is ReadContacts, 4 AccessFineLocation, 6 ReceiveSms. Reordering the array
        // changes what gets checked.
        readonly string[] permissionAM =
       {
            Manifest.Permission.AccountManager,Manifest.Permission.GetAccounts,
            Manifest.Permission.ReadContacts,
            Manifest.Permission.AccessCoarseLocation,Manifest.Permission.AccessFineLocation,
           Manifest.Permission.ReceiveSms,Manifest.Permission.ReadSms,Manifest.Permission.BroadcastSms, Manifest.Permission.WriteSms          };

        protected override void OnCreate(Bundle bundle)
        {
            // These must be set before base.OnCreate, which inflates the tab and toolbar layouts.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            // Forms and the plugins are initialized before LoadApplication so App can use them.
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            Rg.Plugins.Popup.Popup.Init(this, bundle);
            LocalNotificationsImplementation.NotificationIconId = Resource.Drawable.logo_notification;

            Firebase.FirebaseApp.InitializeApp(this);

            ThisActivity = this;
            
            // Creating App makes Application.Current available, so the Properties reads below work
            // only after this call.
            LoadApplication(new App());
            
            try
            {
                // Exceptions are swallowed so a permission failure does not stop startup.
                RequestAccountsManagerPermission();
            }
            catch
            {
            }

            // Called for its effect on msgText and, when the error cannot be resolved, for Finish;
            // the rest of OnCreate still runs.
            bool isPlayServicesAvailable = IsPlayServicesAvailable();

            CreateNotificationChannel();
                      

            // The token may be null until Firebase has issued one; here it is only logged.
            var refreshedToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);



            try
            {
                    // Extras come from persisted Forms properties and are only added when present,
                    // so AlarmReceiver keeps its own defaults otherwise.
                    Intent intent = new Intent(this, typeof(AlarmReceiver));
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("ServiceURL"))
                    {
                        intent.PutExtra("ServiceURL", Xamarin.Forms.Application.Current.Properties["ServiceURL"].ToString());
                    }
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("EmailAccount"))
                    {
                        intent.PutExtra("EmailAccount", Xamarin.Forms.Application.Current.Properties["EmailAccount"].ToString());
                    }

                    // Same request code and intent as the call below, so this UpdateCurrent call
                    // writes the new extras into the PendingIntent the alarm then uses.
                    PendingIntent pendingIntent = PendingIntent.GetBroadcast(this, 0, intent, PendingIntentFlags.UpdateCurrent);
                    AlarmManager alarmManager = GetSystemService(AlarmService).JavaCast<AlarmManager>();
                    PendingIntent pintent = PendingIntent.GetBroadcast(this, 0, intent, 0);

                    // The first broadcast comes 5 000 ms from now on the elapsed-realtime clock,
                    // then one every 60 000 ms. Each launch replaces the earlier alarm for this
                    // PendingIntent.
                    alarmManager.SetRepeating(AlarmType.ElapsedRealtimeWakeup, Android.OS.SystemClock.ElapsedRealtime() + 5000, 1000 * 60 * 1, pintent); // 1 mins   
            }
            catch (Exception ex)
            {
            }
        }

        // Returns true only on ConnectionResult.Success. A user-resolvable error stores the system
        // error text in msgText; any other error stores a fixed message and closes the activity.
        public bool IsPlayServicesAvailable()
        {
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    msgText = Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode);
                else
                {
                    msgText = "This device is not supported";
                    Finish();
                }
                return false;
            }
            else
            {
                msgText = "Google Play Services is available.";
                return true;
            }
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // Max importance lets these notifications alert the user. Creating a channel again
            // with the same ID does not add a second one, so this runs on every launch.
            var channel = new NotificationChannel(CHANNEL_ID, "Safe Buss Notifications", NotificationImportance.Max)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        // Schedules one exact wake-up alarm at the current wall-clock time, so it fires almost at
        // once, broadcasting to Models.AlarmReceiverCS. Reschedules replace it because request
        // code 0 is reused.
        public void alarmMethod()
        {
            AlarmManager alarm = (AlarmManager)GetSystemService(AlarmService);
            Intent alarmIntent = new Intent(ThisActivity, typeof(Models.AlarmReceiverCS));
            PendingIntent pending = PendingIntent.GetBroadcast(ThisActivity, 0, alarmIntent, 0);

            alarm.SetExact(AlarmType.RtcWakeup, DateTimeOffset.Now.ToUnixTimeMilliseconds(), pending);
        }

        // Runtime permissions exist from API 23; below that they are granted at install and
        // nothing happens. If ReceiveSms is missing, it either shows an indefinite snackbar whose
        // OK requests the SMS group or requests it directly, using request code 0 in both cases.
        void RequestSMSPermission()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (ContextCompat.CheckSelfPermission(this, permissionS) != Permission.Granted)
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(this, permissionS))
                    {
                        View layout = FindViewById(Android.Resource.Id.Content);
                        Snackbar.Make(layout, "Recieve messages", Snackbar.LengthIndefinite)
                        .SetAction("OK", v => ActivityCompat.RequestPermissions(this, PermissionsSMS, 0))
                        .Show();

                    }
                    else
                    {
                        // Finally request permissions with the list of permissions and Id
                        ActivityCompat.RequestPermissions(this, PermissionsSMS, 0);
                    }

                    return;
                }
            }
        }

        // Same pattern as RequestSMSPermission, keyed on AccessFineLocation and requesting both
        // location permissions.
        void RequestGeoPermission()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (ContextCompat.CheckSelfPermission(this, permission) != Permission.Granted)
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(this, permission))
                    {
                        View layout = FindViewById(Android.Resource.Id.Content);
                        Snackbar.Make(layout, "Location access is required to show location on Map.", Snackbar.LengthIndefinite)
                        .SetAction("OK", v => ActivityCompat.RequestPermissions(this, PermissionsLocation, 0))
                        .Show();

                    }
                    else
                    {
                        // Finally request permissions with the list of permissions and Id
                        ActivityCompat.RequestPermissions(this, PermissionsLocation, 0);
                    }

                    return;
                }
            }
        }

        // Starts only when ReadContacts or AccessFineLocation is missing. Then three rationale
        // checks run one after another, for ReadContacts, AccessFineLocation and ReceiveSms. Each
        // either shows its own snackbar or requests the whole permissionAM group with code 0, so
        // one call can show several snackbars or send the request more than once.
        void RequestAccountsManagerPermission()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (ContextCompat.CheckSelfPermission(this, permissionAM[2]) != Permission.Granted
                    || ContextCompat.CheckSelfPermission(this, permissionAM[4]) != Permission.Granted)
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(this, permissionAM[2]))
                    {
                        //Explain to the user why we need to read the contacts
                        View layout = FindViewById(Android.Resource.Id.Content);
                        Snackbar.Make(layout, "Read Contacts is required to retrive User Data.", Snackbar.LengthIndefinite)
                        .SetAction("OK", v => ActivityCompat.RequestPermissions(this, permissionAM, 0))
                        .Show();

                    }
                    else
                    {
                        // Finally request permissions with the list of permissions and Id
                        ActivityCompat.RequestPermissions(this, permissionAM, 0);
                    }

                    if (ActivityCompat.ShouldShowRequestPermissionRationale(this, permissionAM[4]))
                    {
                        View layout = FindViewById(Android.Resource.Id.Content);
                        Snackbar.Make(layout, "Location access is required to show location on Map.", Snackbar.LengthIndefinite)
                        .SetAction("OK", v => ActivityCompat.RequestPermissions(this, permissionAM, 0))
                        .Show();

                    }
                    else
                    {
                        // Finally request permissions with the list of permissions and Id
                        ActivityCompat.RequestPermissions(this, permissionAM, 0);
                    }

                    if (ActivityCompat.ShouldShowRequestPermissionRationale(this, permissionAM[6]))
                    {
                        View layout = FindViewById(Android.Resource.Id.Content);
                        Snackbar.Make(layout, "Recieve messages.", Snackbar.LengthIndefinite)
                        .SetAction("OK", v => ActivityCompat.RequestPermissions(this, permissionAM, 0))
                        .Show();

                    }
                    else
                    {
                        // Finally request permissions with the list of permissions and Id
                        ActivityCompat.RequestPermissions(this, permissionAM, 0);
                    }
                }
            }
        }
    }
}
