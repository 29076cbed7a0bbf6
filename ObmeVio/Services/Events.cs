namespace ObmeVio.Services
{
    //this is an enumeration class to hold the events that are signaled
    public enum Events
    {

        //event signaled when an sms is recieved
        SmsRecieved

    }
}
