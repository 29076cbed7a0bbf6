/*
 * Code-behind for the animated popup where a parent types a student code and password; it only
 * loads the XAML layout.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Enums;

namespace ObmeVio.Views.Demo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class popupDemoo : PopupPage
    {
        public popupDemoo()
        {
            InitializeComponent();
        }

    }
}
