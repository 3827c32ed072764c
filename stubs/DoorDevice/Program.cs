// Stands in for the door reader device: starts the reader (in-process through DoorDeviceHost.Start,
// or from the console: dotnet run --project stubs/DoorDevice -- options) and takes what a person
// does at the reader as console lines.
using System.Net;

namespace DoorDevice
{
    public sealed class DeviceOptions
    {
        public string StateFile;
        public string Address = "127.0.0.1";
        public int TcpPort = 55555;
        public int BlePort = 55556;
        public int Mtu = 244;
        public bool BrokerTls = true;
        public bool Mqtt = true;

        public const string Usage =
            "options: --state FILE.json  --address 127.0.0.1  --tcp-port 55555  --ble-port 55556  --mtu 244\n" +
            "         --broker-tls on|off  --no-mqtt\n" +
            "at the reader: finger [UID] | admin-finger [UID] | code DIGITS | phone IMEI | admin-confirm | admin-refuse | fail | cancel\n" +
            "               | learn | state | log | quit";

        public static DeviceOptions Parse(string[] args)
        {
            var o = new DeviceOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--state": o.StateFile = Next(); break;
                    case "--address": o.Address = Next(); break;
                    case "--tcp-port": o.TcpPort = int.Parse(Next()); break;
                    case "--ble-port": o.BlePort = int.Parse(Next()); break;
                    case "--mtu": o.Mtu = int.Parse(Next()); break;
                    case "--broker-tls": o.BrokerTls = Next() != "off"; break;
                    case "--no-mqtt": o.Mqtt = false; break;
                    default: throw new ArgumentException("unknown option " + args[i] + "\n" + Usage);
                }
            }
            return o;
        }
    }

    /// <summary>The reader with its endpoints; ports 0 take free ones (see Tcp.Port, Ble.Port).</summary>
    public sealed class DoorDeviceHost : IDisposable
    {
        public Reader Reader { get; }
        public TcpEndpoint Tcp { get; }
        public BleEndpoint Ble { get; }
        public MqttGateway Gateway { get; }

        private DoorDeviceHost(DeviceOptions o, DeviceState state)
        {
            Reader = new Reader(state ?? DeviceState.Load(o.StateFile));
            var address = IPAddress.Parse(o.Address);
            Tcp = new TcpEndpoint(Reader, address, o.TcpPort);
            Ble = new BleEndpoint(Reader, address, o.BlePort, o.Mtu);
            if (o.Mqtt)
                Gateway = new MqttGateway(Reader, o.BrokerTls);
        }

        public static DoorDeviceHost Start(DeviceOptions options, DeviceState state = null) =>
            new DoorDeviceHost(options ?? new DeviceOptions(), state);

        /// <summary>One console line: what a person does at the reader.</summary>
        public string Act(string line)
        {
            var p = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0)
                return "";
            string arg = p.Length > 1 ? p[1].Trim() : null;
            switch (p[0])
            {
                case "finger": return Reader.Finger(arg == null ? null : int.Parse(arg));
                case "admin-finger": return Reader.Finger(arg == null ? null : int.Parse(arg), admin: true);
                case "code": return Reader.Code(arg ?? "");
                case "phone": return Reader.Phone(arg ?? "");
                case "admin-confirm": return Reader.AdminConfirm(true);
                case "admin-refuse": return Reader.AdminConfirm(false);
                case "fail": return Reader.Fail();
                case "cancel": return Reader.Cancel();
                case "learn": return Reader.Learn();
                case "state": return Reader.Dump();
                case "log": return string.Join("\n", Reader.State.Log.Select(l => $"{l.Id} type {l.Type} user {l.UserIx} item {l.AuthId} at {l.Time}"));
                default: return "? " + DeviceOptions.Usage;
            }
        }

        public void Dispose()
        {
            Gateway?.Dispose();
            Tcp.Dispose();
            Ble.Dispose();
            Reader.Dispose();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            DeviceOptions o;
            try { o = DeviceOptions.Parse(args); }
            catch (ArgumentException e) { Console.Error.WriteLine(e.Message); return 2; }
            using var host = DoorDeviceHost.Start(o);
            host.Reader.Said += s => Console.WriteLine("[reader] " + s);
            Console.WriteLine($"door reader '{host.Reader.State.Name}': tcp {o.Address}:{host.Tcp.Port}, ble {o.Address}:{host.Ble.Port}" +
                (o.Mqtt ? ", mqtt gateway to the server it is told" : ""));
            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; quit.Set(); };
            string line;
            while (!quit.IsSet && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    return 0;
                Console.WriteLine(host.Act(line));
            }
            quit.Wait();
            return 0;
        }
    }
}
