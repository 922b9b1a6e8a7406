// Stands in for the school app's API host: starts ApiServer from the command line and runs until killed.
using System;
using System.Globalization;
using System.Threading;

namespace ServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5081;
            double lifetime = 3600;
            string data = null, version = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--token-lifetime": lifetime = double.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                    case "--data": data = args[i + 1]; break;
                    case "--version": version = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return;
                }
            }

            var server = ApiServer.Start(port, data, lifetime);
            if (version != null) server.Version = version;
            Console.WriteLine("API server stand-in listening on " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
