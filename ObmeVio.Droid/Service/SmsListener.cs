/*
 * High-priority receiver for incoming SMS broadcasts. It decodes every PDU in the bundle. When a
 * message's sender address equals the exact string "Smart Code", it raises
 * GlobalEvents.OnSMSReceived_Event with that address and body. Any exception during decoding is
 * swallowed, so a bad broadcast is dropped silently.
 */
using Android.Content;
using Android.App;
using Android.Telephony;
using ObmeVio.Events;

namespace ObmeVio.Droid.Service
{
    [BroadcastReceiver]
    [IntentFilter(new[] { "android.provider.Telephony.SMS_RECEIVED" }, Priority = (int)IntentFilterPriority.HighPriority)]
    
    public class SmsListener:BroadcastReceiver
    {
        // Holds the last decoded message; each PDU overwrites both fields before the event is
        // raised.
        protected string address = string.Empty;
        protected string message = string.Empty;
     
        
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action.Equals("android.provider.Telephony.SMS_RECEIVED"))
            {
                var bundle = intent.Extras;
                if (bundle != null)
                {
                    try
                    {
                        
                        // Each PDU is one SMS part, so a long message raises one event per part,
                        // each holding only that part's text.
                        var pdus = (Java.Lang.Object[])bundle.Get("pdus");
                        foreach (var item in pdus)
                        {
                            var sms = SmsMessage.CreateFromPdu((byte[])item);
                            
                            address = sms.OriginatingAddress;
                            message = sms.MessageBody;
                            if (address=="Smart Code")
                            {
                                GlobalEvents.OnSMSReceived_Event(this, new SMSEventArgs { PhoneNumber = this.address, Message = this.message });
                            }
                            
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
               
            }
        }

    }
}
