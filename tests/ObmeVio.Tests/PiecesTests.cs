/*
 * Exercises the app's demo pages, event relay, localization helpers and service wrappers one at a
 * time. UI pieces are pushed onto a running session and checked through their named children or
 * printed lines. The helpers are loaded by reflection and switched between cultures. The service
 * wrappers are called against a stopped service and a refusing one, to check what they answer
 * instead of throwing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Device;
using ObmeVio.Models;
using ObmeVio.Services;
using ObmeVio.Views;
using ObmeVio.Views.Demo;
using Rg.Plugins.Popup.Services;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace ObmeVio.Tests
{
    public class PiecesTests
    {
        [Fact]
        public void SlidingPanelDemoSwapsItsSubPagesAndSlides()
        {
            using (var session = new Session(loggedIn: true))
            {
                // The demo is pushed onto the cached student list page, so it sits above a
                // logged-in app.
                Phone.Run(() => App.StudentListPage.Navigation.PushAsync(new SlidUpPanelDemo()));
                var demo = session.Shown<SlidUpPanelDemo>();
                var panel = demo.FindByName<StackLayout>("DynamicPageView");
                var body = demo.FindByName<StackLayout>("body");
                User.Tap("onPage1ButtonClick");
                // Each button replaces the whole content of DynamicPageView, which must hold
                // exactly one child, and page1 shows the trip's start time.
                session.Until(() => panel.Children.Single() is page1 p && p.FindByName<Label>("start_time").Text == "07:00");
                User.Tap("onPage2ButtonClick");
                session.Until(() => panel.Children.Single() is page2);
                // The body's offset is read on the phone thread before the handle tap, so the
                // slide can be judged by the offset getting smaller.
                double rest = Phone.Run(() => body.TranslationY);
                User.Tap("Handle_Tapped");
                session.Until(() => body.TranslationY < rest);
            }
        }

        [Fact]
        public void PopupDemoIsShownAndClosed()
        {
            using (var session = new Session())
            {
                session.Shown<Welcome>();
                // Popups go through the plugin's own navigation stack and print their state when
                // shown and when closed, and both fields start empty.
                Phone.Run(() => PopupNavigation.Instance.PushAsync(new popupDemoo()));
                session.Line("[popup] popupDemoo studentCode='' studentPassword=''");
                Phone.Run(() => PopupNavigation.Instance.PopAsync());
                session.Line("[popup] popupDemoo closed");
            }
        }

        [Fact]
        public void UtilitiesRelayEventsAndSmsRetrieverIsOptional()
        {
            using (var session = new Session())
            {
                string received = null;
                // Any object can subscribe. The handler runs inside the same phone-thread call as
                // Notify, so received is already set when the assertion runs.
                var subscriber = new object();
                Phone.Run(() =>
                {
                    subscriber.Subscribe<string>(ObmeVio.Services.Events.SmsRecieved, text => received = text);
                    Utilities.Notify(ObmeVio.Services.Events.SmsRecieved, "Passcode: 1");
                    // Starting the SMS retriever must not crash, because Dispose fails the test if
                    // a [crash] line was printed.
                    CommonServices.ListenToSmsRetriever();
                });
                Assert.Equal("Passcode: 1", received);
            }
        }

        /// <summary>The resource name an image source from ImageSource.FromResource loads.</summary>
        static string ResourceOf(object source)
        {
            // The source holds a stream factory delegate, and the resource name sits in a field of
            // its closure or of a closure nested inside it.
            object target = ((StreamImageSource)source).Stream;
            // Searches at most four levels. Each level reads every instance field of the
            // delegate's target and returns the first string naming an image resource; otherwise
            // it follows the first delegate field. It returns null if nothing is found or the
            // chain ends.
            for (int depth = 0; depth < 4 && target != null; depth++)
            {
                var holder = target is Delegate d ? d.Target : target;
                var fields = holder.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(f => f.GetValue(holder)).ToList();
                var name = fields.OfType<string>().FirstOrDefault(s => s.StartsWith("ObmeVio.Images."));
                if (name != null)
                    return name;
                target = fields.OfType<Delegate>().FirstOrDefault();
            }
            return null;
        }

        [Fact]
        public void LocalizationExtensionAndImageConverterFollowTheCulture()
        {
            using (var session = new Session())
            {
                session.Shown<Welcome>();
                var assembly = typeof(App).Assembly;
                // Both helpers are loaded by name from the app assembly and built with Activator.
                var extensionType = assembly.GetType("ObmeVio.Extensions.LocalizationExtension");
                var converter = (IValueConverter)Activator.CreateInstance(assembly.GetType("ObmeVio.Converters.LocalizationImageConverter"));
                var extension = (Xamarin.Forms.Xaml.IMarkupExtension)Activator.CreateInstance(extensionType);
                // Ci is a static property, set with a null target, so it changes the culture for
                // every extension instance.
                var ci = extensionType.GetProperty("Ci");
                var text = extensionType.GetProperty("Text");

                ci.SetValue(null, new CultureInfo("ar-EG"));
                text.SetValue(extension, "Home");
                // Under Arabic, the extension gives the Arabic word for Home while the converter
                // gives the en image, the language not in use; under English the two swap.
                Assert.Equal("الرئيسية", extension.ProvideValue(null));
                Assert.Equal("ObmeVio.Images.enLocal.png", ResourceOf(converter.Convert(null, typeof(ImageSource), null, null)));

                ci.SetValue(null, new CultureInfo("en-US"));
                Assert.Equal("Home", extension.ProvideValue(null));
                Assert.Equal("ObmeVio.Images.arLocal.png", ResourceOf(converter.Convert(null, typeof(ImageSource), null, null)));
                // With no Text set, the extension gives null instead of throwing.
                text.SetValue(extension, null);
                Assert.Null(extension.ProvideValue(null));
            }
        }
    }

    public class ServiceAnswerTests
    {
        [Fact]
        public void CallsAnswerNullEmptyOrFalseWhenTheServiceCannotBeReached()
        {
            using (var session = new Session())
            {
                session.Shown<Welcome>();
                // With the server stopped, every call below reaches nothing, and each wrapper
                // answers null, an empty string or false rather than throwing.
                session.Server.Stop();
                var student = Phone.Run(() => new Student());
                var trip = Phone.Run(() => new TripData());
                Assert.Null(student.CheckParentPrivilege("NV1001", "4821", "x").Result);
                Assert.Null(student.CheckMobile("01001234567", "x", "t").Result);
                Assert.Null(student.CheckLimit("01112223334").Result);
                Assert.Null(student.AddNewStudent("NV1001", "4821", Session.Account).Result);
                Assert.Null(student.getListOfStudent(Session.Account).Result);
                // The topic call answers an empty string, not null.
                Assert.Equal("", student.firebaseTopic("all", "m", "t", true).Result);
                Assert.Null(trip.GetStudentCourse("1", "101").Result);
                Assert.Null(trip.GetCurrentTripLoc("1", "7").Result);
                Assert.Null(trip.GetRouteDetails("29.97", "31.25", "29.96", "31.25").Result);
                Assert.Null(trip.GetTripPath("1", "7").Result);
                // The riding status call answers false.
                Assert.False(trip.Set_Riding_Status("101", "7").Result);
            }
        }

        [Fact]
        public void ServiceRefusesAWrongCodeAnUnknownNumberAndAnUnknownStudent()
        {
            using (var session = new Session())
            {
                session.Shown<Welcome>();
                var student = Phone.Run(() => new Student());
                var trip = Phone.Run(() => new TripData());
                // The code is right but the password is wrong; the account is encrypted the way
                // the app sends it.
                Assert.Null(student.CheckParentPrivilege("NV1001", "0000", BusCode.Encrypt(Session.Account, true)).Result);
                Assert.Null(student.AddNewStudent("NV9999", "4821", Session.Account).Result);
                // An unknown number with the app's hash is refused, and so is a known number with
                // any other hash.
                Assert.Null(student.CheckMobile("01009999999", Page1.Encrypt("APP_SECRET_PLACEHOLDER", true), "token").Result);
                Assert.Null(student.CheckMobile("01001234567", "not the app's hash", "token").Result);
                Assert.Null(student.CheckLimit("01001234567").Result);
                // Unknown student 999, course 2 for student 101 and trip 8 for student 101 are all
                // refused.
                Assert.Null(trip.GetStudentTrip("1", "999").Result);
                Assert.Null(trip.GetStudentCourse("2", "101").Result);
                Assert.False(trip.Set_Riding_Status("101", "8").Result);
                // With no login in this session, the reachable service answers an empty list,
                // unlike the null seen when the service is down.
                Assert.Empty(student.getListOfStudent(Session.Account).Result);
            }
        }
    }
}
