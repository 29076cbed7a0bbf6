/*
 * Popup page that collects a student code and password, asks the Student model to add that student
 * under the signed-in email account, and hands the outcome back to the StudentList page that
 * opened it. Each outcome first closes the popup, then updates the list page.
 */
using System;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ObmeVio.Extensions;
using ObmeVio.Services;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentCodePopup : PopupPage
    {
        /// <summary>
        /// Owning list page, used after the popup closes to show alerts and refresh.
        /// </summary>
        private StudentList StudentList; 

        public StudentCodePopup(StudentList StudentList)
        {
            InitializeComponent();

            this.StudentList = StudentList;

            // Texts come from the app resource manager in the current localization culture.
            AddNewStudent_label.Text =  App.resmgr.GetString("AddNewStudent", LocalizationExtension.Ci);
            studentCode.Placeholder =  App.resmgr.GetString("StudentCode", LocalizationExtension.Ci);
            studentPassword.Placeholder =  App.resmgr.GetString("EnterPassword", LocalizationExtension.Ci);
            ADD_button.Text =  App.resmgr.GetString("Add", LocalizationExtension.Ci);
        }

        public async void BTN_Add_Clicked(object sender, EventArgs e)
        {
            ObmeVio.Models.Student student = new Models.Student();

            ApiServices api = new ApiServices();

            try
            {
                // A missing "EmailAccount" property makes the indexer throw, which the catch below
                // handles.
                var student_lst = await student.AddNewStudent(studentCode.Text, studentPassword.Text, Application.Current.Properties["EmailAccount"].ToString());
            
                // A null result counts as failure: a generic error alert is shown and the list
                // refreshes with null.
                if (student_lst == null)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                    await this.StudentList.DisplayAlert(App.resmgr.GetString("Alert", LocalizationExtension.Ci), App.resmgr.GetString("Error", LocalizationExtension.Ci), App.resmgr.GetString("Ok", LocalizationExtension.Ci));
                    this.StudentList.Refresh(null);
                    return;
                }

                await PopupNavigation.Instance.PopAsync(true);
                this.StudentList.Refresh(student_lst);
            }
            catch (Exception ex)
            {
                // Any exception shows its own message instead of the generic error text.
                await PopupNavigation.Instance.PopAsync(true);
                await this.StudentList.DisplayAlert(App.resmgr.GetString("Alert", LocalizationExtension.Ci), ex.Message, App.resmgr.GetString("Ok", LocalizationExtension.Ci));
                this.StudentList.Refresh(null);
            }
        }
    }
}
