/*
 * Detail page for a menu-and-detail layout, showing only the static text from its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailPage1Detail : ContentPage
    {
        public MasterDetailPage1Detail()
        {
            InitializeComponent();
        }
    }
}
