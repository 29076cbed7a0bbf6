/*
 * Builds the side menu of a master-detail layout and switches its display language between English
 * and Egyptian Arabic. The constructor picks the culture from the stored "Lang" application
 * property. Each time the page appears, it relabels the language button, rebuilds the shared
 * static menuItems collection with titles in that culture, and binds a fresh view model that
 * captures that collection. The language button flips the culture, stores it, and reruns the
 * appearing logic so the menu is relabelled at once.
 */
using ObmeVio.Extensions;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailPage1Master : ContentPage
    {
        /// <summary>
        /// Exposes the XAML list to the hosting page; assigned from MenuItemsListView in the
        /// constructor.
        /// </summary>
        public ListView ListView;
        /// <summary>
        /// Static so the nested view model can read it; replaced with a new collection on every
        /// appearance rather than edited in place.
        /// </summary>
        public static ObservableCollection<MasterDetailPage1MenuItem> menuItems;

        public MasterDetailPage1Master()
        {
            InitializeComponent();

            // A missing key or null value falls back to English, and so does any stored value
            // other than ar-EG.
            if (Application.Current.Properties.ContainsKey("Lang") == false || Application.Current.Properties["Lang"] == null)
            {
                LocalizationExtension.Ci = new CultureInfo("en-US");
            }
            else
            {
                if (Application.Current.Properties["Lang"].ToString() == "ar-EG")
                {
                    LocalizationExtension.Ci = new CultureInfo("ar-EG");
                }
                else
                {
                    LocalizationExtension.Ci = new CultureInfo("en-US");
                }
            }

            ListView = MenuItemsListView;

            // The view model copies menuItems as it stands now, so before the first OnAppearing it
            // gets whatever the static holds, possibly null.
            BindingContext = new MasterDetailPage1MasterViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The button shows the language a click would switch to: English text while Arabic is
            // active, Arabic-script text otherwise.
            if(LocalizationExtension.Ci.Name.Equals("ar-EG") == true)
            {
                BTN_LanguageChange.Text = "Change Language";
            }
            else
            {
                BTN_LanguageChange.Text = "تغيير اللغة";
            }

            // Titles come from App.resmgr in the current culture. Ids are not consecutive (2 is
            // skipped and PP uses 99), the PP entry has a null TargetType, and ContactUs sets
            // none.
            menuItems = new ObservableCollection<MasterDetailPage1MenuItem>(new[]
            {
                new MasterDetailPage1MenuItem {Id = 0, Title = App.resmgr.GetString("Home",LocalizationExtension.Ci), TargetType=typeof(StudentList), Icon_Image = ImageSource.FromResource("ObmeVio.Images.home_icon.png") },
                new MasterDetailPage1MenuItem {Id = 1, Title = App.resmgr.GetString("Profile",LocalizationExtension.Ci), TargetType=typeof(Profile_Details), Icon_Image = ImageSource.FromResource("ObmeVio.Images.profile_icon.png") },
                new MasterDetailPage1MenuItem {Id = 3, Title = App.resmgr.GetString("Settings",LocalizationExtension.Ci), TargetType=typeof(NotificationSettingsPage), Icon_Image = ImageSource.FromResource("ObmeVio.Images.settings_icon.png") },
                new MasterDetailPage1MenuItem {Id = 4, Title = App.resmgr.GetString("AboutSchool",LocalizationExtension.Ci), TargetType=typeof(School_Info), Icon_Image = ImageSource.FromResource("ObmeVio.Images.aboutSchool_icon.png") },
                new MasterDetailPage1MenuItem {Id = 99, Title = App.resmgr.GetString("PP",LocalizationExtension.Ci), TargetType=null, Icon_Image = ImageSource.FromResource("ObmeVio.Images.policy.png") },
                new MasterDetailPage1MenuItem {Id = 5, Title = App.resmgr.GetString("ContactUs",LocalizationExtension.Ci), Icon_Image = ImageSource.FromResource("ObmeVio.Images.contactUs_icon.png") }
            });

            // Rebinding makes the new collection show, since the old view model still points at
            // the previous one.
            BindingContext = new MasterDetailPage1MasterViewModel();
        }

        private void BTN_LanguageChange_Clicked(object sender, EventArgs e)
        {
            if (LocalizationExtension.Ci.Name.Equals("ar-EG") == true)
            {
                LocalizationExtension.Ci = new CultureInfo("en-US");
                Application.Current.Properties["Lang"] = "en-US";
                // Not awaited, so OnAppearing runs before the save finishes.
                Application.Current.SavePropertiesAsync();

                // Called directly so the labels change without waiting for the page to reappear.
                this.OnAppearing();
            }
            else
            {
                LocalizationExtension.Ci = new CultureInfo("ar-EG");
                Application.Current.Properties["Lang"] = "ar-EG";
                Application.Current.SavePropertiesAsync();

                this.OnAppearing();
            }
        }
        class MasterDetailPage1MasterViewModel : INotifyPropertyChanged
        {

            public ObservableCollection<MasterDetailPage1MenuItem> MenuItems { get; set; }

            public MasterDetailPage1MasterViewModel()
            {
                // Captures the reference once; a later reassignment of menuItems does not reach
                // this instance.
                MenuItems = menuItems;
            }
            #region INotifyPropertyChanged Implementation
            public event PropertyChangedEventHandler PropertyChanged;
            void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged == null)
                    return;

                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
        }
    }
}
