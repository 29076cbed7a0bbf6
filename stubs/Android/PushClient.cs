/*
 * The phone's push client (part of stubs/Android, the phone stand-in): the phone's token, the
 * topics it is subscribed to, and a worker that fetches from the push relay (Settings.PushRelay)
 * the messages for the token or its topics and hands each to the app's service that declares
 * com.google.firebase.MESSAGING_EVENT, on that worker thread as Firebase does. A message with
 * neither title nor body comes as a data-only message, with no notification payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Firebase.Iid;
using Firebase.Messaging;
using Newtonsoft.Json;

namespace StandIn
{
    public class PushClient
    {
        readonly HashSet<string> topics = new HashSet<string>();
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        bool started;

        public string Token { get; } = Guid.NewGuid().ToString("N");

        public IReadOnlyCollection<string> Topics
        {
            get { lock (topics) return topics.ToList(); }
        }

        class Message
        {
            public string From, Title, Body;
        }

        internal void Start()
        {
            if (started)
                return;
            started = true;
            Phone.Post(() =>
            {
                foreach (var type in Phone.Components("com.google.firebase.INSTANCE_ID_EVENT"))
                {
                    var service = (FirebaseInstanceIdService)Activator.CreateInstance(type, true);
                    service.OnCreate();
                    service.OnTokenRefresh();
                }
            });
            new Thread(Fetch) { IsBackground = true, Name = "push" }.Start();
        }

        internal void Subscribe(string topic)
        {
            lock (topics)
                if (topics.Add(topic))
                    Phone.Print("push", "subscribed to " + topic);
        }

        internal void Stop() => stop.Cancel();

        void Fetch()
        {
            var client = new HttpClient();
            while (!stop.IsCancellationRequested)
            {
                try
                {
                    var url = Phone.Settings.PushRelay + "fetch?token=" + Uri.EscapeDataString(Token) + "&topics=" + Uri.EscapeDataString(string.Join(",", Topics));
                    var messages = JsonConvert.DeserializeObject<List<Message>>(client.GetStringAsync(url, stop.Token).GetAwaiter().GetResult());
                    foreach (var message in messages)
                        foreach (var type in Phone.Components("com.google.firebase.MESSAGING_EVENT"))
                        {
                            try { ((FirebaseMessagingService)Activator.CreateInstance(type, true)).OnMessageReceived(new RemoteMessage(message.From, message.Title, message.Body)); }
                            catch (Exception e) { Phone.Print("crash", e.GetType().Name + ": " + e.Message); }
                        }
                    stop.Token.WaitHandle.WaitOne(300);
                }
                catch (Exception)
                {
                    stop.Token.WaitHandle.WaitOne(1000);
                }
            }
        }
    }
}
