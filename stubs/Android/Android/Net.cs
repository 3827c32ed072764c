// Stand-in for Android.Net and Android.Net.Wifi: the phone's Wi-Fi radio as Android.StandIn.Phone describes it (the
// networks it sees, their passphrases, the one it is joined to). A network request for a network in range that takes
// the passphrase given is granted and its SocketFactory opens real sockets; scans and connection changes are broadcast
// as Android does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms.Platform.Android;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }

    public enum TransportType { Cellular = 0, Wifi = 1, Bluetooth = 2, Ethernet = 3 }

    public enum NetCapability { Internet = 12 }

    public abstract class NetworkSpecifier : Java.Lang.Object
    {
    }

    public class NetworkRequest : Java.Lang.Object
    {
        public NetworkSpecifier Specifier { get; private set; }
        public List<TransportType> Transports { get; } = new List<TransportType>();

        public class Builder : Java.Lang.Object
        {
            readonly NetworkRequest request = new NetworkRequest();

            public Builder AddTransportType(TransportType transportType)
            {
                request.Transports.Add(transportType);
                return this;
            }

            /// <summary>
            /// Ignores the capability in this stub, whereas Android removes it from the
            /// capabilities that the requested network must have.
            /// </summary>
            public Builder RemoveCapability(NetCapability capability) => this;

            public Builder SetNetworkSpecifier(NetworkSpecifier networkSpecifier)
            {
                request.Specifier = networkSpecifier;
                return this;
            }

            public NetworkRequest Build() => request;
        }
    }

    public class Network : Java.Lang.Object
    {
        public Javax.Net.SocketFactory SocketFactory { get; } = new Javax.Net.SocketFactory();
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        readonly List<NetworkCallback> callbacks = new List<NetworkCallback>();

        /// <summary>Asks for a network; Android's "connect to device" dialog is answered with the network asked for
        /// when the phone sees it and the network takes the passphrase given, else cancelled. The callback runs off the UI thread, as on Android.</summary>
        public void RequestNetwork(NetworkRequest request, NetworkCallback networkCallback)
        {
            lock (callbacks)
                callbacks.Add(networkCallback);
            var specifier = request.Specifier as Android.Net.Wifi.WifiNetworkSpecifier;
            var ssid = specifier?.Ssid;
            Task.Run(() =>
            {
                if (ssid != null && Phone.WifiEnabled && Phone.WifiNetworks.Contains(ssid) && Android.Net.Wifi.WifiManager.Admits(ssid, specifier.Wpa2Passphrase))
                    networkCallback.OnAvailable(new Network());
                else
                    networkCallback.OnUnavailable();
            });
        }

        public void UnregisterNetworkCallback(NetworkCallback networkCallback)
        {
            lock (callbacks)
                if (!callbacks.Remove(networkCallback))
                    throw new Java.Lang.IllegalArgumentException("NetworkCallback was not registered");
        }

        public class NetworkCallback : Java.Lang.Object
        {
            public virtual void OnAvailable(Network network) { }
            public virtual void OnUnavailable() { }
        }
    }

    public class NetworkInfo : Java.Lang.Object, IParcelable
    {
        public enum DetailedState { Idle, Scanning, Connecting, Authenticating, ObtainingIpaddr, Connected, Suspended, Disconnecting, Disconnected, Failed }

        readonly DetailedState state;

        public NetworkInfo(DetailedState state) => this.state = state;

        public bool IsConnected => state == DetailedState.Connected;

        public DetailedState GetDetailedState() => state;
    }

    public class DhcpInfo : Java.Lang.Object
    {
        public int ServerAddress { get; set; }
    }
}

namespace Android.Net.Wifi
{
    public enum SupplicantState { Disconnected, Scanning, Associating, Associated, Completed }

    public enum KeyManagementType { None = 0, WpaPsk = 1 }

    public enum ProtocolType { Wpa = 0, Rsn = 1 }

    public enum WifiStatus { Current = 0, Disabled = 1, Enabled = 2 }

    public class ScanResult : Java.Lang.Object
    {
        public string Ssid { get; set; }
    }

    public class WifiInfo : Java.Lang.Object
    {
        public string SSID { get; set; }
        public SupplicantState SupplicantState { get; set; }
        public int IpAddress { get; set; }

        public static NetworkInfo.DetailedState GetDetailedStateOf(SupplicantState suppState) =>
            suppState == SupplicantState.Completed ? NetworkInfo.DetailedState.Connected
            : suppState == SupplicantState.Disconnected ? NetworkInfo.DetailedState.Disconnected
            : NetworkInfo.DetailedState.Connecting;
    }

    public class WifiConfiguration : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
        public Java.Util.BitSet AllowedKeyManagement { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedProtocols { get; } = new Java.Util.BitSet();
        public int Priority { get; set; }
        public WifiStatus StatusField { get; set; }
        public int NetworkId { get; set; } = -1;
    }

