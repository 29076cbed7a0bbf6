/*
 * Wraps Xamarin.Forms MessagingCenter so messages are keyed by the name of an Events value, and
 * asks the dependency service for a platform SMS retriever listener when one is registered.
 */
using System;
using Xamarin.Forms;


namespace ObmeVio.Services
{
    public static class CommonServices
    {
        public static void ListenToSmsRetriever()
        {
            // The null-conditional call does nothing when no implementation is returned.
            DependencyService.Get<IListenToSmsRetriever>()?.ListenToSmsRetriever();
        }
    }
    public static class Utilities
    {
        static readonly object messageSender = new object();
        public static void Subscribe<TArgs>(this object subscriber, Events eventSubscribed, Action<TArgs> callBack)
        {
            // Messages reach this callback only when sent with the same event name and argument
            // type TArgs.
            MessagingCenter.Subscribe<object, TArgs>(subscriber, eventSubscribed.ToString(), (e, a) => callBack.Invoke(a));
        }
        public static void Notify<TArgs>(Events eventNotified, TArgs argument)
        {
            MessagingCenter.Send<object, TArgs>(messageSender, eventNotified.ToString(), argument);
        }
    }
}
