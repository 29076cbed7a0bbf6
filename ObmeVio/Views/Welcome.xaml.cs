/*
 * Runs the welcome screen. The constructor sets the localization culture from the saved "Lang"
 * application property: Arabic (Egypt) only when it is exactly "ar-EG", otherwise US English. It
 * also hides the navigation bar. OnSizeAllocated rearranges the stacks for portrait or landscape.
 * Tapping the button image plays a pulse animation, shows a waiting overlay, pushes Page1 and
 * reports a failure in the Messages label.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using ObmeVio.Models;
using ObmeVio.Extensions;

namespace ObmeVio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Welcome : ContentPage
	{
		public Welcome ()
		{
			InitializeComponent ();

            // The || short-circuits, so a missing key never reaches the indexer; a null value also
            // falls back to en-US.
            if(Application.Current.Properties.ContainsKey("Lang") == false  || Application.Current.Properties["Lang"] == null)
            {
                LocalizationExtension.Ci = new System.Globalization.CultureInfo("en-US");
            }
            else
            {
                if (Application.Current.Properties["Lang"].ToString() == "ar-EG")
                {
                    LocalizationExtension.Ci = new System.Globalization.CultureInfo("ar-EG");
                }
                else
                {
                    LocalizationExtension.Ci = new System.Globalization.CultureInfo("en-US");
                }
            }
            
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Equal width and height count as landscape.
            if (height > width)
            {
                headerStack.HeightRequest = height * .25;
                headerStack.Orientation = StackOrientation.Vertical;
                outerStack.Orientation = StackOrientation.Horizontal;
                // Uses formStack's current laid-out width, so a 300-unit-wide form gives a
                // 100-unit button.
                Img_loginBtn.WidthRequest = formStack.Width / 3;
            }
            else
            {
                outerStack.Orientation = StackOrientation.Vertical;
                headerStack.Orientation = StackOrientation.Horizontal;
                headerStack.WidthRequest = height * 0;
                Img_loginBtn.WidthRequest = formStack.Width / 4;
            }

        }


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
        void Localize()
        {
            OnAppearing();
        }

        private async void BTN_Save_Clicked(object sender, EventArgs e)
        {
            // Two 100 ms scale steps (up to 1.10, then 0.99) make a press pulse before navigation
            // starts.
            await (sender as Image).ScaleTo(1.10, 100, easing: Easing.SinInOut);
            await (sender as Image).ScaleTo(0.99, 100, easing: Easing.SinInOut);

            WaitingScreenOn();
            try
            {
                Messages.Text = "";
                Messages.IsVisible = false;
                // If the push throws, the catch shows the red message instead; the overlay is
                // switched off after both paths.
                await Navigation.PushAsync(new Page1());
            }
            catch
            {
                Messages.TextColor = Color.Red;
                Messages.Text = "No Connection.";
                Messages.IsVisible = true;
            }
            WaitingScreenOff();
        }
    }
}
