/*
 * Builds the app's menu-and-content shell, starting on the shared student list. Tapping a menu
 * item either opens a web page (Id 99) or swaps Detail for a new page of the item's TargetType,
 * themed the same way. That page is the shared App.StudentListPage for StudentList. The handler
 * then hides the menu and clears the selection.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailPage1 : MasterDetailPage
    {
        public MasterDetailPage1()
        {
            InitializeComponent();
            // Needs InitializeComponent first so MasterPage exists.
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;

            NavigationPage.SetHasNavigationBar(this, false);

            Detail = new NavigationPage(App.StudentListPage) { BarBackgroundColor = Color.FromHex("0A3C54"), BarTextColor = Color.White, HeightRequest = 100 };

            if (Device.RuntimePlatform == "iOS")
            {
                Detail.ToolbarItems.Add(new ToolbarItem { Icon = "safebusicon.png" });
            }
            else
            {
                Detail.ToolbarItems.Add(new ToolbarItem { Icon = "logo.png" });
            }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end raises this event again with a null item, which
            // this check ignores.
            var item = e.SelectedItem as MasterDetailPage1MenuItem;
            if (item == null)
                return;

            if (item.Id == 99)
            {
                Device.OpenUri(new Uri("http://vendor.example/privacy-policy/"));
                return;
            }


            // TargetType must be a Page with a parameterless constructor, or this call or cast
            // throws.
            var page = (Page)Activator.CreateInstance(item.TargetType);
            page.Title = item.Title;

            if (item.TargetType == typeof(StudentList))
            {
                page = App.StudentListPage;
                page.Title = item.Title;

            }
            Detail = new NavigationPage(page) { BarBackgroundColor = Color.FromHex("0A3C54"), BarTextColor = Color.White, HeightRequest = 100 };


            if (Device.RuntimePlatform == "iOS")
            {
                Detail.ToolbarItems.Add(new ToolbarItem { Icon = "safebusicon.png" });
            }
            else
            {
                Detail.ToolbarItems.Add(new ToolbarItem { Icon = "logo.png" });
            }

            IsPresented = false;

            // Lets the same item be tapped again to reload it.
            MasterPage.ListView.SelectedItem = null;
        }
    }
}
