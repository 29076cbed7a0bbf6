/*
 * The phone stand-in's own part (stubs/Android): the phone's settings, its main loop, the
 * headless Xamarin.Forms platform that Forms.Init installs, the system services, broadcasts and
 * services, incoming SMS and the push client. Everything the phone shows is printed as
 * "[kind] text". The phone's settings come from the environment (OBMEVIO_GOOGLE_ACCOUNT,
 * OBMEVIO_DATA, OBMEVIO_PUSH_RELAY) or are set by the program that starts the phone.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XApplication = Xamarin.Forms.Application;

namespace StandIn
{
    public class PhoneSettings
    {
        public string GoogleAccount { get; set; } = Environment.GetEnvironmentVariable("OBMEVIO_GOOGLE_ACCOUNT") ?? "parent@mail.example";
        public string DataFolder { get; set; } = Environment.GetEnvironmentVariable("OBMEVIO_DATA") ?? Path.Combine(Path.GetTempPath(), "obmevio-phone");
        public string PushRelay { get; set; } = Environment.GetEnvironmentVariable("OBMEVIO_PUSH_RELAY") ?? "http://127.0.0.1:8085/push/";
    }

    public static class Phone
    {
        public const string PackageName = "com.obmevio.safebus";

        public static PhoneSettings Settings { get; set; } = new PhoneSettings();
        public static System.Diagnostics.Stopwatch Uptime { get; private set; } = System.Diagnostics.Stopwatch.StartNew();
        public static Activity Activity { get; private set; }
        public static Window Window { get; private set; }
        public static PushClient Push { get; private set; }

        /// <summary>What the next alerts answer (true: the accept button); empty: accept where there is one.</summary>
        public static ConcurrentQueue<bool> AlertAnswers { get; } = new ConcurrentQueue<bool>();

        internal static Context AppContext => Activity;

        static MainLoop loop;
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public static void Print(string kind, string text) => Console.WriteLine("[" + kind + "] " + text);

        /// <summary>Boots the phone and starts the activity on its main loop.</summary>
        public static void Start(Type activityType)
        {
            Stop();
            Uptime = System.Diagnostics.Stopwatch.StartNew();
            loop = new MainLoop();
            Window = new Window();
            Push = new PushClient();
            Run(() =>
            {
                Activity = (Activity)Activator.CreateInstance(activityType);
                Activity.OnCreate(null);
            });
        }

        /// <summary>The app goes to sleep (it saves its Properties) and the phone is switched off.</summary>
        public static void Stop()
        {
            if (loop == null)
                return;
            try { Run(() => XApplication.Current?.SendSleep()); } catch (Exception) { }
            Push.Stop();
            Window.Close();
            lock (services)
            {
                (services.GetValueOrDefault(Context.AlarmService) as AlarmManager)?.CancelAll();
                services.Clear();
            }
            PendingIntent.Forget();
            loop.Stop();
            loop = null;
        }

        public static bool IsMainThread => loop != null && loop.IsLoopThread;

        public static void Post(Action action) => loop?.Post(action);

        public static T Run<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Run(Action action) => Run(() => { action(); return 0; });

        /// <summary>Stores a value in the app's Properties file before the app starts.</summary>
        public static void StoreProperty(string key, object value)
        {
            var file = new PropertiesFile();
            var properties = file.DeserializePropertiesAsync().Result;
            properties[key] = value;
            file.SerializePropertiesAsync(properties);
        }

        internal static void InitForms()
        {
            Device.PlatformServices = new Platform();
            Device.Info = new ScreenInfo();
            DependencyService.Register<IDeserializer, PropertiesFile>();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        internal static Java.Lang.Object SystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = name == Context.AlarmService ? new AlarmManager()
                        : name == Context.NotificationService ? new NotificationManager()
                        : name == Context.LayoutInflaterService ? new Android.Views.LayoutInflater()
                        : (Java.Lang.Object)null;
                    services[name] = service;
                }
                return service;
            }
        }

        internal static void StartService(Context context, Intent intent)
        {
            Post(() =>
            {
                // A new service object is made, and OnCreate runs, on every start, and the start
                // id is always 1; Android instead reuses a running service, calls OnCreate only
                // once, and counts start ids up.
                var service = (Service)Activator.CreateInstance(intent.Component);
                Print("service", intent.Component.Name + " started");
                service.OnCreate();
                service.OnStartCommand(intent, 0, 1);
            });
        }

        /// <summary>
        /// Only prints the target; no activity is created or started, as Android would do.
        /// </summary>
        internal static void StartActivity(Intent intent) => Print("open", intent.Data?.ToString() ?? intent.Component?.Name);

        /// <summary>A pending intent fires: a broadcast reaches its receiver on the main loop.</summary>
        internal static void Deliver(PendingIntent pending)
        {
            var intent = pending.Intent;
            if (!pending.IsBroadcast || intent.Component == null || !typeof(BroadcastReceiver).IsAssignableFrom(intent.Component))
                return;
            Post(() => Receive((BroadcastReceiver)Activator.CreateInstance(intent.Component), intent));
        }

        static void Receive(BroadcastReceiver receiver, Intent intent)
        {
            var extras = string.Join(" ", intent.Extras.Items.Where(i => i.Value?.Value is string).Select(i => i.Key + "=" + i.Value));
            Print("broadcast", receiver.GetType().Name + (intent.Action != null ? " " + intent.Action : "") + (extras.Length > 0 ? " " + extras : ""));
            receiver.OnReceive(AppContext, intent);
        }

        /// <summary>An SMS arrives: every receiver whose intent filter asks for it gets it, the highest priority first.</summary>
        public static void ReceiveSms(string from, string text)
        {
            const string action = "android.provider.Telephony.SMS_RECEIVED";
            Post(() =>
            {
                foreach (var type in Components(action).Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)).OrderByDescending(t => Filter(t, action).Priority))
                {
                    var intent = new Intent(action);
                    intent.Extras.Put("pdus", new Java.Lang.Object(new Java.Lang.Object[] { Android.Telephony.SmsMessage.ToPdu(from, text) }));
                    Receive((BroadcastReceiver)Activator.CreateInstance(type), intent);
                }
            });
        }

        static IntentFilterAttribute Filter(Type type, string action) => type.GetCustomAttributes<IntentFilterAttribute>().First(f => f.Actions.Contains(action));

        /// <summary>The app's classes whose intent filter names the action.</summary>
        internal static IEnumerable<Type> Components(string action) =>
            AppAssemblies().SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));

        static IEnumerable<Assembly> AppAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Phone).Assembly.GetName().Name));

        static Type ResourceClass(string kind) => AppAssemblies().Select(a => a.GetTypes().FirstOrDefault(t => t.FullName.EndsWith(".Resource+" + kind))).FirstOrDefault(t => t != null);

        /// <summary>The name of a resource id of the app's generated Resource class.</summary>
        public static string ResourceName(string kind, int id) =>
            ResourceClass(kind)?.GetFields().FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name ?? id.ToString();

        public static int ResourceId(string kind, string name) => (int)ResourceClass(kind).GetField(name).GetValue(null);

        /// <summary>Runs every action posted to it on one thread, the phone's main thread.</summary>
        sealed class MainLoop : SynchronizationContext
        {
            readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            readonly Thread thread;

            public MainLoop()
            {
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }

            public bool IsLoopThread => Thread.CurrentThread == thread;

            void Loop()
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Print("crash", e.GetType().Name + ": " + e.Message); }
                }
            }

            public void Post(Action action)
            {
                try { queue.Add(action); }
                catch (InvalidOperationException) { }
            }

            public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public void Stop() => queue.CompleteAdding();
        }

        sealed class Platform : IPlatformServices
        {
            public bool IsInvokeRequired => !IsMainThread;
            /// <summary>
            /// Always light, whereas the Android platform reads the theme the system asks for.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Post(action);
            public Ticker CreateTicker() => new FrameTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// Throws in this stub, where Xamarin.Forms on Android gives the app's isolated
            /// storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// Prints the address instead of opening it in another app, as Android would.
            /// </summary>
            public void OpenUriAction(Uri uri) => Print("open", uri.OriginalString);
            public void QuitApplication() => Print("activity", "quit");

            /// <summary>
            /// Gives fixed sizes whatever the element type or useOldSizes, both of which the
            /// Android platform takes into account.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: case NamedSize.Caption: return 12;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: case NamedSize.Title: return 22;
                    case NamedSize.Header: return 24;
                    case NamedSize.Subtitle: return 18;
                    default: return 14;
                }
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Post(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Width is 8 per character of a Label, Button or Entry text, with at least 40, and
                // height is 40, each capped by its constraint; for example, a 10-character label
                // gives 80 by 40. The real renderers measure the native view instead.
                var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
                var size = new Size(Math.Min(widthConstraint, Math.Max(40, text.Length * 8)), Math.Min(heightConstraint, 40));
                return new SizeRequest(size, size);
            }
        }

        /// <summary>Animation frames every 16 ms on the main loop, so animations finish.</summary>
        sealed class FrameTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => Post(() => SendSignals(-1)), null, 0, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        sealed class ScreenInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary, so none of the system styles that the Android platform supplies
            /// are defined here.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application.Properties in a file of the phone's data folder; each value keeps its type.</summary>
        sealed class PropertiesFile : IDeserializer
        {
            static string FilePath => Path.Combine(Settings.DataFolder, "properties.json");

            class Entry
            {
                public string Key, Type, Value;
            }

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> properties = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var e in JsonConvert.DeserializeObject<List<Entry>>(File.ReadAllText(FilePath)))
                        properties[e.Key] = e.Type == null ? null : Convert.ChangeType(e.Value, System.Type.GetType(e.Type), CultureInfo.InvariantCulture);
                return Task.FromResult(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                // Each value is stored as invariant-culture text along with its type's full name,
                // and is read back with Convert.ChangeType; a null value gets no type and comes
                // back as null. Xamarin.Forms instead writes Properties with
                // DataContractSerializer to isolated storage.
                var entries = properties.Select(p => new Entry { Key = p.Key, Type = p.Value?.GetType().FullName, Value = Convert.ToString(p.Value, CultureInfo.InvariantCulture) }).ToList();
                Directory.CreateDirectory(Settings.DataFolder);
                lock (typeof(PropertiesFile))
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(entries, Formatting.Indented));
                return Task.CompletedTask;
            }
        }
    }
}
