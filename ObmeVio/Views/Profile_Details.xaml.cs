/*
 * Loads the signed-in parent's profile each time the page appears and fills the page's labels,
 * with a dimming overlay and spinner shown during the fetch; the back button is redirected so the
 * user lands on the student list.
 */
using System;
using System.Net.Http;
using ObmeVio.Models;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using ObmeVio.DataObjects;
using Newtonsoft.Json.Linq;
using ObmeVio.Views;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;


namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profile_Details : ContentPage

    {
        public Profile_Details()
        {
            InitializeComponent();
               
        }

      
        /// <summary>
        /// The translucent background and the spinner are switched together, so the page is dimmed
        /// only while the spinner runs.
        /// </summary>
        private void WaitingScreenOn()
        {
            actIndBackground.IsVisible = true;
            actInd.IsVisible = true;
            actInd.IsRunning = true;
        }
        private void WaitingScreenOff()
        {
            actIndBackground.IsVisible = false;
            actInd.IsVisible = false;
            actInd.IsRunning = false;
        }

        protected async override void OnAppearing()
        {
            WaitingScreenOn();
            // The Properties indexer throws if "EmailAccount" was never stored, so a sign-in step
            // must set it before this page appears.
            string Father_email = Xamarin.Forms.Application.Current.Properties["EmailAccount"].ToString();
          Profile profile =  new Profile();

           var _profile = await profile.Get_Profile_data(Father_email);

             Parent_Name.Text = _profile.FatherName;
            father_email.Text = Father_email;

            // The mother row starts hidden in the layout and is shown only when the profile holds
            // a second e-mail.
            if(_profile.MotherEmail != null)
            {
                mother_email.IsVisible = true;
                mother_icon.IsVisible = true;
                mother_email.Text = _profile.MotherEmail;
            }

            address.Text = _profile.FirstAddress;
            WaitingScreenOff();

        }
        protected override bool OnBackButtonPressed()
        {
            // Reload the appearing page
            Navigation.InsertPageBefore(App.StudentListPage, this);

            // Go back one page
            Navigation.PopAsync();
            // Returning true marks the press as handled, so only the pop above runs and it lands
            // on the inserted student list page.
            return true;
        }




    }
}
