/*
 * Shows a trip's start time and drop time, with labels in the current culture, and switches the
 * layout to right-to-left for the "ar-EG" culture.
 */
using ObmeVio.Extensions;
using ObmeVio.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObmeVio.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Trip_details : ContentView
    {
        Student SelectedStudent;
        TripData TripData;

        public Trip_details(TripData _TripData, Student _SelectedStudent)
        {
            InitializeComponent();

            SelectedStudent = _SelectedStudent;
            TripData = _TripData;

            // Must run after both fields are set, because it reads TripData.
            GetTripDetails();


            // Only the exact name "ar-EG" flips the layout, so other Arabic culture names stay
            // left-to-right.
            if (LocalizationExtension.Ci.Name.Equals("ar-EG"))
            {
                MainScrollView.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        public void GetTripDetails()
        {
            PickupTime_label.Text = App.resmgr.GetString("PickupTime", LocalizationExtension.Ci);
            StartTimeTrip_label.Text = App.resmgr.GetString("TripStartTime", LocalizationExtension.Ci);

            start_time.Text = TripData.TripStartTime.ToString();
            // A null drop time shows the localized "NotPickedUp" text in the pickup label instead
            // of a time.
            if (TripData.Ride_Drop_Time != null)
            {
                pickup_time.Text = TripData.Ride_Drop_Time.ToString();
            }
            else
            {
                pickup_time.Text = App.resmgr.GetString("NotPickedUp", LocalizationExtension.Ci);
            }
        }
    }
}
