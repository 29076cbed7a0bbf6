/*
 * Drives the login screens as a user would: the mobile page, which gets a passcode pushed to the
 * phone; the bus-code page, which takes a passcode and a password or reads them from an SMS; and
 * the language switch both pages share. OpenBusCodePage pushes the bus-code page straight onto
 * Welcome and skips the mobile step. Results are read from the shown page, the app's stored
 * properties and the recorded lines.
 */
using System.Linq;
using Device;
using ObmeVio.Views;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace ObmeVio.Tests
{
    public class LoginTests
    {
        static void OpenMobilePage(Session session)
        {
            session.Shown<Welcome>();
            User.Tap("Img_loginBtn");
            session.Shown<Page1>();
        }

        static void OpenBusCodePage(Session session)
        {
            var welcome = session.Shown<Welcome>();
            Phone.Run(() => welcome.Navigation.PushAsync(new BusCode()));
            session.Shown<BusCode>();
        }

        [Fact]
        public void WelcomeLoginImageOpensTheMobilePage()
        {
            using (var session = new Session())
                OpenMobilePage(session);
        }

        [Fact]
        public void KnownMobileGetsThePasscodeByPushAndOpensTheFilledBusCodePage()
        {
            using (var session = new Session())
            {
                OpenMobilePage(session);
                // Nothing is tapped after typing; the known number alone must bring the passcode
                // push and open the filled bus-code page.
                User.Type("TXT_Mobile", "01001234567");
                session.Line("[notification] Smart Code | Welcome to Safe Bus. Passcode: NV1001 Password: 4821 safebus");
                session.Shown<BusCode>();
                session.Shows("TXT_BusCode='NV1001' TXT_Password='4821'");
                // The UUID stored at login must be the vid the mobile page sent.
                Assert.Equal(Page1.vid, session.Property("UUID"));
            }
        }

        [Fact]
        public void MobilePageStaysResponsiveWhileThePasscodeIsLate()
        {
            using (var session = new Session())
            {
                OpenMobilePage(session);
                // With another phone's token, the service's push goes elsewhere and this phone
                // gets no passcode. After 5 s the page must still answer a lookup within 3 s, and
                // only then does the test send the passcode to the real token.
                Page1.token = "another-phone";
                User.Type("TXT_Mobile", "01001234567");
                System.Threading.Thread.Sleep(5000);
                bool answered = System.Threading.Tasks.Task.Run(() => User.Find<Entry>("TXT_Mobile")).Wait(3000);
                session.Server.Send(Phone.Push.Token, false, "Smart Code", "Safe Bus", "Welcome to Safe Bus. Passcode: NV1001 Password: 4821 safebus");
                Assert.True(answered);
                session.Shows("TXT_BusCode='NV1001' TXT_Password='4821'");
            }
        }

        [Fact]
        public void MobileCheckRefusesEmptyAndUnknownNumbersAndWarnsOfOneUsedBefore()
        {
            using (var session = new Session())
            {
                OpenMobilePage(session);
                // The number field is still empty here, so tapping login must give the empty-input
                // message.
                User.Tap("Img_loginBtn");
                session.Shows("Messages='Please add PassCode and Password correctly.'");
                User.Type("TXT_Mobile", "01009999999");
                session.Shows("Messages='Mobile number is incorrect.'");
                // A topic message to all must reach BusCode.message while the mobile page is
                // shown.
                session.Server.Send("all", true, null, "Safe Bus", "Trip starts");
                session.Until(() => BusCode.message == "Trip starts");
                User.Type("TXT_Mobile", "01112223334");
                session.Line("[alert] Warning | This mobile phone has used the application before");
                session.Shown<BusCode>();
            }
        }

        [Fact]
        public void LanguageSwitchOnMobileAndBusCodePagesIsStoredAndFollowed()
        {
            using (var session = new Session())
            {
                OpenMobilePage(session);
                // Each tap flips between ar-EG and en-US, stores the choice in the Lang property
                // and relabels the page; this page starts in English.
                User.Tap("localizeImage");
                session.Until(() => (string)session.Property("Lang") == "ar-EG" && User.Find<Entry>("TXT_Mobile").Placeholder == "أدخل رقم جوالك");
                User.Tap("localizeImage");
                session.Until(() => (string)session.Property("Lang") == "en-US" && User.Find<Entry>("TXT_Mobile").Placeholder == "Enter your mobile number");
                User.Tap("localizeImage");
                session.Until(() => (string)session.Property("Lang") == "ar-EG");
                // The third tap leaves Arabic stored, and a bus-code page opened afterwards must
                // start in Arabic, so later pages follow the stored choice and not only the page
                // that was tapped.
                var page1 = session.Shown<Page1>();
                Phone.Run(() => page1.Navigation.PushAsync(new BusCode()));
                session.Shown<BusCode>();
                session.Until(() => User.Find<Entry>("TXT_BusCode").Placeholder == "رمز الحافلة");
                User.Tap("localizeImage");
                session.Until(() => (string)session.Property("Lang") == "en-US" && User.Find<Entry>("TXT_BusCode").Placeholder == "Bus Code");
            }
        }

        [Fact]
        public void RightBusCodeStoresTheSettingsAndShowsTheStudentList()
        {
            using (var session = new Session())
            {
                session.LogIn();
                session.Shown<MasterDetailPage1>();
                Assert.Equal(Session.Account, session.Property("EmailAccount"));
                // Properties are compared as objects, so their stored types matter too: SchoolID
                // must be a boxed int and tkvsbt011040 a byte, since a boxed int 10 would not
                // match (byte)10.
                Assert.Equal(1, session.Property("SchoolID"));
                Assert.Equal(101, session.Property("StudentID"));
                Assert.Equal(true, session.Property("tkvsbt011039"));
                Assert.Equal((byte)10, session.Property("tkvsbt011040"));
                Assert.Equal(false, session.Property("tkvsbt006031"));
                Assert.Equal("0225251234", session.Property("SchoolNum"));
                Assert.Equal("Nile Valley School", session.Property("SchoolName1"));
            }
        }

        [Fact]
        public void BusCodeLoginRefusesEmptyAndWrongCodes()
        {
            using (var session = new Session())
            {
                OpenBusCodePage(session);
                User.Tap("Img_loginBtn");
                session.Shows("Messages='Please add PassCode and Password correctly.'");
                User.Type("TXT_BusCode", "NV1001");
                User.Type("TXT_Password", "0000");
                session.Shows("Messages='PassCode or Password incorrect.'");
                // A failed login must store no BusCode property.
                Assert.Null(session.Property("BusCode"));
            }
        }

        [Fact]
        public void SmsFromSmartCodeFillsTheBusCodePageAndOthersDoNot()
        {
            using (var session = new Session())
            {
                OpenBusCodePage(session);
                Phone.ReceiveSms("Smart Code", "Welcome to Safe Bus. Passcode: NV1004 Password: 5567 safebus");
                session.Shows("TXT_BusCode='NV1004' TXT_Password='5567'");
                Phone.ReceiveSms("+201000000000", "Your code Passcode: XX99 Password: 1111 safebus");
                // The second SMS comes from another sender. Waiting until SmsListener has handled
                // both messages makes sure the unchanged fields are checked after that SMS
                // arrived, not before.
                session.Until(() => session.Lines.Count(l => l.StartsWith("[broadcast] SmsListener")) == 2);
                session.Shows("TXT_BusCode='NV1004' TXT_Password='5567'");
            }
        }
    }
}
