/*
 * Lets the user view, test and save the service address kept in Application.Current.Properties
 * under "ServiceURL". The test swaps the typed address into that property, calls the service, and
 * treats a reply that parses to today's date as success. It then puts the previous address back,
 * so only Save keeps the new one.
 */
using ObmeVio.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObmeVio.Views.ServiceLink
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceLink : ContentPage
    {
        /// <summary>
        /// Shows the overlay and spinner while the test call runs.
        /// </summary>
        void WaitingScreenOn()
        {
            actIndBackground.IsVisible = true;
            actInd.IsVisible = true;
            actInd.IsRunning = true;
        }

        void WaitingScreenOff()
        {
            actIndBackground.IsVisible = false;
            actInd.IsVisible = false;
            actInd.IsRunning = false;

        }

        public ServiceLink()
        {
            InitializeComponent();
            // The Properties indexer throws if "ServiceURL" was never stored, so the key must
            // exist before this page opens.
            TXT_ServiceUrl.Text = Application.Current.Properties["ServiceURL"].ToString();
        }


        async void BTN_Finish_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();

        }



        void BTN_Save_Clicked(System.Object sender, System.EventArgs e)
        {
            Application.Current.Properties["ServiceURL"] = TXT_ServiceUrl.Text;
            Navigation.PopAsync();
        }



        async void BTN_Test_Clicked(System.Object sender, System.EventArgs e)
        {
            WaitingScreenOn();

            string OldServiceURL = Application.Current.Properties["ServiceURL"].ToString();
            // The entered address is put in place temporarily, since ApiServices reads it from
            // Properties; it is restored after the test.
            Application.Current.Properties["ServiceURL"] = TXT_ServiceUrl.Text;
            
            ApiServices apiServices = new ApiServices();

            try
            {
                var result = await apiServices.GetDataUsingDataContract(new CompositeType
                    {
                        StringValue = "asd asd",
                        BoolValue = false
                    });

                // Starts one day ahead so that a reply that fails to parse never matches today and
                // counts as a failure.
                DateTime dt = DateTime.Now.AddDays(1);

                try
                {
                    dt = DateTime.Parse(result);
                }
                catch
                { }

                // Only day, month and year are compared, so any reply time on the current date
                // passes.
                if (DateTime.Now.ToString("dd-MM-yyyy") == dt.ToString("dd-MM-yyyy"))
                    await Application.Current.MainPage.DisplayAlert("", "Connection succeeded. ", "OK");
                else
                    await Application.Current.MainPage.DisplayAlert("Connection failed!", "Please check network connection. ", "OK");


            }
            catch
            {
                await Application.Current.MainPage.DisplayAlert("Connection failed!", "Please check network connection. ", "OK");
            }



            // Runs after both alert paths, because the outer catch swallows call errors.
            Application.Current.Properties["ServiceURL"] = OldServiceURL;
            WaitingScreenOff();
        }

    }
}
