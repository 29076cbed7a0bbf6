/*
 * Test helper: one run of the app as the program joins it. It starts the replacement service on
 * a free port of 127.0.0.1 with the world of stubs/Server (changed as a test asks), boots the
 * phone stand-in with a fresh data folder pointing at it, and starts MainActivity. It records
 * what the phone prints and waits for what a test expects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Device;
using Newtonsoft.Json.Linq;
using ObmeVio.Droid;
using ObmeVio.Views;
using StandIn;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObmeVio.Tests
{
    public sealed class Session : IDisposable
    {
        public const string Account = "parent@mail.example";
        static readonly Recorder output = new Recorder();
        readonly int firstLine;

        static Session() => Console.SetOut(output);

        public Session(bool loggedIn = false, Action<JObject> world = null, bool start = true)
        {
            var json = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "world.json")));
            world?.Invoke(json);
            DataFolder = Path.Combine(Path.GetTempPath(), "obmevio-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, "world.json"), json.ToString());
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new Server.Service(Path.Combine(DataFolder, "world.json"), port);
            Server.Start();

            BusCode.message = null;
            Page1.Flag = false;
            Phone.Settings = new PhoneSettings { GoogleAccount = Account, DataFolder = DataFolder, PushRelay = Server.PushRelay };
            Phone.StoreProperty("ServiceURL", Server.ServiceUrl);
            while (Phone.AlertAnswers.TryDequeue(out _)) { }
            firstLine = output.Count;
            if (start)
                Start();
            if (loggedIn)
                LogIn();
        }

        public Server.Service Server { get; }
        public string DataFolder { get; }

        public void Start() => Phone.Start(typeof(MainActivity));

        public void Restart()
        {
            Phone.Stop();
            Start();
        }

        /// <summary>
        /// Logs in on the bus-code page (the done key on the password sends it) and waits for the
        /// student list.
        /// </summary>
        public void LogIn(string code = "NV1001", string password = "4821")
        {
            var welcome = Shown<Welcome>();
            Phone.Run(() => welcome.Navigation.PushAsync(new BusCode()));
            Shown<BusCode>();
            User.Type("TXT_BusCode", code);
            User.Type("TXT_Password", password);
            Until(() => User.Find<ListView>("studentListView").ItemsSource?.Cast<object>().Any() == true);
        }

        /// <summary>Posts to the service as the app does and gives its answer.</summary>
        public string Post(string operation, object body)
        {
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return new HttpClient().PostAsync(Server.ServiceUrl + operation, content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Links another child to the account, as the add-student popup does.</summary>
        public void Link(string code, string password) => Post("AddNewStudent", new { BusCode = code, Password = password, AccountEmail = Account });

        public object Property(string key) => Phone.Run(() => Xamarin.Forms.Application.Current.Properties.TryGetValue(key, out var v) ? v : null);

        /// <summary>Waits until a page of that type is on the screen.</summary>
        public T Shown<T>() where T : Page
        {
            T page = null;
            Until(() => (page = Phone.Run(() => Phone.Window.VisiblePages.OfType<T>().FirstOrDefault())) != null);
            return page;
        }

        public string Screen => User.Screen();

        /// <summary>Waits until a page on the screen shows the text.</summary>
        public void Shows(string text, int seconds = 15) => Until(() => Phone.Window.VisiblePages.Any(p => Window.Describe(p).Contains(text)), seconds);

        public IEnumerable<string> Lines => output.Since(firstLine);

        /// <summary>Waits for a printed line that holds the text, and gives it.</summary>
        public string Line(string text, int seconds = 15)
        {
            string line = null;
            Until(() => (line = Lines.FirstOrDefault(l => l.Contains(text))) != null, seconds);
            return line;
        }

        public void Until(Func<bool> condition, int seconds = 15)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Holds(condition))
            {
                if (DateTime.UtcNow > end)
                    Assert.Fail("Timed out. The phone printed:\n" + string.Join("\n", Lines.TakeLast(40)));
                Thread.Sleep(100);
            }
        }

        static bool Holds(Func<bool> condition)
        {
            try { return Phone.Run(condition); }
            catch (InvalidOperationException) { return false; }
        }

        public void Dispose()
        {
            Phone.Stop();
            Server.Stop();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
            Assert.DoesNotContain(Lines, l => l.StartsWith("[crash]"));
        }

        sealed class Recorder : TextWriter
        {
            readonly List<string> lines = new List<string>();
            readonly StringBuilder current = new StringBuilder();

            public override Encoding Encoding => Encoding.UTF8;

            public int Count { get { lock (lines) return lines.Count; } }

            public IEnumerable<string> Since(int first) { lock (lines) return lines.Skip(first).ToList(); }

            public override void Write(char value)
            {
                lock (lines)
                {
                    if (value == '\n')
                    {
                        lines.Add(current.ToString());
                        current.Clear();
                    }
                    else if (value != '\r')
                        current.Append(value);
                }
            }
        }
    }
}
