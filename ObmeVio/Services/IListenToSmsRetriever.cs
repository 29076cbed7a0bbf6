/*
 * Declares one parameterless method, whose implementations listen to an SMS retriever.
 */
namespace ObmeVio.Services
{
    public interface IListenToSmsRetriever
    {
        void ListenToSmsRetriever();
        
    }
}
