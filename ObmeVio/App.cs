/*
 * The application that MainActivity loads. Each start marks "firstAppearance" so StudentList
 * starts its polling once, stores the default service address when none is stored yet, and shows
 * the student list when a bus-code login is stored, else the Welcome page.
 */
using System.Reflection;
using System.Resources;
using ObmeVio.Views;
using Xamarin.Forms;

namespace ObmeVio
{
    public class App : Application
    {
        public static ResourceManager resmgr = new ResourceManager("ObmeVio.Resources.ObmeViosResources", typeof(App).GetTypeInfo().Assembly);

        public static double ScreenWidth;
        public static double ScreenHeight;

        static StudentList studentListPage;

        /// <summary>
        /// The one student list of this run, which the menu and the back buttons return to.
        /// </summary>
        public static StudentList StudentListPage => studentListPage ?? (studentListPage = new StudentList());

        public App()
        {
            studentListPage = null;
            ScreenWidth = Device.Info.ScaledScreenSize.Width;
            ScreenHeight = Device.Info.ScaledScreenSize.Height;

            Properties["firstAppearance"] = "true";
            if (!Properties.ContainsKey("ServiceURL") || Properties["ServiceURL"] == null)
                Properties["ServiceURL"] = "http://203.0.113.10:8085/Service1.svc/";

            if (Properties.ContainsKey("BusCode") && Properties.ContainsKey("EmailAccount"))
                MainPage = new MasterDetailPage1();
            else
                MainPage = new NavigationPage(new Welcome());
        }
    }
}
