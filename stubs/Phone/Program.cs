// Stand-in for the phone, from the console: dotnet run --project stubs/Phone [-- --script FILE] [options]. It starts the
// app and prints the screen, then takes one action a line from the script or standard input and prints the screen after.
using System;
using System.IO;

namespace PhoneStandIn
{
    public static class Program
    {
        // Synchronous: the calling thread becomes the app's UI thread and pumps its loop.
        public static int Main(string[] args)
        {
            var o = new PhoneOptions { ReaderSaid = s => Console.WriteLine("[reader] " + s) };
            string script = null;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                    switch (args[i])
                    {
                        case "--script": script = Next(); break;
                        case "--reader-tcp": o.ReaderTcp = Next(); break;
                        case "--reader-ble": o.ReaderBle = Next(); break;
                        case "--reader-state": o.ReaderState = Next(); break;
                        case "--no-reader": o.NoReader = true; break;
                        case "--broker": o.Broker = Next(); break;
                        case "--broker-api": o.BrokerApi = Next(); break;
                        case "--broker-api-key": o.BrokerApiKey = Next(); break;
                        case "--broker-api-secret": o.BrokerApiSecret = Next(); break;
                        case "--broker-ca": o.BrokerCa = Next(); break;
                        case "--no-broker": o.NoBroker = true; break;
                        default: throw new ArgumentException("unknown option " + args[i]);
                    }
                }
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message + "\n" + PhoneOptions.Usage);
                return 2;
            }
            PhoneSession started;
            try
            {
                started = PhoneSession.Start(o);
            }
            catch (InvalidOperationException e)
            {
                Console.Error.WriteLine("the app does not start: " + e.Message);
                return 1;
            }
            using var phone = started;
            if (phone.Reader != null)
                Console.WriteLine($"door reader '{phone.Reader.Reader.State.Name}': tcp 127.0.0.1:{phone.Reader.Tcp.Port}, ble 127.0.0.1:{phone.Reader.Ble.Port}");
            if (phone.Broker != null)
                Console.WriteLine($"broker: mqtt 127.0.0.1:{phone.Broker.MqttPort}, api {phone.Broker.ApiBaseUrl}");
            Console.Write(phone.Screen());
            using var input = script == null ? Console.In : new StreamReader(script);
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                if (script != null && line.Trim().Length > 0)
                    Console.WriteLine("> " + line);
                try
                {
                    Console.Write(phone.Do(line));
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("? " + e.Message);
                }
                catch (Exception e)
                {
                    // Thrown by the app's own handler: on the phone the app would stop here.
                    Console.WriteLine("error: " + e);
                }
            }
            return 0;
        }
    }
}