    public class WifiNetworkSpecifier : NetworkSpecifier
    {
        public string Ssid { get; private set; }
        public string Wpa2Passphrase { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly WifiNetworkSpecifier specifier = new WifiNetworkSpecifier();

            public Builder SetSsid(string ssid)
            {
                specifier.Ssid = ssid;
                return this;
            }

            public Builder SetWpa2Passphrase(string passphrase)
            {
                specifier.Wpa2Passphrase = passphrase;
                return this;
            }

            public WifiNetworkSpecifier Build() => specifier;
        }
    }

    public class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";
        public const string NetworkStateChangedAction = "android.net.wifi.STATE_CHANGE";
        public const string SupplicantStateChangedAction = "android.net.wifi.supplicant.STATE_CHANGE";
        public const string ExtraNetworkInfo = "networkInfo";

        static readonly List<WifiConfiguration> configured = new List<WifiConfiguration>();
        static int nextNetworkId;

        public bool IsWifiEnabled => Phone.WifiEnabled;

        /// <summary>From Android 10 (Q) apps may no longer switch Wi-Fi: nothing happens and false comes back.</summary>
        public bool SetWifiEnabled(bool enabled)
        {
            if (Phone.SdkInt >= 29)
                return false;
            Phone.WifiEnabled = enabled;
            return true;
        }

        /// <summary>Starts a scan; its results are broadcast on the UI thread.</summary>
        public bool StartScan()
        {
            // Every scan asked for while Wi-Fi is on is accepted here, whereas Android may refuse
            // frequent scans and return false.
            if (!Phone.WifiEnabled)
                return false;
            Headless.Loop.Post(_ => Phone.SendBroadcast(new Intent(ScanResultsAvailableAction)), null);
            return true;
        }

        public IList<ScanResult> ScanResults =>
            Phone.WifiEnabled ? Phone.WifiNetworks.Select(s => new ScanResult { Ssid = s }).ToList() : new List<ScanResult>();

        public WifiInfo ConnectionInfo => Phone.ConnectedSsid == null
            ? new WifiInfo { SSID = "<unknown ssid>", SupplicantState = SupplicantState.Disconnected }
            : new WifiInfo { SSID = "\"" + Phone.ConnectedSsid + "\"", SupplicantState = SupplicantState.Completed, IpAddress = Address("192.168.4.2") };

        public DhcpInfo DhcpInfo => new DhcpInfo { ServerAddress = Phone.ConnectedSsid == null || Phone.DhcpServer == null ? 0 : Address(Phone.DhcpServer) };

        /// <summary>
        /// Lists every added config whatever Phone.SdkInt says, whereas on Android an app targeting
        /// Android 10 or later gets an empty list.
        /// </summary>
        public IList<WifiConfiguration> ConfiguredNetworks => configured.ToList();

        /// <summary>
        /// Ids count up from zero and every config is accepted whatever Phone.SdkInt says, whereas
        /// on Android an app targeting Android 10 or later always gets -1 here.
        /// </summary>
        public int AddNetwork(WifiConfiguration config)
        {
            config.NetworkId = nextNetworkId++;
            configured.Add(config);
            return config.NetworkId;
        }

        public bool RemoveNetwork(int netId) => configured.RemoveAll(c => c.NetworkId == netId) > 0;

        /// <summary>
        /// Always succeeds here, whereas on Android an app targeting Android 10 or later gets false
        /// and stays connected.
        /// </summary>
        public bool Disconnect()
        {
            Phone.ConnectedSsid = null;
            Changed(NetworkInfo.DetailedState.Disconnected);
            return true;
        }

        /// <summary>Joins a configured network when the phone sees it and the network takes its key.</summary>
        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            var config = configured.FirstOrDefault(c => c.NetworkId == netId);
            if (config == null)
                return false;
            var ssid = config.Ssid.Trim('"');
            if (attemptConnect && Phone.WifiEnabled && Phone.WifiNetworks.Contains(ssid) && Admits(ssid, config.PreSharedKey?.Trim('"')))
            {
                Phone.ConnectedSsid = ssid;
                Changed(NetworkInfo.DetailedState.Connected);
            }
            return true;
        }

        /// <summary>Whether the network takes the passphrase: a secured one only its own, an open one any.</summary>
        internal static bool Admits(string ssid, string passphrase) =>
            !Phone.WifiPassphrases.TryGetValue(ssid, out var held) || held() == passphrase;

        static void Changed(NetworkInfo.DetailedState state) => Headless.Loop.Post(_ =>
        {
            Phone.SendBroadcast(new Intent(NetworkStateChangedAction).PutExtra(ExtraNetworkInfo, new NetworkInfo(state)));
            Phone.SendBroadcast(new Intent(SupplicantStateChangedAction));
        }, null);

        // Android's int form of an IPv4 address: first byte lowest.
        static int Address(string ip) => BitConverter.ToInt32(IPAddress.Parse(ip).GetAddressBytes(), 0);
    }
}
