/*
 * Declares a service that returns a data string, sets one, and sets a topic.
 */
namespace ObmeVio.Services
{
    public interface IAccountsService
    {
        string GetData();
        void SetData(string BusCode);

        void SetTopic(string topic);
    }
}
