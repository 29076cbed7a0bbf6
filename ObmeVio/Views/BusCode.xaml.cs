/*
 * A sign-in page that takes a pass code and password, either typed in or cut out of an SMS text,
 * and checks them against a service. Submitting goes through BTN_Save_Clicked, which works out an
 * account string, encrypts it with Encrypt and passes it to Student.CheckParentPrivilege with both
 * fields. On success the returned record is copied into Application.Current.Properties and saved.
 * The page then replaces itself with MasterDetailPage1 and sends the static token and vid to the
 * server. The static fields are read by the constructors and the submit handler, so they must be
 * set before the page is built.
 */
using Plugin.LocalNotifications;
using Rg.Plugins.Popup.Services;
using ObmeVio.Events;
using ObmeVio.Extensions;
using ObmeVio.Models;
using ObmeVio.Services;
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusCode : ContentPage
    {
        /// <summary>
        /// Shared with the rest of the app: message is the SMS text the constructors try to parse,
        /// vid is stored as "UUID" and sent with token after sign-in, and os picks the parsing path
        /// and is passed on to SendTokenToServer.
        /// </summary>
        public static string message;
        public static string token;
        public static string vid;
        public static int os;
        /// <summary>
        /// Default page: restores the saved language, chains the Enter keys, and fills the fields
        /// from the static message when it holds the pass code marker.
        /// </summary>
        public BusCode()
        {
            InitializeComponent();
            // Only a stored "Lang" of exactly "ar-EG" gives Arabic; a missing, null or any other
            // value falls back to en-US.
            if (!Application.Current.Properties.ContainsKey("Lang") || Application.Current.Properties["Lang"] == null)
                LocalizationExtension.Ci = new System.Globalization.CultureInfo("en-US");
            else
            {
                if (Application.Current.Properties["Lang"].ToString() == "ar-EG")
                    LocalizationExtension.Ci = new System.Globalization.CultureInfo("ar-EG");
                else
                    LocalizationExtension.Ci = new System.Globalization.CultureInfo("en-US");
            }
            NavigationPage.SetHasNavigationBar(this, false);
            // Enter in the pass code field moves focus to the password, and Enter there submits,
            // so the form can be finished from the keyboard.
            TXT_BusCode.Completed += TXT_BusCode_Completed;
            TXT_Password.Completed += TXT_Password_Completed;
 
            // With os == 1 the stored message is the only SMS source; on every other value the
            // same message is parsed and the page also listens for SMS that arrive later.
            if (os == 1)
            {
                if (message!=null && message.Contains("Passcode: "))
                {
                    IOSEvent(message);
                }
               
            }
            else
            {
                if (message!=null && message.Contains("Passcode: "))
                {
                    AndroidEvent(message);
                }
                GlobalEvents.OnSMSReceived += GlobalEvents_OnSMSReceived;
            }
        }

        /// <summary>
        /// Prefills both fields from the caller's values; a stored message with the marker can
        /// still overwrite them when os is 1.
        /// </summary>
        public BusCode(string BusCode,string Password)
        {
            InitializeComponent();
            if (!Application.Current.Properties.ContainsKey("Lang") || Application.Current.Properties["Lang"] == null)
                LocalizationExtension.Ci = new System.Globalization.CultureInfo("en-US");
            else
            {
                if (Application.Current.Properties["Lang"].ToString() == "ar-EG")
                    LocalizationExtension.Ci = new System.Globalization.CultureInfo("ar-EG");
                else
                    LocalizationExtension.Ci = new System.Globalization.CultureInfo("en-US");
            }
            NavigationPage.SetHasNavigationBar(this, false);
            TXT_BusCode.Completed += TXT_BusCode_Completed;
            TXT_Password.Completed += TXT_Password_Completed;
            TXT_BusCode.Text = BusCode;
            TXT_Password.Text = Password;
            if (os == 1)
            {
                if (message != null && message.Contains("Passcode: "))
                {
                    IOSEvent(message);
                }
            }
            else
            {
                // With os other than 1 the stored message is not parsed here; only SMS that arrive
                // later will overwrite the prefilled values.
                GlobalEvents.OnSMSReceived += GlobalEvents_OnSMSReceived;
            }
        }

        /// <summary>
        /// Passes the login image as sender because BTN_Save_Clicked casts its sender to Image for
        /// the press animation.
        /// </summary>
        void TXT_Password_Completed(object sender, EventArgs e)
        {
            BTN_Save_Clicked(Img_loginBtn, e);
        }
        /// <summary>
        /// Example: "Your code Passcode: 1234 Password: ab12 safebus app" splits on "Passcode: " to
        /// give "1234 Password: ab12 safebus app", then on "Password: " to give a code of "1234",
        /// then on "safebus" to give a password of "ab12".
        /// </summary>
        private void IOSEvent(string message)
        {
            string[] passcodeParts = message.Split(new string[] { "Passcode: " }, StringSplitOptions.RemoveEmptyEntries);

            string[] passwordParts = passcodeParts[1].Split(new string[] { "Password: " }, StringSplitOptions.RemoveEmptyEntries);
            TXT_BusCode.Text = passwordParts[0].Trim();
            string[] signatureParts = passwordParts[1].Split(new string[] { "safebus" }, StringSplitOptions.RemoveEmptyEntries);
            TXT_Password.Text = signatureParts[0].Trim();
        }
        /// <summary>
        /// Same split as IOSEvent: the text between "Passcode: " and "Password: " becomes the code,
        /// and the text between "Password: " and "safebus" becomes the password.
        /// </summary>
        private void AndroidEvent(string message)
        {
            string[] passcodeParts = message.Split(new string[] { "Passcode: " }, StringSplitOptions.RemoveEmptyEntries);

            string[] passwordParts = passcodeParts[1].Split(new string[] { "Password: " }, StringSplitOptions.RemoveEmptyEntries);
            TXT_BusCode.Text = passwordParts[0].Trim();
            string[] signatureParts = passwordParts[1].Split(new string[] { "safebus" }, StringSplitOptions.RemoveEmptyEntries);
            TXT_Password.Text = signatureParts[0].Trim();
        }
        /// <summary>
        /// Runs on each SMS reported through GlobalEvents until sign-in succeeds and the handler is
        /// removed; it parses the message the same way as IOSEvent.
        /// </summary>
        private void GlobalEvents_OnSMSReceived(object sender, SMSEventArgs e)
        {
            string[] passcodeParts = e.Message.Split(new string[] { "Passcode: " }, StringSplitOptions.RemoveEmptyEntries);

            string[] passwordParts = passcodeParts[1].Split(new string[] { "Password: " }, StringSplitOptions.RemoveEmptyEntries);
            TXT_BusCode.Text = passwordParts[0].Trim();
            string[] signatureParts = passwordParts[1].Split(new string[] { "safebus" }, StringSplitOptions.RemoveEmptyEntries);
            TXT_Password.Text = signatureParts[0].Trim();
        }
        private void TXT_BusCode_Completed(object sender, EventArgs e)
        {
            TXT_Password.Focus();
        }
        /// <summary>
        /// Refreshes placeholders and the language image from the current culture; Localize calls
        /// it again after switching culture.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            TXT_BusCode.Placeholder = App.resmgr.GetString("BusCode", LocalizationExtension.Ci);
            TXT_Password.Placeholder = App.resmgr.GetString("BusCodePassword", LocalizationExtension.Ci);

            // In Arabic the image for English sits at the start of the row, and otherwise the
            // image for Arabic sits at the end, so a tap switches to the language shown.
            if (LocalizationExtension.Ci.Name.Equals("ar-EG"))
            {
                localizeImage.FadeTo(0, 250);
                localizeImage.Source = ImageSource.FromResource("ObmeVio.Images.enLocal.png", typeof(BusCode));
                ((StackLayout)localizeImage.Parent).HorizontalOptions = LayoutOptions.Start;
                localizeImage.FadeTo(1, 250);


            }
            else
            {
                localizeImage.FadeTo(0, 250);
                localizeImage.Source = ImageSource.FromResource("ObmeVio.Images.arLocal.png", typeof(BusCode));
                ((StackLayout)localizeImage.Parent).HorizontalOptions = LayoutOptions.End;
                localizeImage.FadeTo(1, 250);
            }
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Portrait when height exceeds width: on an 800-high, 400-wide page the header gets
            // 200 and the button gets a third of the form width.
            if (height > width)
            {
                headerStack.HeightRequest = height * 0.25;
                headerStack.Orientation = StackOrientation.Horizontal;
                outerStack.Orientation = StackOrientation.Vertical;
                Img_loginBtn.WidthRequest = formStack.Width/3;

            }
            else
            {
                // Landscape puts the header beside the form and requests a header width of zero,
                // with the button at a quarter of the form width.
                outerStack.Orientation = StackOrientation.Horizontal;
                headerStack.Orientation = StackOrientation.Vertical;
                headerStack.WidthRequest = height* 0;
                Img_loginBtn.WidthRequest = formStack.Width / 4;
            }
        }
        
        void WaitingScreenOn()
        {
            //Shows waiting screen
            actIndBackground.IsVisible = true;
            actInd.IsVisible = true;
            actInd.IsRunning = true;
        }

        void WaitingScreenOff()
        {
            //Turns off waiting screen
            actIndBackground.IsVisible = false;
            actInd.IsVisible = false;
            actInd.IsRunning = false;
        }
        /// <summary>
        /// Validates both fields, resolves the account string, asks the service to check the pair,
        /// and on success stores the results and navigates away. The waiting screen is turned off
        /// on every path that returns.
        /// </summary>
        private async void BTN_Save_Clicked(object sender, EventArgs e)
        {
            await ((Image)sender).ScaleTo(1.1, 100, Easing.SinInOut);
            await ((Image)sender).ScaleTo(0.99, 100, Easing.SinInOut);
            this.WaitingScreenOn();
            if (TXT_BusCode.Text == null || TXT_BusCode.Text == "" || TXT_Password.Text == null || TXT_Password.Text == "")
            {
                Messages.TextColor = Color.Red;
                Messages.Text = "Please add PassCode and Password correctly.";
                Messages.IsVisible = true;
                this.WaitingScreenOff();
            }
            else
            {
                Student student = new Student();
                string UserEmailAccount = "";
                try
                {
                    // The account comes from saved properties when present; otherwise it comes
                    // from the platform accounts service.
                    if (!Application.Current.Properties.ContainsKey("EmailAccount") || Application.Current.Properties["EmailAccount"] == null)
                    {
                        UserEmailAccount = DependencyService.Get<IAccountsService>().GetData();
                        // On iOS, when the service has no value, the pass code is stored as the
                        // account data and then read back.
                        if (Device.RuntimePlatform == Device.iOS && (UserEmailAccount == null || UserEmailAccount == ""))
                        {
                            DependencyService.Get<IAccountsService>().SetData(TXT_BusCode.Text);
                            UserEmailAccount = DependencyService.Get<IAccountsService>().GetData();
                        }
                    }
                    else
                    {
                        UserEmailAccount = Application.Current.Properties["EmailAccount"].ToString();
                    }

                }
                catch (Exception ex)
                {

                }
                try
                {
                    Student LRes = await student.CheckParentPrivilege(TXT_BusCode.Text, TXT_Password.Text,Encrypt(UserEmailAccount,true));
                    // A null result means the service rejected the pass code and password; a
                    // thrown exception is treated as no connection below.
                    if (LRes != null)
                    {
                        Application.Current.Properties["EmailAccount"] = UserEmailAccount;
                        Application.Current.Properties["BusCode"] = TXT_BusCode.Text;
                        Application.Current.Properties["Password"] = TXT_Password.Text;

                        Application.Current.Properties["SchoolID"] = LRes.tkvsbt011000;
                        Application.Current.Properties["StudentID"] = LRes.tkvsbt011001;
                        Application.Current.Properties["tkvsbt011039"] = LRes.tkvsbt011039;
                        Application.Current.Properties["tkvsbt011040"] = LRes.tkvsbt011040;
                        Application.Current.Properties["tkvsbt011043"] = LRes.tkvsbt011043;
                        Application.Current.Properties["tkvsbt011048"] = LRes.tkvsbt011048;
                        Application.Current.Properties["tkvsbt011049"] = LRes.tkvsbt011049;
                        Application.Current.Properties["tkvsbt011051"] = LRes.tkvsbt011051;
                        Application.Current.Properties["tkvsbt011052"] = LRes.tkvsbt011052;
                        Application.Current.Properties["tkvsbt011053"] = LRes.tkvsbt011053;
                        Application.Current.Properties["tkvsbt011054"] = LRes.tkvsbt011054;
                        // ServiceURL is only overwritten when the result carries a non-empty
                        // value, so an earlier saved URL survives otherwise.
                        if (LRes.tkvsbt011066 != null && LRes.tkvsbt011066 != "")
                        {
                            Application.Current.Properties["ServiceURL"] = LRes.tkvsbt011066;
                        }
                        Application.Current.Properties["tkvsbt006025"] = LRes.tkvsbt006025;
                        Application.Current.Properties["tkvsbt006026"] = LRes.tkvsbt006026;
                        Application.Current.Properties["tkvsbt006027"] = LRes.tkvsbt006027;
                        Application.Current.Properties["tkvsbt006028"] = LRes.tkvsbt006028;
                        Application.Current.Properties["tkvsbt006029"] = LRes.tkvsbt006029;
                        Application.Current.Properties["tkvsbt006030"] = LRes.tkvsbt006030;
                        Application.Current.Properties["tkvsbt006031"] = LRes.tkvsbt006031;
                        Application.Current.Properties["tkvsbt006032"] = LRes.tkvsbt006032;
                        Application.Current.Properties["SchoolName1"] = LRes.tkvsbt006002;
                        Application.Current.Properties["SchoolName2"] = LRes.tkvsbt006003;
                        Application.Current.Properties["SchoolAddress1"] = LRes.tkvsbt006004;
                        Application.Current.Properties["SchoolAddress2"] = LRes.tkvsbt006005;
                        Application.Current.Properties["SchoolLat"] = LRes.tkvsbt006006;
                        Application.Current.Properties["SchoolLong"] = LRes.tkvsbt006007;
                        // When the result has no school number, a fixed literal is stored so the
                        // key always exists after sign-in.
                        if (LRes.tkvsbt006020 != null)
                            Application.Current.Properties["SchoolNum"] = LRes.tkvsbt006020;
                        else
                            Application.Current.Properties["SchoolNum"] = "123456";
                        Messages.Text = "";
                        Messages.IsVisible = false;
                        Application.Current.Properties["UUID"] = vid;
                        // Properties are saved before navigating, so the next page reads the new
                        // values.
                        await Application.Current.SavePropertiesAsync();

                        MasterDetailPage1 masterDetail = new MasterDetailPage1();
                        // Inserting the new page below this one and then popping leaves
                        // MasterDetailPage1 as the stack root, so Back cannot return to sign-in.
                        Navigation.InsertPageBefore(masterDetail, this);
                        await Navigation.PopAsync();
                        // Stops SMS parsing once signed in, because the handler writes into this
                        // page's fields.
                        GlobalEvents.OnSMSReceived -= GlobalEvents_OnSMSReceived;

                        ApiServices aps = new ApiServices();
                        // Registers the static vid and token with the server using the returned
                        // student and school values; this runs after navigation has finished.
                        await Task.Run(() => aps.SendTokenToServer(LRes.tkvsbt011001, LRes.tkvsbt011000, vid, token, true, os));
                    }
                    else
                    {
                        Messages.TextColor = Color.Red;
                        Messages.Text = "PassCode or Password incorrect.";
                        Messages.IsVisible = true;
                    }
                    WaitingScreenOff();
                }
                catch(Exception ex)
                {
                    WaitingScreenOff();
                    await DisplayAlert("No Connection!", "Sorry service is not available Right now", "OK");
                }
            }
              
        }
        /// <summary>
        /// Switches between ar-EG and en-US, saves the choice under "Lang" for the next start, and
        /// reruns OnAppearing so the text and image follow.
        /// </summary>
        private void Localize()
        {
            OnAppearing();
            if (LocalizationExtension.Ci.Name.Equals("ar-EG"))
            {
                LocalizationExtension.Ci = new System.Globalization.CultureInfo("en-US");
                Application.Current.Properties["Lang"] = "en-US";
                Application.Current.SavePropertiesAsync();

                OnAppearing();

            }
            else
            {
                LocalizationExtension.Ci = new System.Globalization.CultureInfo("ar-EG");
                Application.Current.Properties["Lang"] = "ar-EG";
                Application.Current.SavePropertiesAsync();

                OnAppearing();
            }
        }
        /// <summary>
        /// Bounces the tapped image, then switches the language.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await ((Image)sender).ScaleTo(1.1, 100);
            await ((Image)sender).ScaleTo(0.99, 100);
            Localize();
        }

        /// <summary>
        /// Encrypts the UTF-8 text with TripleDES in ECB mode and PKCS7 padding, Base64-encodes the
        /// result and reverses its characters. Example: a 5-byte input pads to one 8-byte block,
        /// which becomes 12 Base64 characters ending in "=", so the reversed text starts with "=".
        /// </summary>
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            try
            {


                byte[] keyArray;
                byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);
                string secretKey = "<secret-key>";
                // With hashing, the MD5 of the key string gives a 16-byte key, which TripleDES
                // accepts. Without hashing, the raw key bytes must be 16 or 24 long, or setting
                // Key throws and "" is returned.
                if (useHashing)
                {
                    MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                    keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(secretKey));
                    hashmd5.Clear();
                }
                else
                    keyArray = System.Text.Encoding.UTF8.GetBytes(secretKey);

                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = keyArray;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = tdes.CreateEncryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                tdes.Clear();
                // Reversing the Base64 characters is part of the format, so the receiving side
                // must reverse the text again before decoding.
                char[] aa = Convert.ToBase64String(resultArray, 0, resultArray.Length).ToCharArray();
                Array.Reverse(aa);

                return new string(aa);
            }
            catch
            {
                // Any failure, including a null input, returns an empty string instead of
                // throwing.
                return "";
            }
        }
    }
}
