/*
 * Listens for the boot broadcast and for the repeating alarm that MainActivity schedules. On each
 * broadcast it sets the service base address and account email from the first Google account and
 * from any non-empty intent extras. The posting methods read those two fields: each sends a JSON
 * body to ServiceURL plus an operation name and returns one string field from the reply. Helper
 * methods can start LongRunningTaskService in a loop or reschedule this receiver by alarm. A
 * static helper encrypts text with Triple DES and returns the reversed Base64 result.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Locations;
using Android.Runtime;
using Android.Widget;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;
using Plugin.LocalNotifications;

namespace ObmeVio.Droid
{
    /// <summary>
    /// Receives the boot-completed broadcast and explicit broadcasts aimed at this class, such as
    /// the repeating alarm set in MainActivity.OnCreate; it is not exported, so other apps cannot
    /// address it directly.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class AlarmReceiver : BroadcastReceiver
    {
        // Base address that the posting methods prepend to the operation name; OnReceive replaces
        // it when a non-empty ServiceURL extra arrives.
        private string ServiceURL = "http://203.0.113.10:8085/Service1.svc/";
        private string EmailAccount = "user@mail.example";

        // The device account is read first, so a non-empty EmailAccount extra takes priority over
        // it; an absent or empty extra leaves the account name, or "" when there is none.
        public async override void OnReceive(Context context, Intent intent)
        {
            EmailAccount = GetAccountData(context);
            try
            {
                // GetStringExtra gives null for a missing key, and both null and "" count as not
                // supplied.
                if (intent.GetStringExtra("ServiceURL") != null && intent.GetStringExtra("ServiceURL") != "")
                {
                    ServiceURL = intent.GetStringExtra("ServiceURL");
                }
                if (intent.GetStringExtra("EmailAccount") != null && intent.GetStringExtra("EmailAccount") != "")
                {
                    EmailAccount = intent.GetStringExtra("EmailAccount");
                }
            }
            catch (Exception ex1)
            {
                Android.Widget.Toast.MakeText(context, "Error1: " + ex1.Message, ToastLength.Short).Show();
            }
        }

        // Loops until the thread is interrupted: each pass shows a toast, starts
        // LongRunningTaskService, then blocks the calling thread for 10 000 ms. Only
        // ThreadInterruptedException is caught, and any other exception propagates.
        void startServiceDirectly(Context context)
        {
            try
            {
                while (true)
                {
                    string message = "BootDeviceReceiver onReceive start service directly.";
                    Toast.MakeText(context, message, ToastLength.Long).Show();
                    Intent serviceIntent = new Intent(context, typeof(LongRunningTaskService));
                    context.StartService(serviceIntent);
                    System.Threading.Thread.Sleep(10000);
                }
            }
            catch (System.Threading.ThreadInterruptedException e)
            {
                Toast.MakeText(context, e.Message, ToastLength.Long).Show();
            }
        }

        void startServiceByAlarm(Context context)
        {
            try
            {
                Intent intent = new Intent(context, typeof(AlarmReceiver));
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, 0, intent, PendingIntentFlags.UpdateCurrent);
                AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                // Both GetBroadcast calls use request code 0 and the same intent, so they resolve
                // to one PendingIntent; the UpdateCurrent call refreshes its extras before the
                // alarm uses it.
                PendingIntent pintent = PendingIntent.GetBroadcast(context, 0, intent, 0);
                // The first alarm fires 5 000 ms after the current elapsed-realtime value and
                // repeats every 1000*60*1 = 60 000 ms, waking the device. Scheduling again with
                // the same PendingIntent replaces the earlier alarm.
                alarmManager.SetRepeating(AlarmType.ElapsedRealtimeWakeup, Android.OS.SystemClock.ElapsedRealtime() + 5000, 1000 * 60 * 1, pintent); // 1 mins   
            }
            catch (Exception ex)
            {
                Android.Widget.Toast.MakeText(context, "Error3: " + ex.Message, ToastLength.Short).Show();
            }
        }

        // Returns the name of the first "com.google" account. With no such account, accounts[0]
        // throws, and like any other failure here this yields "".
        public string GetAccountData(Context context)
        {
            try
            {
                var manager = Android.Accounts.AccountManager.Get(context);
                var accounts = manager.GetAccountsByType("com.google");
                var account = accounts[0].Name;
                return account;
            }
            catch (Exception ex1)
            {            
                return "";
            }
        }

        // Posts {"SchoolID": ..., "StudentID": ...} to ServiceURL + "GetStudentStatus" and returns
        // the text under "GetStudentStatusResult". The values go into the body verbatim, so they
        // must hold no quote or backslash for it to stay valid JSON. A non-success status or any
        // exception gives null.
        public async Task<string> GetStudentStatus(string SchoolID, string StudentID)
        {
            var _contentPost =
               new StringContent(
                  "{ \"SchoolID\": \"" + SchoolID + "\" , \"StudentID\": \"" + StudentID + "\" }",
                   Encoding.UTF8, "application/json");

            // A new client is made per call and disposed when the method returns.
            using var _httpClient = new HttpClient();

            try
            {

                HttpResponseMessage response = await _httpClient.PostAsync(ServiceURL + "GetStudentStatus", _contentPost);
                var jsonData = await response.Content.ReadAsStringAsync();
                dynamic tempdata = JsonConvert.DeserializeObject(jsonData);
                // Parsing and the key lookup run before the status check, so a body that isn't
                // JSON throws into the catch and the method returns null.
                dynamic data = tempdata["GetStudentStatusResult"];
                if (response.IsSuccessStatusCode)
                {
                    // Assigning the dynamic value converts it to a string: the field's text, not
                    // the whole response.
                    string json = data;
                    return json;
                }
            }
            catch (Exception e)
            {

            }
            return null;
        }

        // Follows the same flow as GetStudentStatus, with body {"fatherEmail": ...} and result key
        // "GetParentStudentsStatusResult"; it returns null on a non-success status or any
        // exception.
        public async Task<string> GetParentStudentsStatus(string fatherEmail)
        {
            var _contentPost =
               new StringContent(
                  "{ \"fatherEmail\": \"" + fatherEmail + "\" }",
                   Encoding.UTF8, "application/json");

            using var _httpClient = new HttpClient();

            try
            {
                HttpResponseMessage response = await _httpClient.PostAsync(ServiceURL + "GetParentStudentsStatus", _contentPost);
                var jsonData = await response.Content.ReadAsStringAsync();
                dynamic tempdata = JsonConvert.DeserializeObject(jsonData);
                dynamic data = tempdata["GetParentStudentsStatusResult"];
                if (response.IsSuccessStatusCode)
                {
                    string json = data;
                    return json;
                }
            }
            catch (Exception e)
            {

            }
            return null;
        }


        // Uses Triple DES in ECB mode with PKCS7 padding, then Base64-encodes and reverses the
        // characters. With useHashing, the 16-byte MD5 digest of the key string is the key.
        // Otherwise the key's raw UTF-8 bytes are used, which must be 16 or 24 bytes long or the
        // Key setter throws. Any failure returns "".
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            try
            {
                byte[] keyArray;
                byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);
                string key = "ENCRYPTION_KEY_PLACEHOLDER";

                if (useHashing)
                {
                    System.Security.Cryptography.MD5CryptoServiceProvider hashmd5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                    hashmd5.Clear();
                }
                else
                {
                    keyArray = System.Text.Encoding.UTF8.GetBytes(key);
                }

                System.Security.Cryptography.TripleDESCryptoServiceProvider tdes = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                tdes.Key = keyArray;
                tdes.Mode = System.Security.Cryptography.CipherMode.ECB;
                // PKCS7 pads to a multiple of 8 bytes: 5 input bytes become 8 and exactly 8 become
                // 16, which give 12 and 24 Base64 characters.
                tdes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

                System.Security.Cryptography.ICryptoTransform chipher = tdes.CreateEncryptor();
                var Text = chipher.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                tdes.Clear();
                var full64 = System.Convert.ToBase64String(Text, 0, Text.Length);


                //just reverse it 
                char[] charArray = full64.ToCharArray();
                // Reversal is the last step, so a reader must reverse the text before Base64
                // decoding; for example "AbC=" is returned as "=CbA".
                Array.Reverse(charArray);
                return new string(charArray);
                // end of Reverese Text 
            }
            catch
            {
                return "";
            }
        }
    }
}
