/*
 * Declares a contract for sending a notification made of a title and a message.
 */
namespace ObmeVio
{
    public interface INotificationsCS
    {
        void sendNotification(string title, string message);
        
    }
}
