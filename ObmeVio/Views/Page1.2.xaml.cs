/*
 * Phone-number sign-in page. It picks the display culture from the stored "Lang" value, checks the
 * typed number with Student.CheckLimit and then Student.CheckMobile, and opens BusCode. The static
 * fields are shared state: token is sent with the number, vid is stored as "UUID" on success, and
 * sign-in does not move on until Flag, cleared here, has become true again. A tap on the language
 * image switches between en-US and ar-EG, saves the choice and redraws the culture-dependent text.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ObmeVio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObmeVio.Extensions;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page1 : ContentPage
    {
        /// <summary>
        /// Static, so every Page1 instance sees the same value; it is sent with the number to
        /// CheckMobile.
        /// </summary>
        public static string token;
        public static string vid;
        public static int os;
        /// <summary>
        /// Cleared at the start of each sign-in attempt; a successful sign-in then waits in a 100
        /// ms loop until it is true.
        /// </summary>
        public static bool Flag;

        public Page1()
        {
            InitializeComponent();
            // A missing or null "Lang" means en-US, and so does any stored value other than
            // "ar-EG".
            if (!Application.Current.Properties.ContainsKey("Lang") || Application.Current.Properties["Lang"] == null)
            {
                LocalizationExtension.Ci = new CultureInfo("en-US");
            }
            else
            {
                if (Application.Current.Properties["Lang"].ToString() == "ar-EG")
                    LocalizationExtension.Ci = new CultureInfo("ar-EG");
                else
                    LocalizationExtension.Ci = new CultureInfo("en-US");
            }
            NavigationPage.SetHasNavigationBar(this, false);
            phone.Text = App.resmgr.GetString("phone", LocalizationExtension.Ci);
            TXT_Mobile.Completed += TXT_Mobile_Completed;
        }

        /// <summary>
        /// Same set-up as the parameterless constructor, but pre-fills TXT_Mobile with Mobile.
        /// </summary>
        public Page1(string Mobile)
        {
            InitializeComponent();
            if (!Application.Current.Properties.ContainsKey("Lang") || Application.Current.Properties["Lang"] == null)
            {
                LocalizationExtension.Ci = new CultureInfo("en-US");
            }
            else
            {
                if (Application.Current.Properties["Lang"].ToString() == "ar-EG")
                    LocalizationExtension.Ci = new CultureInfo("ar-EG");
                else
                    LocalizationExtension.Ci = new CultureInfo("en-US");
            }
            NavigationPage.SetHasNavigationBar(this, false);
            TXT_Mobile.Completed += TXT_Mobile_Completed;
            TXT_Mobile.Text = Mobile;
        }

        /// <summary>
        /// The keyboard's done key runs the same sign-in as the button; Img_loginBtn is passed as
        /// sender because BTN_Save_Clicked casts its sender to Image to animate it.
        /// </summary>
        private void TXT_Mobile_Completed(object sender, EventArgs e)
        {
            BTN_Save_Clicked(Img_loginBtn, e);
        }

        /// <summary>
        /// Also called by Localize after a language switch. It shows the image of the other
        /// language, at the start edge while Arabic is active and at the end edge otherwise; the
        /// cast needs the image's parent to be a StackLayout.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            TXT_Mobile.Placeholder = App.resmgr.GetString("phonenumber", LocalizationExtension.Ci);

            if (LocalizationExtension.Ci.Name.Equals("ar-EG"))
            {
                localizeImage.FadeTo(0);
                localizeImage.Source = ImageSource.FromResource("ObmeVio.Images.enLocal.png", typeof(Page1));
                ((StackLayout)localizeImage.Parent).HorizontalOptions = LayoutOptions.Start;
                localizeImage.FadeTo(1);
            }
            else
            {
                localizeImage.FadeTo(0);
                localizeImage.Source = ImageSource.FromResource("ObmeVio.Images.arLocal.png", typeof(Page1));
                ((StackLayout)localizeImage.Parent).HorizontalOptions = LayoutOptions.End;
                localizeImage.FadeTo(1);
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Portrait when height exceeds width: at 360 by 640 the header gets 160 high and lies
            // horizontal, and the button takes a third of formStack's current width; landscape
            // puts header beside form and the button takes a quarter.
            if (height > width)
            {
                headerStack.HeightRequest = height * 0.25;
                headerStack.Orientation = StackOrientation.Horizontal;
                outerStack.Orientation = StackOrientation.Vertical;
                Img_loginBtn.WidthRequest = formStack.Width / 3;
            }
            else
            {
                outerStack.Orientation = StackOrientation.Horizontal;
                headerStack.Orientation = StackOrientation.Vertical;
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

        /// <summary>
        /// Runs the whole sign-in; the spinner covers each branch and is hidden again on each of
        /// them, except while the Flag wait is still pending.
        /// </summary>
        async void BTN_Save_Clicked(object sender, EventArgs e)
        {
            await ((Image)sender).ScaleTo(1.1, 100, Easing.SinInOut);
            await ((Image)sender).ScaleTo(0.99, 100, Easing.SinInOut);
            WaitingScreenOn();

            // A null or empty number stops here with a red message and no service call.
            if (TXT_Mobile.Text == null || TXT_Mobile.Text == "")
            {
                Messages.TextColor = Color.Red;
                Messages.Text = "Please add PassCode and Password correctly.";
                Messages.IsVisible = true;
                WaitingScreenOff();
            }
            else
            {
                Student StudentServices = new Student();

                try
                {
                    Flag = false;
                    // Null means the number may sign in; "used before" shows a warning and goes
                    // straight to BusCode; any other result only hides the spinner.
                    string ModelNumError = await StudentServices.CheckLimit(TXT_Mobile.Text);
                    if (ModelNumError == null)
                    {
                        // The local token shadows the static field, hence Page1.token for the
                        // value sent; a null result shows the incorrect-number message.
                        var token = await StudentServices.CheckMobile(TXT_Mobile.Text, Encrypt("APP_SECRET_PLACEHOLDER", true), Page1.token);
                        if (token != null)
                        {
                            Application.Current.Properties["UUID"] = Page1.vid;
                            Messages.Text = "";
                            Messages.IsVisible = false;

                            // Waits at least 4 s, then polls Flag every 100 ms; while Flag stays
                            // false, BusCode is not opened and the spinner stays on.
                            await Task.Delay(4000);
                            while (!Flag) await Task.Delay(100);

                            await Navigation.PushAsync(new BusCode());
                        }
                        else
                        {
                            Messages.TextColor = Color.Red;
                            Messages.Text = "Mobile number is incorrect.";
                            Messages.IsVisible = true;
                        }
                    }
                    else if (ModelNumError == "used before")
                    {
                        // The warning text follows the active culture: Arabic for ar-EG, English
                        // otherwise.
                        var msg = "This mobile phone has used the application before, \n" +
                            "please enter the passcode and password sent to your mobile phone in sms before. \n " +
                            "If you can't access this SMS,Please contact school management to solve this issue. ";
                        if (LocalizationExtension.Ci.Name.Equals("ar-EG"))
                        {
                            msg = "استخدم هذا الهاتف المحمول التطبيق من قبل، يرجى إدخال رمز المرور وكلمة المرور المرسلة إلى هاتفك المحمول في الرسائل القصيرة من قبل.\n" +
                                    "   إذا لم تتمكن من الوصول إلى هذه الرسائل القصيرة ، يرجى الاتصال بإدارة المدرسة لحل هذه المشكلة.";
                        }
                        await DisplayAlert("Warning", msg, "OK");
                        await Navigation.PushAsync(new BusCode());
                    }
                    WaitingScreenOff();
                }
                catch (Exception x)
                {
                    // Any exception from the service calls or navigation ends in this connection
                    // alert.
                    WaitingScreenOff();
                    await DisplayAlert("No Connection!", "Sorry service is not available Right now", "OK");
                }
            }
        }


        /// <summary>
        /// Toggles the culture: ar-EG becomes en-US and anything else becomes ar-EG. The choice is
        /// stored in "Lang" and saved without awaiting, and the second OnAppearing redraws the
        /// placeholder and image for the new culture.
        /// </summary>
        void Localize()
        {
            OnAppearing();
            if (LocalizationExtension.Ci.Name.Equals("ar-EG"))
            {
                LocalizationExtension.Ci = new CultureInfo("en-US");
                Application.Current.Properties["Lang"] = "en-US";
                Application.Current.SavePropertiesAsync();
                OnAppearing();
            }
            else
            {
                LocalizationExtension.Ci = new CultureInfo("ar-EG");
                Application.Current.Properties["Lang"] = "ar-EG";
                Application.Current.SavePropertiesAsync();
                OnAppearing();
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await ((Image)sender).ScaleTo(1.1, 100);
            await ((Image)sender).ScaleTo(0.99, 100);
            Localize();
        }

        /// <summary>
        /// Encrypts toEncrypt with Triple DES in ECB mode with PKCS7 padding and returns the Base64
        /// text with its characters in reverse order; any exception returns an empty string.
        /// </summary>
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            try
            {
                byte[] keyArray;
                // PKCS7 pads to whole 8-byte blocks and always adds at least one byte: a 5-byte
                // input becomes 8 bytes and 12 Base64 characters, and an 8-byte input becomes 16
                // bytes.
                byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);
                string key = "ENCRYPTION_KEY_PLACEHOLDER";
                // If hashing use get hashcode regards to your key
                if (useHashing)
                {
                    // MD5 gives 16 bytes, a length TripleDES accepts as a key; without hashing,
                    // the key's UTF-8 bytes must be 16 or 24 long, or setting Key throws and the
                    // catch returns an empty string.
                    MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                    keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                    //Always release the resources and flush data
                    // of the Cryptographic service provide. Best Practice
                    hashmd5.Clear();
                }
                else
                    keyArray = UTF8Encoding.UTF8.GetBytes(key);

                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                //set the secret key for the tripleDES algorithm
                tdes.Key = keyArray;
                //mode of operation. there are other 4 modes. 
                //We choose ECB(Electronic code Book)
                tdes.Mode = CipherMode.ECB;
                //padding mode(if any extra byte added)
                tdes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = tdes.CreateEncryptor();
                //transform the specified region of bytes array to resultArray
                byte[] resultArray =
                  cTransform.TransformFinalBlock(toEncryptArray, 0,
                  toEncryptArray.Length);
                //Release resources held by TripleDes Encryptor
                tdes.Clear();
                
                // Example: Base64 "ab+/" is returned as "/+ba", so undoing it means reversing the
                // text before Base64 decoding.
                char[] myCharArray = Convert.ToBase64String(resultArray, 0, resultArray.Length).ToCharArray();
                Array.Reverse(myCharArray);
                return new string(myCharArray);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
