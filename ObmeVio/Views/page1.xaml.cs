/*
 * Shows the current student's trip start time once the view is built, reading the school and
 * student IDs from application properties and fetching the trip asynchronously.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.LocalNotifications;

using System.Net.Http;

using Newtonsoft.Json;

using ObmeVio.Models;
namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class page1 : ContentView
    {

        public page1()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes to start_time; it isn't awaited, so
            // the label fills in after the constructor returns.
            GetTripDetails();
        }

        public async void GetTripDetails()
        {

            TripData data = new TripData();

            // Both IDs must already be stored in Application.Current.Properties, or the indexer
            // throws.
            var SchoolID = Application.Current.Properties["SchoolID"].ToString();
            var StudentID = Application.Current.Properties["StudentID"].ToString();

            TripData stud = await data.GetStudentCourse(SchoolID, StudentID);

            start_time.Text = stud.TripStartTime.ToString();
        }


    }
}
