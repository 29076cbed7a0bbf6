/*
 * Starts the replacement web service (stubs/Server) on 127.0.0.1:
 *   dotnet run --project stubs/Server [-- --port 8085] [--data world.json]
 * The port may also come from OBMEVIO_SERVICE_PORT. Runs until stopped.
 */
using System;
using System.IO;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("OBMEVIO_SERVICE_PORT") ?? "8085");
            string data = Path.Combine(AppContext.BaseDirectory, "world.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--data")
                    data = args[i + 1];
            }
            var service = new Service(data, port);
            service.Start();
            Console.WriteLine("Service on " + service.ServiceUrl + ", push relay on " + service.PushRelay);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
