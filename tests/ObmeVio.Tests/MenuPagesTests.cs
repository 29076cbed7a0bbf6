using System;
using System.Linq;
using Device;
using ObmeVio.Views;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace ObmeVio.Tests
{
    public class MenuPagesTests
    {
        [Fact]
        public void ProfileShowsTheParentsDataFromTheService()
        {
            // Disposing the session stops the phone and the server and deletes the data folder,
            // and it fails the test if any line printed since the start begins with [crash].
            using (var session = new Session(loggedIn: true))
            {
                // Row 1 opens the profile, whose fields must match the parent record the service
                // holds for the logged-in account.
                User.Row("MenuItemsListView", 1);
                session.Shows("Profile_Details 'Profile' Parent_Name='Omar Hassan' father_email='parent@mail.example' mother_email='mona.hassan@mail.example' address='5 Road 9, Maadi'");
            }
        }

        [Fact]
        public void NotificationSettingsLoadCountSaveToTheServiceThenLocallyAndHideDisabledOptions()
        {
            using (var session = new Session(loggedIn: true))
            {
                User.Row("MenuItemsListView", 2);
                session.Shows("Switch_PickUp='checked'");
                session.Shows("numberOfMinutes='10'");
                // The drop default option is absent from the screen while it is disabled.
                Assert.DoesNotContain("DefaultDrop", session.Screen);
                // Nine presses from 10 would reach 1, yet the screen must read 2, so the page
                // stops lowering the count at 2.
                for (int i = 0; i < 9; i++)
                    User.Tap("Minus_Clicked");
                session.Shows("numberOfMinutes='2'");
                User.Tap("Plus_Clicked");
                User.Tap("DropMinus_Clicked");
                // Switching drop alerts off keeps the drop count at the 4 reached by the one
                // DropMinus press.
                User.Tap("Switch_Drop");
                session.Shows("numberOfMinutes='3'");
                session.Shows("Switch_Drop='unchecked'");
                session.Shows("dropnumberOfMinutes='4'");
                // Finishing saves to the service, then stores the values locally, then returns to
                // the student list, so the properties are read only after that page is back.
                User.Tap("BTN_Finish");
                session.Until(() => User.Screen().StartsWith("StudentList"));
                // The stored values match the screen: pick-up count 3, drop count 4 and the drop
                // switch off.
                Assert.Equal((byte)3, session.Property("tkvsbt011040"));
                Assert.Equal((byte)4, session.Property("tkvsbt011051"));
                Assert.Equal(false, session.Property("tkvsbt011049"));
                // Reading the list back from the service shows the values were stored there too,
                // not only in the phone properties.
                var stored = session.Post("GetListOfStudent", new { fatherEmail = Session.Account });
                Assert.Contains("\"tkvsbt011040\":3", stored);
                Assert.Contains("\"tkvsbt011049\":false", stored);
            }
        }

        [Fact]
        public void NotificationSettingsShowTheServicesRefusalAndKeepTheLocalSettings()
        {
            using (var session = new Session(loggedIn: true))
            {
                // Changing the stored account email on the phone thread makes the save ask the
                // service about an account with no linked students.
                Phone.Run(() => Xamarin.Forms.Application.Current.Properties["EmailAccount"] = "stranger@mail.example");
                User.Row("MenuItemsListView", 2);
                session.Shows("numberOfMinutes='10'");
                User.Tap("Plus_Clicked");
                User.Tap("BTN_Finish");
                // The service's refusal appears as an alert. The local count stays 10 even though
                // Plus raised it on screen, and the page does not navigate away.
                session.Line("[alert]  | No students of this school are linked to this account. | OK");
                Assert.Equal((byte)10, session.Property("tkvsbt011040"));
                Assert.StartsWith("NotificationSettingsPage", session.Screen);
            }
        }

        [Fact]
        public void SchoolInfoShowsOneCardPerSchoolPhoneAndDialsIt()
        {
            using (var session = new Session(start: false))
            {
                // Linking two more children before the app starts means the list fetched at login
                // already holds them.
                session.Link("NV1002", "7350");
                session.Link("HL2001", "9034");
                session.Start();
                session.LogIn();
                session.Shows("Nour Karim");
                User.Row("MenuItemsListView", 3);
                // The list shows one card per school, in this order, each with its phone and
                // address.
                session.Shows("SchoolListView='[Nile Valley School 0225251234 12 Corniche El Nil, Maadi | Heliopolis Language School 0226334455 4 Baghdad St, Heliopolis]'");
                User.Tap("School_Dialer_func");
                // Dialing uses the first card's number, which the phone prints as an opened tel
                // link.
                session.Line("[open] tel:0225251234");
            }
        }

        [Fact]
        public void MenuIsLocalizedAndEachEntryOpensItsPage()
        {
            using (var session = new Session(loggedIn: true))
            {
                session.Shows("MenuItemsListView='[Home | Profile | Settings | About School | Privacy Policy | Contact Us]'");
                // The language button toggles between English and Arabic and stores the culture
                // name under Lang.
                User.Tap("BTN_LanguageChange");
                session.Shows("MenuItemsListView='[الرئيسية | الملف الشخصي | الإعدادات | عن المدرسة | سياسة الخصوصية | اتصل بنا]'");
                Assert.Equal("ar-EG", session.Property("Lang"));
                User.Tap("BTN_LanguageChange");
                session.Shows("MenuItemsListView='[Home | Profile");

                // The rows are visited out of order and the loop ends on row 0, so going home must
                // reuse the single StudentList instance held by App.
                foreach (var (row, page) in new[] { (1, "Profile_Details 'Profile'"), (2, "NotificationSettingsPage 'Settings'"), (3, "School_Info 'About School'"), (5, "MasterDetailPage1Detail 'Contact Us'"), (0, "StudentList 'Home'") })
                {
                    User.Row("MenuItemsListView", row);
                    session.Until(() => User.Screen().StartsWith(page));
                }
                Assert.Same(App.StudentListPage, session.Shown<StudentList>());
                // Row 4 opens the privacy policy outside the app and leaves the student list on
                // screen.
                User.Row("MenuItemsListView", 4);
                session.Line("[open] http://vendor.example/privacy-policy/");
                Assert.StartsWith("StudentList", session.Screen);
            }
        }

        [Fact]
        public void ServiceLinkTestsAnAddressRestoresTheStoredOneAndSavesOnRequest()
        {
            using (var session = new Session())
            {
                var welcome = session.Shown<Welcome>();
                // The page is pushed from Welcome without logging in, and its field starts with
                // the stored service URL.
                Phone.Run(() => welcome.Navigation.PushAsync(new Views.ServiceLink.ServiceLink()));
                session.Shows("TXT_ServiceUrl='" + session.Server.ServiceUrl + "'");
                User.Tap("BTN_Test");
                session.Line("[alert]  | Connection succeeded.  | OK");

                // Nothing listens on port 9 of the loopback, so the test fails and the stored URL
                // goes back to the working one.
                User.Type("TXT_ServiceUrl", "http://127.0.0.1:9/Service1.svc/");
                User.Tap("BTN_Test");
                session.Line("[alert] Connection failed! | Please check network connection.  | OK");
                session.Until(() => (string)session.Property("ServiceURL") == session.Server.ServiceUrl);

                // Save stores the typed address even though its test failed, then returns to
                // Welcome.
                User.Tap("BTN_Save");
                session.Until(() => (string)session.Property("ServiceURL") == "http://127.0.0.1:9/Service1.svc/");
                session.Shown<Welcome>();
            }
        }
    }
}
