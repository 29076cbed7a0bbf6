/*
 * Shows and saves a parent's notification preferences for pickup and drop reminders. When the page
 * appears, it fills the localized labels, restores switches and minute counts from
 * Application.Current.Properties, and hides any section whose tkvsbt006 flag is stored as false.
 * The plus and minus handlers adjust the two minute counts held as label text. Saving builds a
 * NotificationSettings object and sends it through saveNotficationSettings; on a "true" reply it
 * writes the same values back to the properties that OnAppearing reads, then returns to
 * App.StudentListPage.
 */
using ObmeVio.Extensions;
using ObmeVio.Models;
using Newtonsoft.Json.Linq;
using Plugin.LocalNotifications;
using System;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationSettingsPage : ContentPage
    {
        /// <summary>
        /// Both fields are read when the page object is created, so SchoolID and EmailAccount must
        /// already be in the application properties by then. The save handler only posts when both
        /// strings are non-empty.
        /// </summary>
        string schoolIdentifier = Application.Current.Properties["SchoolID"].ToString();
        string Father_email = Application.Current.Properties["EmailAccount"].ToString();
        public NotificationSettingsPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs every time the page is shown, so labels and controls are refreshed from the current
        /// properties on each appearance rather than once in the constructor. All of the setup is
        /// in one try block: an exception at any step leaves the later controls untouched, and
        /// WaitingScreenOff is still reached.
        /// </summary>
        protected override void OnAppearing()
        {
            WaitingScreenOn();

            try
            {
                Reminder_label.Text = App.resmgr.GetString("Reminder", LocalizationExtension.Ci);
                pick_label.Text = App.resmgr.GetString("PickupNotification", LocalizationExtension.Ci);
                pick_details_label.Text = App.resmgr.GetString("PickupDetailsNotification", LocalizationExtension.Ci);
                drop_label.Text = App.resmgr.GetString("DropNotification", LocalizationExtension.Ci);
                drop_details_label.Text = App.resmgr.GetString("DropDetailsNotification", LocalizationExtension.Ci);
                set_notification_label.Text = App.resmgr.GetString("SetNotificationAlert", LocalizationExtension.Ci);
                Start_Course_label.Text = App.resmgr.GetString("Start_Course", LocalizationExtension.Ci);
                Start_Course_Drop_label.Text = App.resmgr.GetString("Start_Course_Drop", LocalizationExtension.Ci);
                Arrival_to_school_label.Text = App.resmgr.GetString("Arrival_to_school", LocalizationExtension.Ci);
                DefaultPickup_label.Text = App.resmgr.GetString("DefaultPickup", LocalizationExtension.Ci);
                DefaultDrop_label.Text = App.resmgr.GetString("DefaultDrop", LocalizationExtension.Ci);
                BTN_Finish.Text = App.resmgr.GetString("Save", LocalizationExtension.Ci);

                // Only the ar-EG culture switches the layout to right-to-left. Every other culture
                // keeps the default direction.
                if (LocalizationExtension.Ci.Name.Equals("ar-EG"))
                {
                    this.outerStack.FlowDirection = FlowDirection.RightToLeft;
                }
                // These four keys are read without a ContainsKey check, so they must already be
                // stored. The keys below are optional, and when one is absent its control keeps
                // the value it already has.
                Switch_PickUp.Checked = (bool)Application.Current.Properties["tkvsbt011039"];
                Switch_Drop.Checked = (bool)Application.Current.Properties["tkvsbt011049"];
                Arrival_to_school.Checked = (bool)Application.Current.Properties["tkvsbt011043"];
                Start_Course.Checked = (bool)Application.Current.Properties["tkvsbt011048"];

                if (Application.Current.Properties.ContainsKey("tkvsbt011052"))
                {
                    Start_Course_Drop.Checked = (bool)Application.Current.Properties["tkvsbt011052"];
                }
                if (Application.Current.Properties.ContainsKey("tkvsbt011040"))
                {
                    numberOfMinutes.Text = Application.Current.Properties["tkvsbt011040"].ToString();
                }
                if (Application.Current.Properties.ContainsKey("tkvsbt011051"))
                {
                    dropnumberOfMinutes.Text = Application.Current.Properties["tkvsbt011051"].ToString();
                }
                if (Application.Current.Properties.ContainsKey("tkvsbt011053"))
                {
                    DefaultPickup.Checked = (bool)Application.Current.Properties["tkvsbt011053"];
                }
                if (Application.Current.Properties.ContainsKey("tkvsbt011054"))
                {
                    DefaultDrop.Checked = (bool)Application.Current.Properties["tkvsbt011054"];
                }

                // Each of the seven blocks below hides one section only when its key exists and
                // holds false; a missing key counts as shown. isTheMainLabelsON becomes true if
                // any section stays shown. For example, six flags stored as false with
                // tkvsbt006031 absent still leaves DefaultDrop visible and sets the flag to true.
                bool isTheMainLabelsON = false;

                if (Application.Current.Properties.ContainsKey("tkvsbt006025") && !((bool)Application.Current.Properties["tkvsbt006025"]))
                {
                    // The pickup and drop rows are collapsed by setting their row height to zero,
                    // not through IsVisible.
                    PickupReminder.Height = 0;
                }
                else
                {
                    isTheMainLabelsON = true;
                }
                if (Application.Current.Properties.ContainsKey("tkvsbt006028") && !((bool)Application.Current.Properties["tkvsbt006028"]))
                {
                    DropReminder.Height = 0;
                }
                else
                {
                    isTheMainLabelsON = true;
                }

                if (Application.Current.Properties.ContainsKey("tkvsbt006026") && !((bool)Application.Current.Properties["tkvsbt006026"]))
                {
                    Arrival_to_school.IsVisible = false;
                    Arrival_to_school_label.IsVisible = false;
                }
                else
                {
                    isTheMainLabelsON = true;
                }
                if (Application.Current.Properties.ContainsKey("tkvsbt006027") && !((bool)Application.Current.Properties["tkvsbt006027"]))
                {
                    Start_Course.IsVisible = false;
                    Start_Course_label.IsVisible = false;
                }
                else
                {
                    isTheMainLabelsON = true;
                }
                if (Application.Current.Properties.ContainsKey("tkvsbt006029") && !((bool)Application.Current.Properties["tkvsbt006029"]))
                {
                    Start_Course_Drop.IsVisible = false;
                    Start_Course_Drop_label.IsVisible = false;
                }
                else
                {
                    isTheMainLabelsON = true;
                }

                if (Application.Current.Properties.ContainsKey("tkvsbt006030") && !((bool)Application.Current.Properties["tkvsbt006030"]))
                {
                    DefaultPickup.IsVisible = false;
                    DefaultPickup_label.IsVisible = false;
                }
                else
                {
                    isTheMainLabelsON = true;
                }
                if (Application.Current.Properties.ContainsKey("tkvsbt006031") && !((bool)Application.Current.Properties["tkvsbt006031"]))
                {
                    DefaultDrop.IsVisible = false;
                    DefaultDrop_label.IsVisible = false;
                }
                else
                {
                    isTheMainLabelsON = true;
                }

                // If every section is hidden, the Save button and both heading labels are hidden
                // as well, so the page offers nothing to save.
                BTN_Finish.IsVisible = isTheMainLabelsON;
                set_notification_label.IsVisible = isTheMainLabelsON;
                Reminder_label.IsVisible = isTheMainLabelsON;
            }
            catch
            {
            }

            WaitingScreenOff();
        }

        /// <summary>
        /// Shows the overlay and the spinner. It is paired with WaitingScreenOff around both
        /// loading and saving.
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

        /// <summary>
        /// Adds one minute to the pickup count. The text is parsed on each press, so the label text
        /// is the only place the value is kept.
        /// </summary>
        void Plus_Clicked(object sender, System.EventArgs e)
        {
            int setValue = int.Parse(numberOfMinutes.Text);
            setValue++;
            numberOfMinutes.Text = setValue.ToString();
        }

        public void Minus_Clicked(object sender, System.EventArgs e)
        {
            // The count only decreases while it is above 2. A value of 3 becomes 2, and at 2
            // further presses do nothing, so 2 is the smallest value this button reaches.
            if (int.Parse(numberOfMinutes.Text) > 2)
            {
                int setValue = int.Parse(numberOfMinutes.Text);
                setValue--;
                numberOfMinutes.Text = setValue.ToString();
            }
        }

        /// <summary>
        /// Saves the current control values. If either identifier string is empty, the method does
        /// nothing except clear the waiting screen. Parse failures, including minute counts above
        /// 255 that do not fit in a byte, land in the catch and are shown as an alert.
        /// </summary>
        async void BTN_Finish_Clicked(object sender, System.EventArgs e)
        {
            WaitingScreenOn();
            try
            {
                if ((!string.IsNullOrEmpty(schoolIdentifier)) && (!string.IsNullOrEmpty(Father_email)))
                {
                    // The arguments are positional, so their order must match the
                    // NotificationSettings constructor: the seven flags first, then pickup
                    // minutes, then drop minutes.
                    NotificationSettings settings = new NotificationSettings(Switch_PickUp.Checked.Value, Switch_Drop.Checked.Value, Arrival_to_school.Checked.Value, Start_Course.Checked.Value, Start_Course_Drop.Checked.Value, DefaultPickup.Checked.Value, DefaultDrop.Checked.Value, Byte.Parse(numberOfMinutes.Text), Byte.Parse(dropnumberOfMinutes.Text));
                    settings.tkvsbt011000 = int.Parse(schoolIdentifier);
                    settings.tkvsbt011045 = Father_email;

                    var result = await settings.saveNotficationSettings(settings);
                    // Only the exact string "true" counts as success. Any other reply is shown to
                    // the user as the alert text.
                    if (result == "true")
                    {
                        // These are the same keys OnAppearing reads, so the page reopens showing
                        // what was just saved.
                        Application.Current.Properties["tkvsbt011039"] = settings.tkvsbt011039;
                        Application.Current.Properties["tkvsbt011040"] = settings.tkvsbt011040;
                        Application.Current.Properties["tkvsbt011043"] = settings.tkvsbt011043;
                        Application.Current.Properties["tkvsbt011048"] = settings.tkvsbt011048;
                        Application.Current.Properties["tkvsbt011049"] = settings.tkvsbt011049;
                        Application.Current.Properties["tkvsbt011051"] = settings.tkvsbt011051;
                        Application.Current.Properties["tkvsbt011052"] = settings.tkvsbt011052;
                        Application.Current.Properties["tkvsbt011053"] = settings.tkvsbt011053;
                        Application.Current.Properties["tkvsbt011054"] = settings.tkvsbt011054;

                        // Inserting the student list page beneath this one before popping makes
                        // the pop land on App.StudentListPage, whatever page was below this one
                        // before.
                        this.Navigation.InsertPageBefore(App.StudentListPage, this);
                        await this.Navigation.PopAsync();

                    }
                    else
                    {
                        await DisplayAlert("", result, "OK");
                    }
                }
            }
            catch (Exception cc)
            {
                await DisplayAlert("Alert", cc.Message, "OK");
            }
            WaitingScreenOff();
        }

        /// <summary>
        /// Returning true consumes the hardware back press. The same insert-and-pop runs here, so
        /// back also leads to App.StudentListPage. PopAsync is not awaited, and any exception from
        /// the navigation calls is discarded.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                this.Navigation.InsertPageBefore(App.StudentListPage, this);
                this.Navigation.PopAsync();
            }
            catch
            {
            }
            return true;
        }
        /// <summary>
        /// Works like Plus_Clicked, for the drop minute count.
        /// </summary>
        void DropPlus_Clicked(object sender, System.EventArgs e)
        {
            int setValue = int.Parse(dropnumberOfMinutes.Text);
            setValue++;
            dropnumberOfMinutes.Text = setValue.ToString();
        }

        void DropMinus_Clicked(object sender, System.EventArgs e)
        {
            // Applies the same lower limit of 2 as Minus_Clicked, for the drop minute count.
            if (int.Parse(dropnumberOfMinutes.Text) > 2)
            {
                int setValue = int.Parse(dropnumberOfMinutes.Text);
                setValue--;
                dropnumberOfMinutes.Text = setValue.ToString();
            }
        }
    }
}
