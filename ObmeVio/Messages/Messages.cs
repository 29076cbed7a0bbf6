/*
 * Message types whose type alone identifies a signal; only TickedMessage carries text.
 */
namespace ObmeVio.Messages
{
    public class TickedMessage
    {
        public string Message { get; set; }
    }
    public class CancelledMessage
    {
    }
    public class StartLongRunningTaskMessage
    {
    }
    public class StopLongRunningTaskMessage
    {
    }
}
