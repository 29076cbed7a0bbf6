/*
 * Shows a page whose panel rests two thirds down and slides up or back when tapped, while two
 * buttons swap the sub-page shown inside it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SlidUpPanelDemo : ContentPage
    {
        double movementDistance;

        public SlidUpPanelDemo()
        {
            InitializeComponent();

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            body.TranslationY = 0;
            body.TranslationY = 2 * (height / 3);
            // Stored so the tap handler can tell whether the panel is at rest.
            movementDistance = 2 * (height / 3);

        }

        public void onPage1ButtonClick(object o, EventArgs e)
        {
            DynamicPageView.Children.Clear();
            DynamicPageView.Children.Add(new page1());
        }

        public void onPage2ButtonClick(object o, EventArgs e)
        {
            DynamicPageView.Children.Clear();
            DynamicPageView.Children.Add(new page2());
        }

        async void Handle_Tapped(object sender, EventArgs e)
        {
            double fullHeight = Main.Height;
            double translationY = body.TranslationY;

            // Matches only when the panel sits exactly at its rest offset; from anywhere else it
            // slides back down.
            if (body.TranslationY == movementDistance)
            {
                // With height 900 the rest offset is 600, so the panel rises to (900 - 600) / 2 =
                // 150.
                double toPosition = (fullHeight - translationY) / 2;
                await body.TranslateTo(0, toPosition, 1000);
            }
            else
            {
                await body.TranslateTo(0, movementDistance, 1000);
            }
        }
    }
}
