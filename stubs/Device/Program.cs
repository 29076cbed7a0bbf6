/*
 * The example that does the phone's part (stubs/Device): boots the phone stand-in, creates
 * MainActivity and calls OnCreate, then takes the user's actions from stdin, one a line, until it
 * ends:
 *   tap NAME | type NAME TEXT | row NAME INDEX | marker TITLE | info | back | sms FROM TEXT | wait SECONDS
 * NAME is an x:Name, a shown text, or the name of the handler a view calls. Options (or the
 * environment): --account (OBMEVIO_GOOGLE_ACCOUNT), --data (OBMEVIO_DATA), --relay
 * (OBMEVIO_PUSH_RELAY), --service (OBMEVIO_SERVICE_URL, default the replacement service on
 * 127.0.0.1:8085; stored as the app's "ServiceURL" before the app starts).
 */
using System;
using System.Threading;
using StandIn;

namespace Device
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string service = Environment.GetEnvironmentVariable("OBMEVIO_SERVICE_URL") ?? "http://127.0.0.1:8085/Service1.svc/";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--account": Phone.Settings.GoogleAccount = args[i + 1]; break;
                    case "--data": Phone.Settings.DataFolder = args[i + 1]; break;
                    case "--relay": Phone.Settings.PushRelay = args[i + 1]; break;
                    case "--service": service = args[i + 1]; break;
                }
            }
            Phone.StoreProperty("ServiceURL", service);

            Phone.Start(typeof(ObmeVio.Droid.MainActivity));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    switch (words[0])
                    {
                        case "tap": User.Tap(Rest(words, 1)); break;
                        case "type": User.Type(words[1], words.Length > 2 ? words[2] : ""); break;
                        case "row": User.Row(words[1], int.Parse(words[2])); break;
                        case "marker": User.Marker(Rest(words, 1)); break;
                        case "info": User.InfoWindow(); break;
                        case "back": User.Back(); break;
                        case "sms": Sms(line.Trim().Substring(3).Trim()); break;
                        case "wait":
                            Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)));
                            Phone.Print("screen", User.Screen());
                            break;
                        default: Console.WriteLine("? tap NAME | type NAME TEXT | row NAME INDEX | marker TITLE | info | back | sms FROM TEXT | wait SECONDS"); break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
            }
            Phone.Stop();
        }

        /// <summary>sms FROM TEXT, or sms "FROM WITH SPACES" TEXT.</summary>
        static void Sms(string rest)
        {
            int end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
            if (end < 0)
                end = rest.Length;
            Phone.ReceiveSms(rest.Substring(0, end).Trim('"'), rest.Substring(Math.Min(rest.Length, end + 1)).Trim());
        }

        static string Rest(string[] words, int from) => string.Join(" ", words, from, words.Length - from);
    }
}
