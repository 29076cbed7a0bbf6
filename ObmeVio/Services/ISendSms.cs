namespace ObmeVio.Services
{
    //This is an interface that defines a service to allow us to Send sms (to be implemented
    // in each of the platforms we want to deploy this have to use this service
    public interface ISendSms
    {
        /// <summary>
        /// Both address and message go to the platform's own sender unchanged.
        /// </summary>
        void Send(string address, string message);
    }
}
