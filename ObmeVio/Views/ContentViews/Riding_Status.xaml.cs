/*
 * Shows a localized prompt asking the user to confirm that the selected student is not going to
 * school. On confirmation, it sends a riding-status request built from the student and the trip's
 * course, then shows a confirmation alert.
 */
using ObmeVio.Models;
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ObmeVio.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Riding_Status : ContentView
    {
         Student SelectedStudent;
        TripData TripData; 
        /// <summary>
        /// Both arguments are kept for the confirm handler, which reads their identifiers later.
        /// </summary>
        public Riding_Status(TripData trip_Data , Student Selected_student)
        {
            InitializeComponent();
            SelectedStudent = Selected_student;
            TripData = trip_Data;
            NotGoingSchool_label.Text = App.resmgr.GetString("NotGoingSchool", Extensions.LocalizationExtension.Ci);
            pleaseConfirm_label.Text = App.resmgr.GetString("pleaseConfirm", Extensions.LocalizationExtension.Ci);

        }

        void Riding_status_confirm(object sender, EventArgs e)
        {
                // Both identifiers are passed on as strings.
                string Student_id = SelectedStudent.tkvsbt011001.ToString();
            string Route_id = TripData.CourseID.ToString();

             

            // A fresh TripData carries the request, so the stored TripData supplies only its
            // CourseID.
            TripData _tripData = new TripData();
            _tripData.Set_Riding_Status(Student_id, Route_id);
            // The alert text is looked up with the same culture as the labels.
            Application.Current.MainPage.DisplayAlert(App.resmgr.GetString("confirm", ObmeVio.Extensions.LocalizationExtension.Ci),
              App.resmgr.GetString("RequestConfirmed", ObmeVio.Extensions.LocalizationExtension.Ci), App.resmgr.GetString("Ok", ObmeVio.Extensions.LocalizationExtension.Ci));
        }
       
    }
}
