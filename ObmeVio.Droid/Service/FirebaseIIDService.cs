/*
 * Firebase instance-ID service that reacts to a changed FCM token. It copies the token, a random
 * UUID and platform code 2 into static fields on BusCode, StudentList and Page1. It then
 * subscribes the device to the "all" and "andriod" topics. On creation it only logs the current
 * token.
 */
using System;
using Firebase.Iid;
using Firebase.Messaging;
using Android.App;
using Android.Util;
using ObmeVio.Views;

namespace ObmeVio.Droid.Service
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    class FirebaseIIDService : FirebaseInstanceIdService
    {
        private const string TAG = "MyFirebaseIIDService";

        public override void OnCreate()
        {
            base.OnCreate();

            SendRegistrationToServer();
        }
        public override void OnTokenRefresh()
        {
            base.OnTokenRefresh();
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            // A new random UUID is generated on every refresh, so the stored vid changes each time
            // the token does.
            String vendorId = Java.Util.UUID.RandomUUID().ToString();
           
            // With no token yet, nothing is stored or subscribed; only the log line runs.
            if (refreshedToken != null)
            {
                BusCode.token = refreshedToken;
                BusCode.vid = vendorId;
                BusCode.os = 2;

                StudentList.vid = vendorId;
                StudentList.token = refreshedToken;
                StudentList.os = 2;

                Page1.vid = vendorId;
                Page1.token = refreshedToken;
                Page1.os = 2;

                FirebaseMessaging.Instance.SubscribeToTopic("all");
                FirebaseMessaging.Instance.SubscribeToTopic("andriod");
            }

            Log.Debug(TAG, "Refreshed token: " + refreshedToken);

        }

        void SendRegistrationToServer()
        {
            var token = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + token);
        }
    }
}
