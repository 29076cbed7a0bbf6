/*
 * Static relay: calling OnSMSReceived_Event forwards an SMSEventArgs carrying phone number and
 * text to every OnSMSReceived subscriber, and does nothing when none are attached.
 */
using System;

namespace ObmeVio.Events
{
    public class GlobalEvents
    {
        public static event EventHandler<SMSEventArgs> OnSMSReceived;

        public static void OnSMSReceived_Event(Object sender, SMSEventArgs sms)
        {
            OnSMSReceived?.Invoke(sender, sms);
        }
    }
    public class SMSEventArgs : EventArgs
    {
        public string PhoneNumber { get; set; }
        public string Message { get; set; }
    }
}
