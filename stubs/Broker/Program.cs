// Console entry of the broker stand-in (MQTT broker + admin HTTP API): `dotnet run --project stubs/Broker -- <options>`.
using System;
using System.Threading.Tasks;

namespace Broker
{
    /// <summary>
    /// Reads flag and value pairs into BrokerOptions over the default ports 8883 and 18083, and
    /// ends with usage and exit code 2 on any unknown flag. It then starts the server, prints its
    /// endpoints, credentials and CA file, and waits for Ctrl+C or process exit.
    /// </summary>
    public static class Program
    {
        const string Usage = "options: --mqtt-port N (8883) --api-port N (18083) --certs DIR --api-key KEY --api-secret SECRET (0 = free port)";

        public static async Task<int> Main(string[] args)
        {
            var options = new BrokerOptions { MqttPort = 8883, ApiPort = 18083, TrustCa = false, Log = Console.WriteLine };
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value for " + args[i]);
                switch (args[i])
                {
                    case "--mqtt-port": options.MqttPort = int.Parse(Next()); break;
                    case "--api-port": options.ApiPort = int.Parse(Next()); break;
                    case "--certs": options.CertFolder = Next(); break;
                    case "--api-key": options.ApiKey = Next(); break;
                    case "--api-secret": options.ApiSecret = Next(); break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            await using var broker = await BrokerServer.StartAsync(options);
            Console.WriteLine("MQTT (TLS)  127.0.0.1:" + broker.MqttPort);
            Console.WriteLine("admin API   " + broker.ApiBaseUrl + "  (Basic " + broker.ApiKey + ":" + broker.ApiSecret + ")");
            Console.WriteLine("CA          " + broker.CaFile + "  (clients: SSL_CERT_FILE=" + broker.CaFile + ")");

            var stop = new TaskCompletionSource();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.TrySetResult(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.TrySetResult();
            await stop.Task;
            return 0;
        }
    }
}
