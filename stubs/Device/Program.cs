// Starts the app on the stand-in device, with the statistics stand-in on this machine, and reads
// typed commands. Options: --data DIR (the device's data folder; also FOURTWELVE_DEVICE_DATA),
// --stats-interval N, --stats-msg-id N and --stats-msg TEXT (the statistics server's reply).
using System;
using System.IO;
using System.Reflection;

namespace StandIn.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataDir = Environment.GetEnvironmentVariable("FOURTWELVE_DEVICE_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fourtwelve-device");
            int interval = 3, msgId = 0;
            string msg = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": dataDir = args[i + 1]; break;
                    case "--stats-interval": interval = int.Parse(args[i + 1]); break;
                    case "--stats-msg-id": msgId = int.Parse(args[i + 1]); break;
                    case "--stats-msg": msg = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine($"unknown option {args[i]}");
                        return 2;
                }
            }

            using var statistics = new StatisticsServer(interval, msgId, msg);
            if (Environment.GetEnvironmentVariable("FOURTWELVE_STATISTICS_URL") == null)
            {
                Environment.SetEnvironmentVariable("FOURTWELVE_STATISTICS_URL", statistics.Url);
            }

            var device = new StandInDevice(Assembly.Load("FourTwelve2.Droid"), dataDir);
            Console.WriteLine($"stand-in device, data in {dataDir}; commands: {StandInDevice.Help}");
            Console.Write(device.Launch());
            bool echo = Console.IsInputRedirected;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (echo)
                {
                    Console.WriteLine($"> {line}");
                }
                if (line.Trim() == "quit")
                {
                    Host.Sleep();
                    Console.Write(string.Concat(Host.TakeLog().ConvertAll(l => $"  * {l}\n")));
                    break;
                }
                Console.Write(device.Do(line));
            }
            return 0;
        }
    }
}
