/*
 * Builds one card per school from the parent's children and dials a school when its phone icon is
 * tapped. Each time the page appears, fillSchoolListView shows the waiting overlay and takes the
 * children from the stored "studentsList" JSON, or fetches them by the stored account e-mail when
 * that yields null. It then binds one child per distinct non-empty tkvsbt006020. The tap handler
 * dials that same value, read from a hidden label beside the icon.
 */
using ObmeVio.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.LocalNotifications.Abstractions;
using System.Linq;
using ObmeVio.Views;
using Newtonsoft.Json;

namespace ObmeVio.Views

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class School_Info : ContentPage
    {
        public School_Info()
        {
            InitializeComponent();
        }

        #region WaitingScreen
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
        #endregion
        public async void fillSchoolListView()
        {
            this.WaitingScreenOn();
            try
            {
                var list = GetStudentsFromSharredPrefference();                   // --- learn school from SharredPrefference

                if (list == null)                                                   // --- if there is not - learn school from IIS
                {
                    var student = new Student();
                    list = await student.getListOfStudent(App.Current.Properties["EmailAccount"].ToString());
                }
                List<Student> schools = new List<Student>();
                // Keeps the first child for each distinct non-empty tkvsbt006020. Children A and B
                // with "123" and C with "456" give two cards, A's and C's, and children with an
                // empty value get no card.
                foreach (var schoolNumber in list.Where(x => !String.IsNullOrEmpty(x.tkvsbt006020)).Select(x => x.tkvsbt006020).Distinct())
                {
                    schools.Add(list.Where(x => x.tkvsbt006020 == schoolNumber).FirstOrDefault());
                }
                SchoolListView.ItemsSource = schools;               // --- fill SchoolListView by Schools
            }
            catch (Exception)
            {
                // Any failure, such as a missing "EmailAccount" property or a failed fetch, leaves
                // the list empty.
                SchoolListView.ItemsSource = null;
            }
            WaitingScreenOff();
        }

        public List<Student> GetStudentsFromSharredPrefference()
        {
            // A null result, whether the key is absent or the JSON fails to parse, sends the
            // caller to the fetch path.
            try
            {
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("studentsList"))
                {
                    return JsonConvert.DeserializeObject<List<Student>>(App.Current.Properties["studentsList"].ToString());
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
       

        protected override void OnAppearing()
        {
            fillSchoolListView();
        }

        protected override bool OnBackButtonPressed()
        {
            // Inserts the children list page beneath this one before popping, so back lands there.
            // Returning true stops the default back handling.
            Navigation.InsertPageBefore(App.StudentListPage, this);
            Navigation.PopAsync();
            return true;
        }

        private void School_Dialer_func(object sender, EventArgs e)
        {
            StackLayout parent = (StackLayout)((sender as Label).Parent);
            Label parentLabel;
            // Index 1 is the hidden label bound to tkvsbt006020, so reordering that StackLayout's
            // children breaks dialing.
            parentLabel = (Label)parent.Children[1];
            Device.OpenUri(new Uri(string.Format("tel:{0}", parentLabel.Text)));
        }
        
    }
}
