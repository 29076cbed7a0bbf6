/*
 * Implements IAccountsService for Xamarin.Forms DependencyService: GetData returns the first
 * Google account's name, and SetTopic subscribes this device to an FCM topic.
 */
using Android.Accounts;
using ObmeVio.Services;
using ObmeVio.Views;
using Xamarin.Forms;
using ObmeVio.Droid.Service;
using Firebase.Messaging;

[assembly: Dependency(typeof(AccountsService))]
namespace ObmeVio.Droid.Service
{
    public class AccountsService : IAccountsService
    {
        public void SetData(string BusCode)
        {
           
        }

        public string GetData()
        {
            var manager = AccountManager.Get(MainActivity.ThisActivity);
            var accounts = manager.GetAccountsByType("com.google"); // REQUIRES GET_ACCOUNTS PERMISSION)

            // Empty when the device has no Google account.
            string res = accounts.Length > 0 ? accounts[0].Name : "";

            return res;
        }
        public void SetTopic(string topic)
        {
            FirebaseMessaging.Instance.SubscribeToTopic(topic);
        }
    }
}
