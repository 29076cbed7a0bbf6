/*
 * Runs the Android side of the app inside a Session and checks MainActivity's start-up work, the
 * repeating alarm and its receivers, the push token and messages, and the styled entry. Each test
 * opens its Session in a using block, so it is disposed even when an assertion fails. Results come
 * from the lines the phone records, from Phone's state and from static fields that the pages fill
 * as the app runs.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Widget;
using ObmeVio.Droid;
using ObmeVio.Droid.Models;
using ObmeVio.Droid.Service;
using ObmeVio.Models;
using ObmeVio.Services;
using ObmeVio.Views;
using Plugin.LocalNotifications;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace ObmeVio.Tests
{
    public class AndroidTests
    {
        [Fact]
        public void MainActivityChecksPlayServicesMakesTheChannelAndRegistersTheServices()
        {
            using (var session = new Session())
            {
                session.Shown<Welcome>();
                Assert.Equal("Google Play Services is available.", MainActivity.msgText);
                // MainActivity keeps itself in a static field, and that field must hold the very
                // activity the phone started.
                Assert.Same(Phone.Activity, MainActivity.ThisActivity);
                Assert.Equal(Resource.Drawable.logo_notification, LocalNotificationsImplementation.NotificationIconId);
                session.Line("[channel] my_notification_channel 'Safe Buss Notifications' Max");
                Assert.DoesNotContain(session.Lines, l => l.StartsWith("[permissions]"));
                Assert.IsType<AccountsService>(Phone.Run(() => DependencyService.Get<IAccountsService>()));
                Assert.Equal("NotificationsCS", Phone.Run(() => DependencyService.Get<INotificationsCS>().GetType().Name));
                Assert.Equal(Session.Account, Phone.Run(() => DependencyService.Get<IAccountsService>().GetData()));
                // Clearing the phone's Google account must change GetData's answer, so the service
                // reads the setting on each call instead of keeping the first value.
                Phone.Settings.GoogleAccount = "";
                Assert.Equal("", Phone.Run(() => DependencyService.Get<IAccountsService>().GetData()));
            }
        }

        [Fact]
        public void AlarmReceiverRunsEveryMinuteWithTheExtrasAndAsksTheStatuses()
        {
            using (var session = new Session(loggedIn: true))
            {
                session.Restart();
                // After Restart, the logged-in app must arm the alarm, and its broadcast must
                // carry both the service address and the stored account.
                session.Line("[alarm] AlarmReceiver in 5 s, every 60 s");
                session.Line("[broadcast] AlarmReceiver ServiceURL=" + session.Server.ServiceUrl + " EmailAccount=" + Session.Account, 10);

                var receiver = new AlarmReceiver();
                // OnReceive is called directly with only ServiceURL in the intent and no
                // EmailAccount; nothing is asserted, so it only has to return without throwing.
                receiver.OnReceive(Phone.Activity, new Intent(Phone.Activity, typeof(AlarmReceiver)).PutExtra("ServiceURL", session.Server.ServiceUrl));
                Assert.Contains("\"Riding_status\":1", receiver.GetStudentStatus("1", "101").Result);
                Assert.Contains("\"StudentID\":101", receiver.GetParentStudentsStatus(Session.Account).Result);
                Assert.Equal(Session.Account, receiver.GetAccountData(Phone.Activity));
            }
        }

        [Fact]
        public void LongRunningServiceRearmsTheAlarmAndAlarmReceiverCSRings()
        {
            using (var session = new Session())
            {
                session.Shown<Welcome>();
                Phone.Activity.StartService(new Intent(Phone.Activity, typeof(LongRunningTaskService)));
                session.Line("[service] LongRunningTaskService started");
                Phone.Run(() => new LongRunningTaskService().OnTaskRemoved(null));
                session.Line("[alarm] AlarmReceiver in 14 s, every 14 s");
                // The lines logged so far are counted first, so only a broadcast after the re-arm
                // counts; a broadcast from an earlier alarm would otherwise end the wait at once.
                int rearmed = session.Lines.Count();
                session.Until(() => session.Lines.Skip(rearmed).Any(l => l.StartsWith("[broadcast] AlarmReceiver")), 20);
                Assert.StartsWith("[broadcast] AlarmReceiver ServiceURL=" + session.Server.ServiceUrl, session.Lines.Skip(rearmed).First(l => l.StartsWith("[broadcast] AlarmReceiver")));

                // AlarmReceiverCS is found by name and created with nonPublic set to true, which
                // lets Activator use a constructor that is not public; the intent's action is
                // arbitrary, and the alarm ringtone must play anyway.
                var ringer = (BroadcastReceiver)Activator.CreateInstance(typeof(MainActivity).Assembly.GetType("ObmeVio.Droid.Models.AlarmReceiverCS"), true);
                ringer.OnReceive(Phone.Activity, new Intent("any"));
                session.Line("[ringtone] content://settings/system/alarm_alert");
            }
        }

        [Fact]
        public void PushTokenFillsThePagesAndMessagesAndTopicsReachThePhone()
        {
            using (var session = new Session())
            {
                // The push token must reach the static token fields of BusCode, StudentList and
                // Page1, with 2 as the os code and one vid shared by the pages.
                session.Until(() => BusCode.token == Phone.Push.Token);
                Assert.Equal(Phone.Push.Token, StudentList.token);
                Assert.Equal(Phone.Push.Token, Page1.token);
                Assert.Equal(2, BusCode.os);
                Assert.Equal(BusCode.vid, Page1.vid);
                session.Until(() => Phone.Push.Topics.Contains("all") && Phone.Push.Topics.Contains("andriod"));

                session.Server.Send(Phone.Push.Token, false, "Smart Code", "Safe Bus", "Hello");
                session.Line("[notification] Smart Code | Hello");
                session.Until(() => BusCode.message == "Hello" && Page1.Flag);
                // A message with no title and no body still gives a notification with empty text,
                // and BusCode.message goes back to null, so the field follows the latest message
                // rather than keeping the last non-empty one.
                session.Server.Send(Phone.Push.Token, false, "Smart Code", null, null);
                session.Until(() => session.Lines.Contains("[notification] Smart Code | ") && BusCode.message == null);

                var student = Phone.Run(() => new Student());
                Assert.Equal("sent", student.firebaseTopic("all", "Trip starts", "Safe Bus", true).Result);
                session.Line("[notification] /topics/all | Trip starts");
            }
        }

        [Fact]
        public void EntryRendererStylesEveryEntry()
        {
            using (var session = new Session())
            {
                session.Shown<Welcome>();
                Device.User.Tap("Img_loginBtn");
                session.Shown<Page1>();
                // Page1 must hold exactly one such renderer; Single throws if there are none or
                // several.
                var renderer = Phone.Run(() => Phone.Window.Renderers.Values.OfType<CustomEntryRenderer>().Single());
                var control = renderer.Control;
                Assert.Equal(Android.Graphics.Color.Transparent.ToArgb(), control.BackgroundColor.ToArgb());
                Assert.Equal(Android.Text.InputTypes.TextVariationPassword, control.InputType);
                Assert.Equal(Android.Graphics.Color.DarkGray.ToArgb(), control.HintTextColors.DefaultColor);
                Assert.Equal(Resource.Drawable.my_cursor, control.Fields["mCursorDrawableRes"]);
            }
        }
    }
}
