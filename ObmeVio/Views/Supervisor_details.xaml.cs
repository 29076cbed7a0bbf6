/*
 * Shows a trip's supervisor, bus, course and school contact in a Xamarin.Forms view, and opens the
 * phone dialer when a number is tapped. The constructor stores the trip, switches ar-EG to
 * right-to-left, then fills captions from resources and values from the trip; the school number
 * comes from application properties instead.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObmeVio.Models;
using ObmeVio.Extensions;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupervisorDetails : ContentView
    {
        Student SelectedStudent;
        TripData TripData;

        public SupervisorDetails(TripData TripData, Student SelectedStudent)
        {
            InitializeComponent();
            // Only the exact culture name ar-EG flips the layout; other Arabic cultures stay
            // left-to-right.
            if (LocalizationExtension.Ci.Name.Equals("ar-EG"))
            {
                MainStackLayout.FlowDirection = FlowDirection.RightToLeft;
            }
            // Both fields must be set before GetTripDetails runs, since it reads TripData.
            this.SelectedStudent = SelectedStudent;
            this.TripData = TripData;
            GetTripDetails();

        }
        public void GetTripDetails()
        {
            supervisor_label.Text = App.resmgr.GetString("supervisor", LocalizationExtension.Ci);
            BusNum_label.Text = App.resmgr.GetString("BusNum", LocalizationExtension.Ci);
            Content_label.Text = App.resmgr.GetString("contact", LocalizationExtension.Ci);
            School_label.Text = App.resmgr.GetString("schoolNum", LocalizationExtension.Ci);
            course_label.Text = App.resmgr.GetString("course", LocalizationExtension.Ci);

            SupervisorName.Text = TripData.SupervisorName;
            MobileNumber.Text = TripData.MobileNumber;
            BusNumber.Text = TripData.BusNumber;
            Course_name.Text = TripData.CourseName;
            // The indexer throws if no SchoolNum entry has been stored in application properties.
            SchoolNumber.Text = Application.Current.Properties["SchoolNum"].ToString();
        }
        private void School_Dialer_func(object sender, EventArgs e)
        {
            // Reads SchoolNum again at tap time, so a later change to the property is dialed.
            Device.OpenUri(new Uri(String.Format("tel:{0}", Application.Current.Properties["SchoolNum"].ToString())));

        }

        private void SupervisorDialer_func(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(String.Format("tel:{0}", TripData.MobileNumber)));

        }

    }
}
