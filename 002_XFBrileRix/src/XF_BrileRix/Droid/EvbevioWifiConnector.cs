using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using XF_BrileRix.Common;

namespace XF_BrileRix.Droid
{
    public partial class EvbevioWifiConnector : IReaderDataConnector
    {
        /// <summary>
        /// Pause in milliseconds at the top of every loop pass, and again before a reconnect
        /// attempt when no socket exists.
        /// </summary>
        private const int shortDelayMs = 5;
        /// <summary>
        /// Seconds without sent or received data after which checkPingRequired asks the reader for
        /// its date and time; it is also used to backdate lastDataReceived at start so the very
        /// first pass already qualifies.
        /// </summary>
        private const int pingThresholdSeconds = 15;
        /// <summary>
        /// Wait in milliseconds after a caught exception in the loops, so a lasting error does not
        /// make the loop spin at full speed.
        /// </summary>
        private const int errorDelayMs = 500;
        /// <summary>
        /// Staleness limit for lastMessageDT, used by the loops to stop and by GetWifiState to
        /// report ReaderNotFound; because the test is "(int)seconds &gt; 60", a gap of exactly 60 s
        /// still counts as fresh and 61 s does not.
        /// </summary>
        private const int noDataTimeoutSeconds = 60;

        /// <summary>
        /// Messages the loop sends; entries with active == true are still pending and inactive ones
        /// are dropped at the start of the next pass, always under a lock on this list.
        /// </summary>
        private List<EvbevioProtokolMsg> msgQueue;
        /// <summary>
        /// Inbox filled by addMsg2MessengerList from the MessagingCenter sender's thread; posting
        /// only takes this list's lock, and MoveCompleteListToScanList later hands the entries over
        /// to the queue.
        /// </summary>
        private List<EvbevioProtokolMsg> msgDone;

        /// <summary>
        /// Static guard raised while a WiFi connection attempt runs; ConnectWifi, connect2Network
        /// and connectWifiWithPasswordUI return at once while it is set. On Android Q and later it
        /// stays raised from RequestNetwork until a network callback or an error path clears it,
        /// and the loop sends nothing meanwhile.
        /// </summary>
        private static bool wifiNetworkProcessInProgress;

        /// <summary>
        /// Reader device that WiFi Connector should connect to.
        /// </summary>
        private static BrilerixDoorDevice? connectorTargetReader;

        /// <summary>
        /// Cancellation token to stop the running task.
        /// </summary>
        private CancellationToken cancellationToken;

        /// <summary>
        /// One receiver instance registered for three intent actions; a single UnregisterReceiver
        /// call in UnSubscribeAll removes all three registrations.
        /// </summary>
        private WifiScanReceiver? networkStatusReceiver;

        /// <summary>
        /// Static so that the nested WifiScanReceiver and the static GetCurrentSsidOfDevice can
        /// reach it; it is fetched again on every InitializeConnector.
        /// </summary>
        private static WifiManager? wifiManager;

        /// <summary>
        /// Last SSID seen by WifiScanReceiver, or the SSID read before a pre-Q connection attempt.
        /// </summary>
        private static string? connectedSsid = "";

        /// <summary>
        /// Network id returned by WifiManager.AddNetwork on the pre-Q path and passed straight to
        /// EnableNetwork.
        /// </summary>
        private int oldNetId;
        /// <summary>
        /// Time of the last sign of life from the reader: set on socket connect, on each loop pass
        /// while the state is SocketConnected and the socket is bound, and when bytes arrive;
        /// compared against noDataTimeoutSeconds.
        /// </summary>
        private DateTime lastMessageDT;

        /// <summary>
        /// Created only from Android Q on, in InitializeConnector; on older versions it stays null,
        /// so ReleaseNetworkRequest does nothing there.
        /// </summary>
        private WifiNetworkCallback? networkCallBack = null;

        /// <summary>
        /// Fetched on each connect2Network call, so it is null until the first request on Android Q
        /// and later.
        /// </summary>
        private ConnectivityManager? connectivityManager;
        /// <summary>
        /// Upper bound in milliseconds for waiting on AsynchronousClient.connectingInProgress
        /// during a pre-Q socket renewal; with one check per second that is at most about fifteen
        /// checks.
        /// </summary>
        private const int maxConnectionWaitTime = 15000;

        /// <summary>
        /// Socket client used only below Android Q; null on newer versions and after
        /// DisconnectFromReaderDevice.
        /// </summary>
        private AsynchronousClient? asyncClient;

        /// <summary>
        /// Static; raised when Android reports the requested network unavailable. It then blocks
        /// connect2Network and ends the Android Q loop, and only InitializeConnector lowers it, so
        /// retrying needs a new RunWIFIManagerAsync run.
        /// </summary>
        private static bool networkUnavailable = false;
        /// <summary>
        /// Counts failed pre-Q socket attempts; above 5 the state becomes NoNetwork, so the sixth
        /// failure in a row reports NoNetwork. It is reset on success and in InitializeConnector.
        /// </summary>
        private static int connecting2WifiErrorCounter = 0;
        /// <summary>
        /// True from RequestNetwork until UnregisterNetworkCallback, so ReleaseNetworkRequest
        /// unregisters only a callback that is actually registered.
        /// </summary>
        private bool networkRequested;

        private List<EvbevioProtokolMsg> MsgQueue
        {
            get => msgQueue;
            set => msgQueue = value;
        }

        private List<EvbevioProtokolMsg> MsgDone
        {
            get => msgDone;
            set => msgDone = value;
        }

        /// <inheritdoc />
        public ReaderCommunicationType CommunicationType => ReaderCommunicationType.Wifi;

        /// <summary>
        /// Does no setup; the lists, receiver and subscriptions appear only when
        /// RunWIFIManagerAsync calls InitializeConnector, so MsgQueue and MsgDone are null before
        /// that.
        /// </summary>
        public EvbevioWifiConnector()
        {
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        private void InitializeConnector()
        {
            // These fields are static and outlive earlier runs, so they are reset here to start
            // without a session id, error count or unavailable flag left over from before.
            Evbevio.SessionId = 0;
            connecting2WifiErrorCounter = 0;
            networkUnavailable = false;
            // This version split recurs in the loop, ConnectWifi, DisconnectFromReaderDevice and
            // UnSubscribeAll: below Android Q an AsynchronousClient socket is used, and from Q on
            // a network request with WifiNetworkCallback is used.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                asyncClient = new AsynchronousClient(this);
            }
            else
            {
                // Clearing the shared socket makes the loop's first pass find no socket and start
                // a connection through ConnectWifi.
                AsynchronousClientQ.TcpClient = null;
                // This callback object is later passed to ConnectivityManager.RequestNetwork in
                // connect2Network and unregistered in ReleaseNetworkRequest.
                networkCallBack = new WifiNetworkCallback
                {
                    OnAvailableCallback = ConnectorNetworkCallbackAvailable,
                    OnUnavailableCallback = ConnectorNetworkCallBackUnavailable
                };
            }

            wifiManager = (WifiManager?)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService);

            // The lists must exist before the ToReader subscription below, because
            // addMsg2MessengerList locks MsgDone and would throw on null.
            MsgQueue = new List<EvbevioProtokolMsg>();
            MsgDone = new List<EvbevioProtokolMsg>();
            // OnReceive branches on the intent's action, so one instance can serve scan results,
            // network state and supplicant state broadcasts.
            networkStatusReceiver = new WifiScanReceiver();
            Android.App.Application.Context.RegisterReceiver(networkStatusReceiver, new IntentFilter(WifiManager.ScanResultsAvailableAction));
            Android.App.Application.Context.RegisterReceiver(networkStatusReceiver, new IntentFilter(WifiManager.NetworkStateChangedAction));
            Android.App.Application.Context.RegisterReceiver(networkStatusReceiver, new IntentFilter(WifiManager.SupplicantStateChangedAction));

            // ToReader queues outgoing messages, DescryptBrilerix_OnConnecting with true starts a
            // connection, ReaderConnect stores the target and connects, ReaderScanWiFiClients
            // starts a scan, and ReaderDisconnect drops the link. UnSubscribeAll must repeat the
            // same type arguments, or MessagingCenter will not match these subscriptions.
            MessagingCenter.Subscribe<EvbevioProtokolMsg>(this, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ToReader), addMsg2MessengerList);
            MessagingCenter.Subscribe<object, bool>(this, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.DescryptBrilerix_OnConnecting),
                async (msg, state) => { if (state) await ConnectWifi(); });
            MessagingCenter.Subscribe<BrilerixDoorDevice>(this,
                Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderConnect), async (doorDevice) => { ConnectToReaderDevice(doorDevice); await ConnectWifi(); });
            MessagingCenter.Subscribe<object, List<BrilerixDoorDevice>>(this,
                Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderScanWiFiClients), (msg, deviceList) => { ScanAvailableDevicesAsync(deviceList); });
            MessagingCenter.Subscribe<object, bool>(this,
                                Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderDisconnect), onConnectionDataReceived);

            // Announced only after every subscription exists, so a listener that reacts by posting
            // ToReader or ReaderConnect is already heard.
            DataController.ReaderConnection.wifiConnectorState = Evbevio.WifiConnectorState.Started;
            MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderWifiManagerStarted));
        }

        /// <summary>
        /// Receives the Reaader Device and passes it into the Connector object.
        /// </summary>
        /// <param name="doorDevice">Reader device we should connect to.</param>
        public void ConnectToReaderDevice(BrilerixDoorDevice doorDevice)
        {
            // Only stores the target in a static field; the connection itself starts in
            // ConnectWifi, called from the ReaderConnect subscription or from the loop.
            connectorTargetReader = doorDevice;
        }

        /// <summary>
        /// Disconnect from the reader device holding the IP.
        /// </summary>
        /// <seealso cref="EvbevioWifiConnector"/>
        /// <seealso cref="ConnectToReaderDevice"/>
        public void DisconnectFromReaderDevice()
        {
            // Cleared first, so any ConnectWifi call that follows reports ReaderDisconnected
            // instead of reconnecting to the old target.
            connectorTargetReader = null;
            // When InitializeConnector never ran, wifiManager is null and the whole teardown is
            // skipped, including the state update in finally.
            if (wifiManager != null)
            {
                try
                {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                    {
                        // Each early return still runs the finally block, so the state update and
                        // the guard reset happen on every Android Q path.
                        if (AsynchronousClientQ.TcpClient == null)
                        {
                            ReleaseNetworkRequest();
                            return;
                        }
                        // Close before Dispose, then null; a null socket is what makes the loop
                        // call ConnectWifi again.
                        AsynchronousClientQ.TcpClient.Close();
                        AsynchronousClientQ.TcpClient.Dispose();
                        AsynchronousClientQ.TcpClient = null;
                        // Unregistering the callback withdraws the network request, so Android no
                        // longer keeps the reader network up for this app.
                        ReleaseNetworkRequest();
                        return;
                    }
                    // Pre-Q teardown disposes the socket and drops the client object itself.
                    if (asyncClient != null)
                    {
                        if (asyncClient.socket != null)
                        {
                            asyncClient.socket.Dispose();
                            asyncClient.socket = null;
                        }
                        asyncClient = null;
                    }
                }
                catch (Exception e)
                {
#pragma warning disable CA1416
                    Crashes.TrackError(e);
#pragma warning restore CA1416
                }
                finally
                {

                    // Published from finally so listeners learn about the disconnect even when
                    // closing the socket threw.
                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.ReaderDisconnected;
                    DataController.ReaderConnection.wifiConnectorState = Evbevio.WifiConnectorState.NoTxData;
                    // The send has its own try so that an exception from a subscriber cannot skip
                    // the guard reset below.
                    try
                    {
                        MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                    }
                    catch (Exception e1)
                    {
#pragma warning disable CA1416
                        Crashes.TrackError(e1);
#pragma warning restore CA1416
                    }
                    // Lowering the guard lets a later ConnectWifi start a fresh attempt.
                    wifiNetworkProcessInProgress = false;
                }
            }
        }

        [Obsolete]
        private bool checkIfNetworkAvailable(string ssidExpected)
        {
            if (!DataController.SystemSettings.IsLocationOn)
            {
                return true;
            }
            // Let's try to refresh the current list of WiFi networks
#pragma warning disable CS0618
            if (wifiManager.StartScan())
#pragma warning restore CS0618
            {
                // If there is no error, then get the list fo networks found
                // and iterate through the networks.
                // Pay attention to the SSID we're interested in
                foreach (ScanResult scanResult in wifiManager.ScanResults)
                {
                    if (Rutine.CleanSSID(scanResult.Ssid) == ssidExpected)
                    {
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the last stored scan results, kept only when the SSID equals SsidBrilerix or
        /// starts with SsidBrilerixPrefix; it starts no scan of its own. It returns an empty list
        /// when nothing matches and null below Android Q.
        /// </summary>
        public IList<ScanResult> ScanActiveWifiInRange()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                IList<ScanResult> scanList = new List<ScanResult>();
                var closeScanList = wifiManager.ScanResults;
                if (closeScanList.Count > 0)
                {
                    // For example, with a prefix of "R_", a network named "R_12" passes and "Home"
                    // does not.
                    var brilerixOnlyList = closeScanList.Cast<ScanResult>()
                                        .Where(x => x.Ssid ==
                                        DataController.SystemSettings
                                        .SsidBrilerix || x.Ssid.StartsWith(DataController.SystemSettings.SsidBrilerixPrefix));

                    foreach (var aScanResult in brilerixOnlyList)
                    {
                        scanList.Add(aScanResult);
                    }
                }

                return scanList;
            }
            return null;

        }

        /// <summary>
        /// Connect to the Interface that was set in Connect To Reader
        /// </summary>
        /// <returns></returns>
        [Obsolete("Leave private please otherwise its a big mess!")]
        private async Task ConnectWifi()
        {
            // Every caller, whether the subscriptions or the loop, goes through this guard, so a
            // call made during a pending attempt does nothing.
            if (wifiNetworkProcessInProgress)
                return;
            // Without a target there is nothing to join; the state is published as
            // ReaderDisconnected and no connection is tried.
            if (connectorTargetReader == null)
            {
                DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.ReaderDisconnected;
                wifiNetworkProcessInProgress = true; // App answers this state by asking to reconnect at once: not again from here
                MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                wifiNetworkProcessInProgress = false;
                // Thread.Sleep blocks the calling thread for one second: the loop's task when the
                // loop calls, or the sender's thread for a MessagingCenter trigger. This holds
                // retries to about one per second while no target is set.
                System.Threading.Thread.Sleep(1000);
                return;
            }
            // On Android Q and later this returns right after the network request; the socket
            // appears later in ConnectorNetworkCallbackAvailable. Below Q the whole attempt is
            // awaited here.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                connect2Network(connectorTargetReader);
            }
            else
            {
                await connectWifiWithPasswordUI(connectorTargetReader);
            }
        }

        /// <summary>
        /// Stops listening to the messages and to the WiFi broadcasts and releases the WiFi resources.
        /// </summary>
        [Obsolete]
        private void UnSubscribeAll()
        {
            // Marks the manager stopped before anything is released.
            DataController.ReaderConnection.WIFIManagerStarted = false;
            try
            {
                // Android's UnregisterReceiver throws when the receiver is not registered, so the
                // failure is only reported and the other cleanup still runs.
                Android.App.Application.Context.UnregisterReceiver(networkStatusReceiver);
            }
            catch (Exception e)
            {
#pragma warning disable CA1416
                Crashes.TrackError(e);
#pragma warning restore CA1416
            }
            // The type arguments match those used in InitializeConnector; MessagingCenter removes
            // a subscription only when they match.
            MessagingCenter.Unsubscribe<EvbevioProtokolMsg>(this, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ToReader));
            MessagingCenter.Unsubscribe<object, bool>(this, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.DescryptBrilerix_OnConnecting));
            MessagingCenter.Unsubscribe<object, List<BrilerixDoorDevice>>(this, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderScanWiFiClients));
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(this, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderConnect));
            MessagingCenter.Unsubscribe<object, bool>(this, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderDisconnect));
            // Below Android Q the socket is stopped and the reader network configurations added by
            // connectWifiWithPasswordUI are removed from the device.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                asyncClient?.StopSocket();
                removeReaderNetworkKeys(connectorTargetReader);
            }
            // wifiManager is static and disposed here; the next InitializeConnector fetches a new
            // one.
            networkStatusReceiver?.Dispose();
            wifiManager?.Dispose();
        }

        private void MoveCompleteListToScanList()
        {
            // The lock order is MsgDone then MsgQueue. addMsg2MessengerList takes only MsgDone and
            // the loop takes only MsgQueue, so no code takes the two in reverse order.
            lock (MsgDone)
            {
                lock (MsgQueue)
                {
                    MsgQueue.AddRange(MsgDone);
                }

                // Cleared while MsgDone is still locked, so a message posted at the same time
                // lands either in this batch or in the next one. For example, two posted messages
                // are appended to the queue's end in arrival order and the inbox is left empty.
                MsgDone.Clear();
            }
        }

        /// <summary>
        /// Returns the address of the DHCP server of the current WiFi network.
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        private string getDeviceIpAddress(WifiManager wifiManager)
        {

            // DhcpInfo stores the IPv4 address as a little-endian int, so the lowest byte is the
            // first octet. For example, 0x0104A8C0 becomes 192.168.4.1. The mask after each shift
            // also drops the sign bits a negative int brings in.
            int deviceIpAddress = wifiManager.DhcpInfo.ServerAddress;
            return (deviceIpAddress & 0xFF).ToString() + "." +
                (deviceIpAddress >> 8 & 0xFF).ToString() + "." +
                (deviceIpAddress >> 16 & 0xFF).ToString() + "." +
                (deviceIpAddress >> 24 & 0xFF).ToString();
        }

        /// <summary>
        /// Returns the SSID of the current WiFi network, if connected.
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        private string getCurrentSsid(WifiManager wifiManager)
        {

            // Returns the SSID only after the supplicant has completed and an IP address is
            // assigned; while the device is still obtaining an address it returns null.
            WifiInfo info = wifiManager.ConnectionInfo;
            if (info.SupplicantState == SupplicantState.Completed)
            {
                if (info.IpAddress != 0)
                {
                    return Rutine.CleanSSID(info.SSID);
                }
                else
                    return null;
            }

            return null;
        }

        /// <summary>
        /// Android Q and later path: it only files a network request, and
        /// ConnectorNetworkCallbackAvailable or ConnectorNetworkCallBackUnavailable finishes the
        /// work later.
        /// </summary>
        private void connect2Network(BrilerixDoorDevice targetReader)
        {
            if (wifiNetworkProcessInProgress)
            {
                // we need this check to avoid parallel connections to the WIFI
                // while sometimes it takes more than 3 sec to alter the connection
                return;
            }

            // After Android has reported the network unavailable, no further request is made in
            // this run.
            if (networkUnavailable)
            {
                return;
            }

            // A socket that is still open is simply reported as SocketConnected again, without a
            // new request.
            if (AsynchronousClientQ.TcpClient != null)
            {
                if (AsynchronousClientQ.TcpClient.IsConnected && !AsynchronousClientQ.TcpClient.IsClosed)
                {
                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketConnected;
                    MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                    return;
                }
            }

            // Raised before the request and lowered here only on error; on success it stays raised
            // until a network callback lowers it.
            wifiNetworkProcessInProgress = true;
            try
            {
                WifiNetworkSpecifier wifiNetworkSpecifier;
                // we need to check if device SSID is factory ssid ( scanners been not connected before )
                if (DataController.IsFactorySSID(Rutine.CleanSSID(targetReader.SSID)))
                {
                    wifiNetworkSpecifier =
                        new WifiNetworkSpecifier.Builder()
                            .SetSsid(Rutine.CleanSSID(targetReader.SSID))
                            .Build();
                }
                else
                {
                    wifiNetworkSpecifier =
                        new WifiNetworkSpecifier.Builder()
                            .SetSsid(Rutine.CleanSSID(targetReader.SSID))
                            .SetWpa2Passphrase(targetReader.Password)
                            .Build();
                }
                // Removing the Internet capability lets a reader network without internet access
                // satisfy the request, and the specifier limits the request to that one SSID.
                NetworkRequest networkRequest = new NetworkRequest.Builder()
                    .AddTransportType(TransportType.Wifi)
                    .RemoveCapability(NetCapability.Internet)
                    .SetNetworkSpecifier(wifiNetworkSpecifier)
                    .Build();
                connectivityManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.
                    ConnectivityService) as ConnectivityManager;
                // Android refuses to register the same callback object twice, so any earlier
                // request is withdrawn before the new one.
                ReleaseNetworkRequest();
                connectivityManager?.RequestNetwork(networkRequest, networkCallBack);
                networkRequested = true;
            }
            catch (Android.OS.OperationCanceledException e)
            {
                // This branch sets OutOfReach without publishing it, unlike the general catch
                // below, which publishes NoNetwork.
                wifiNetworkProcessInProgress = false;
                DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.OutOfReach;
#pragma warning disable CA1416
                Crashes.TrackError(e);
#pragma warning restore CA1416
            }
            catch (Exception e)
            {
                DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.NoNetwork;
                MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                wifiNetworkProcessInProgress = false;
#pragma warning disable CA1416
                Crashes.TrackError(e);
#pragma warning restore CA1416
            }
        }

        private void ReleaseNetworkRequest()
        {
            // A no-op unless a callback exists, the manager has been fetched and a request is
            // outstanding. That is why it can be called from disconnect, from the Unavailable
            // callback and before each request without unregistering twice.
            if (networkCallBack == null || connectivityManager == null || !networkRequested)
            {
                return;
            }

            // Repeats the version check, since networkCallBack exists only on Android Q and later.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                connectivityManager.UnregisterNetworkCallback(networkCallBack);
                networkRequested = false;
            }

        }

        /// <summary>
        /// Connect with a WifiConfiguration object
        /// This is done to connect to WPA Enterprise - networks, but it
        /// needs user intervention to enter the WIFI password
        /// </summary>
        /// <param name="deviceToConnect"></param>
        /// <returns></returns>
        [Obsolete]
        private async Task connectWifiWithPasswordUI(BrilerixDoorDevice deviceToConnect)
        {
            // Same guard as ConnectWifi; the finally at the end lowers it on every path, including
            // the early returns.
            if (wifiNetworkProcessInProgress)
            {
                return;
            }
            wifiNetworkProcessInProgress = true;
            try
            {
                try
                {
                    // Both values are read before any network change, so they describe the network
                    // the device is on now.
                    string deviceIpAddress = getDeviceIpAddress(wifiManager);
                    string? currentSsid = getCurrentSsid(wifiManager);
                    // Both the SSID and the DHCP server address must match the reader; a network
                    // with the reader's name but another gateway goes on to a full reconnect.
                    if (currentSsid != null
                        && Rutine.CleanSSID(currentSsid) == Rutine.CleanSSID(deviceToConnect.SSID)
                        && deviceIpAddress == "192.168.4.1")
                    {
                        // already connected to the reader network, only the socket has to be renewed
                        asyncClient.StopSocket();
                        asyncClient.StartTcpClient();
                        // Environment.TickCount counts milliseconds. For example, a start at tick
                        // 1,000 waits at most until 16,000, checking once per second whether the
                        // client is still connecting.
                        int connectStart = Environment.TickCount;
                        while (asyncClient.connectingInProgress && Environment.TickCount < connectStart + maxConnectionWaitTime)
                        {
                            await Task.Delay(1000);
                        }
                        // Only a connected socket is published; after a timeout the method returns
                        // without changing the state.
                        if (asyncClient.socket != null && asyncClient.socket.Connected)
                        {
                            lastMessageDT = DateTime.Now;
                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketConnected;
                            MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                        }
                        return;
                    }

                    // wifiManager is static and may have been disposed and cleared elsewhere, so
                    // it is fetched again when missing.
                    if (wifiManager == null)
                    {
                        wifiManager = (WifiManager?)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService);
                    }
                    // Enabling WiFi completes asynchronously, so the check below may still see it
                    // off; then this call does nothing and a later loop pass tries again.
                    if (!wifiManager.IsWifiEnabled)
                    {
                        wifiManager.SetWifiEnabled(true);
                    }
                    if (wifiManager.IsWifiEnabled)
                    {
                        // The old socket is stopped before the device switches networks.
                        asyncClient.StopSocket();
                        if (!checkIfNetworkAvailable(deviceToConnect.SSID))
                        {
                            connecting2WifiErrorCounter++;
                            if (connecting2WifiErrorCounter > 5)
                            {
                                DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.NoNetwork;
                                MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                            }
                            await Task.Delay(3000);
                            return;
                        }

                        // WifiConfiguration expects a plain SSID wrapped in double quotes.
                        var wifiConfig = new WifiConfiguration() {Ssid = $"\"{Rutine.CleanSSID(deviceToConnect.SSID)}\""};
                        // An empty or whitespace password means an open network, and the stored
                        // password is normalized to an empty string. Otherwise the quoted
                        // passphrase is set with the RSN protocol.
                        if (string.IsNullOrWhiteSpace(deviceToConnect.Password))
                        {
                            deviceToConnect.Password = "";
                            wifiConfig.AllowedKeyManagement.Set((int) KeyManagementType.None);
                        }
                        else
                        {
                            wifiConfig.PreSharedKey = $"\"{deviceToConnect.Password}\"";
                            wifiConfig.AllowedProtocols.Set((int) Android.Net.Wifi.ProtocolType.Rsn);

                        }
                        // A high priority and an enabled status make Android prefer this
                        // configuration over other saved networks.
                        wifiConfig.Priority = 99999;
                        wifiConfig.StatusField = WifiStatus.Enabled;

                        // Older reader configurations are removed first, so repeated attempts do
                        // not pile up saved entries.
                        removeReaderNetworkKeys(deviceToConnect);
                        // Disconnect, then EnableNetwork with disableOthers true, forces the
                        // switch to the new configuration instead of waiting for Android to
                        // choose.
                        oldNetId = wifiManager.AddNetwork(wifiConfig);
                        wifiManager.Disconnect();
                        wifiManager.EnableNetwork(oldNetId, true);
                        // After a fixed 3.5 s wait, a supplicant still connecting ends this
                        // attempt without starting the socket; the guard is lowered in finally and
                        // a later pass retries.
                        await Task.Delay(3500);
                        if (WifiInfo.GetDetailedStateOf(wifiManager.ConnectionInfo.SupplicantState) == NetworkInfo.DetailedState.Connecting)
                        {
                            return;
                        }

                        // The client is started, then a fixed 3 s wait passes before the socket's
                        // connected state decides success.
                        asyncClient.StartTcpClient();
                        await Task.Delay(3000);
                        if (asyncClient.socket != null && asyncClient.socket.Connected)
                        {
                            connecting2WifiErrorCounter = 0;
                            lastMessageDT = DateTime.Now;
                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketConnected;
                        }
                        else
                        {
                            connecting2WifiErrorCounter++;
                            // For example, with the counter at 3 the state comes from
                            // GetWifiState, and at 6 it is NoNetwork.
                            DataController.ReaderConnection.WifiConnectionState = connecting2WifiErrorCounter > 5
                                ? Evbevio.WifiState.NoNetwork
                                : GetWifiState();
                        }
                        connectedSsid = currentSsid;
                        MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                    }
                }
                catch (SocketException e)
                {
                    // Each listed socket error code maps to its own reader state, and any other
                    // code becomes SocketGotNoData; the result is published and the exception
                    // reported.
                    switch (e.ErrorCode)
                    {
                        case 10065:
                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.Failed2Connect2Reader;
                            break;
                        case 10051:
                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.NoNetwork;
                            break;
                        case 10050:
                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketWaitingForConnection;
                            break;
                        case 10035:
                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketConnected;
                            break;
                        default:
                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketGotNoData;
                            break;
                    }
                    MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
#pragma warning disable CA1416
                    Crashes.TrackError(e);
#pragma warning restore CA1416
                }
                catch (Android.OS.OperationCanceledException e)
                {
                    // Sets OutOfReach without publishing it, while the general catch below also
                    // publishes.
                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.OutOfReach;
#pragma warning disable CA1416
                    Crashes.TrackError(e);
#pragma warning restore CA1416
                }
                catch (Exception e)
                {
                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.OutOfReach;
                    MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
#pragma warning disable CA1416
                    Crashes.TrackError(e);
#pragma warning restore CA1416
                }
            }
            finally
            {
                wifiNetworkProcessInProgress = false;
            }
        }

        /// <summary>
        /// Removes the configured networks of reader devices.
        /// </summary>
        /// <param name="deviceToConnect"></param>
        [Obsolete]
        void removeReaderNetworkKeys(BrilerixDoorDevice? deviceToConnect)
        {
            // Returns without doing anything when WifiManager is missing or no device was given;
            // the device is not otherwise used in the filter.
            if (wifiManager == null || deviceToConnect == null)
            {
                return;
            }

            // Every saved network whose SSID starts with the reader prefix or is a factory SSID is
            // removed, not only the given device's network.
            var networkSuggestions = wifiManager.ConfiguredNetworks;
            foreach (var networkSuggestion in networkSuggestions.Where(x => Rutine.CleanSSID(x.Ssid).StartsWith(DataController.SystemSettings.SsidBrilerixPrefix)
                                                                             || DataController.IsFactorySSID(Rutine.CleanSSID(x.Ssid))))
            {
                try
                {
                    // Each removal has its own try so that one failure does not stop the others.
                    wifiManager.RemoveNetwork(networkSuggestion.NetworkId);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Requests the reader's date and time when the ping is enabled and no data was received for a while.
        /// </summary>
        /// <param name="secondsWithoutData"></param>
        private void checkPingRequired(int secondsWithoutData)
        {
            // Nothing happens unless pinging is enabled in ReaderConnection.
            if (DataController.ReaderConnection.PingEnabled)
            {
                // For example, after 14 idle seconds nothing is sent; at 15 seconds with an empty
                // queue the reader's date and time are requested.
                if (secondsWithoutData < pingThresholdSeconds)
                    return;
                // An empty queue is required, so no ping is asked for while other messages are
                // waiting.
                if (MsgQueue.Count == 0)
                    DataController.callGetDeviceDatetime(true);
            }
        }

        /// <summary>
        /// Sets the connection state from the reply of a ping to the reader device.
        /// </summary>
        /// <param name="reply"></param>
        public static void DisplayReply(PingReply reply)
        {
            // A null reply leaves the state untouched, and so does any status other than the three
            // handled below.
            if (reply == null)
                return;

            // Success becomes PingSuccess; TimedOut and TtlExpired both become OutOfReach, and
            // each is published.
            IPStatus status = reply.Status;
            if (status == IPStatus.Success)
            {
                DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.PingSuccess;
                MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                return;
            }
            if (status == IPStatus.TimedOut)
            {
                DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.OutOfReach;
                MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                return;
            }
            if (status == IPStatus.TtlExpired)
            {
                DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.OutOfReach;
                MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
            }
        }

        /// <inheritdoc/>
        /// <remarks>
        /// Uses a separate WIFI manager because the reader is usually not connected to internet.
        /// In order to connect to the reader device we have to use the WifiNetworkSpecifier.
        /// </remarks>
        /// <seealso cref="WifiNetworkSpecifier"/>
        /// <seealso cref="ConnectivityManager"/>
        /// <seealso cref="EvbevioWifiConnector"/>
        [Obsolete]
        public async Task RunWIFIManagerAsync(CancellationToken token)
        {
            // The receivers, subscriptions and lists must exist before the loop starts.
            InitializeConnector();
            lastMessageDT = DateTime.Now;
            cancellationToken = token;
            await Task.Run(async () =>
            {
                try
                {
                    try
                    {
                        // Backdated by pingThresholdSeconds so the first ping check already sees
                        // 15 idle seconds.
                        DateTime lastDataReceived = DateTime.Now.AddSeconds(-pingThresholdSeconds);
                        bool running = true;
                        // An immediate ping check; 30 is at or above the 15-second threshold, so
                        // it only depends on PingEnabled and an empty queue.
                        checkPingRequired(30);
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                        {
                            // Lifts StrictMode's thread policy for the current thread, so the
                            // blocking socket calls below are not flagged.
                            StrictMode.SetThreadPolicy(new StrictMode.ThreadPolicy.Builder().PermitAll().Build());
                            while (running)
                            {
                                // Set by ConnectorNetworkCallBackUnavailable or
                                // WifiNetworkCallback.OnUnavailable; the run then ends and tears
                                // down.
                                if (networkUnavailable)
                                    break;
                                await Task.Delay(shortDelayMs, token);
                                TimeSpan connectionDuration = DateTime.Now - lastDataReceived;
                                checkPingRequired((int)connectionDuration.TotalSeconds);
                                // Posted messages join the queue at the start of each pass.
                                MoveCompleteListToScanList();
                                // While the state is SocketConnected and the socket is bound,
                                // lastMessageDT keeps being refreshed, so the 60 s timeout only
                                // runs once the state has left SocketConnected.
                                if (AsynchronousClientQ.TcpClient != null)
                                {
                                    if ((DataController.ReaderConnection.WifiConnectionState
                                       == Evbevio.WifiState.SocketConnected) && AsynchronousClientQ.TcpClient.IsBound)
                                    {
                                        lastMessageDT = DateTime.Now;
                                    }
                                }

                                connectionDuration = DateTime.Now - lastMessageDT;
                                // The loop exits only when lastMessageDT is over 60 s old and the
                                // state is also ReaderNotFound or OutOfReach; with any other state
                                // it keeps retrying with no limit.
                                if ((int)connectionDuration.TotalSeconds > noDataTimeoutSeconds && (DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.ReaderNotFound || DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.OutOfReach))
                                {
                                    break;
                                }

                                try
                                {
                                    // With no socket yet, ConnectWifi is called again each pass;
                                    // while a request is pending its guard makes the call a no-op.
                                    if (AsynchronousClientQ.TcpClient == null)
                                    {
                                        await Task.Delay(shortDelayMs, token);
                                        await ConnectWifi();
                                        continue;
                                    }
                                    lock (MsgQueue)
                                    {
                                        // Inactive messages are removed by iterating a copy,
                                        // because removing from a List while enumerating it
                                        // throws.
                                        MsgQueue.ToList().Where(x => x.active == false).ToList().ForEach(x => MsgQueue.Remove(x));
                                    }
                                    DataController.ReaderConnection.MsgCounter = MsgQueue.Count;
                                    // No sending while a connection attempt is in progress; the
                                    // next pass checks again.
                                    if (wifiNetworkProcessInProgress)
                                    {
                                        continue;
                                    }
                                    // A closed or unconnected socket means a new connection
                                    // attempt before anything is sent.
                                    if (!AsynchronousClientQ.TcpClient.IsConnected || AsynchronousClientQ.TcpClient.IsClosed)
                                    {
                                        await ConnectWifi();
                                        continue;
                                    }

                                    DataController.ReaderConnection.DataSync = true;
                                    // A snapshot of the active messages; anything added while
                                    // sending waits for the next pass.
                                    var activeMsgs = MsgQueue.Where(x => x.active == true).ToList();
                                    foreach (var activeMsg in activeMsgs)
                                    {
                                        DataController.ReaderConnection.MsgCounter = MsgQueue.Count;
                                        try
                                        {
                                            if (!AsynchronousClientQ.TcpClient.IsConnected || !AsynchronousClientQ.TcpClient.IsBound)
                                                continue;
                                            if (!AsynchronousClientQ.TcpClient.OutputStream.CanWrite)
                                                continue;
                                            // The message is marked inactive before sending, so
                                            // the next pass removes it even if all three attempts
                                            // fail. Each attempt waits at most 5 ms on the send
                                            // and 5000 ms on the reply.
                                            activeMsg.active = false;
                                            for (int sendRetries = 0; sendRetries < 3; sendRetries++)
                                            {
                                                if (await sendMessageToDeviceAsync(activeMsg, 5, 5000, token) == true)
                                                    break;
                                            }

                                            // Refreshed after sending, whatever the outcome, which
                                            // postpones the next ping.
                                            lastDataReceived = DateTime.Now;
                                        }
                                        catch (Java.Net.SocketException e)
                                        {
                                            // Only these two reset messages end the loop; running
                                            // turns false, the remaining messages of this pass are
                                            // still tried, and then the loop stops.
                                            if (e.Message == "Connection reset" || e.Message == "Connection reset by peer")
                                            {
                                                DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketWaitingForConnection;
                                                MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                                                running = false;
                                            }
#pragma warning disable CA1416
                                            Crashes.TrackError(e);
#pragma warning restore CA1416
                                        }
                                        catch (System.IO.IOException e)
                                        {
                                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketWaitingForConnection;
                                            MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
#pragma warning disable CA1416
                                            Crashes.TrackError(e);
#pragma warning restore CA1416
                                            await Task.Delay(errorDelayMs, token);
                                        }
                                        catch (InvalidOperationException e)
                                        {
                                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.NoNetwork;
                                            MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
#pragma warning disable CA1416
                                            Crashes.TrackError(e);
#pragma warning restore CA1416
                                            await Task.Delay(errorDelayMs, token);
                                        }
                                        catch (Exception e)
                                        {
                                            DataController.ReaderConnection.WifiConnectionState = GetWifiState();
                                            MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
#pragma warning disable CA1416
                                            Crashes.TrackError(e);
#pragma warning restore CA1416
                                            await Task.Delay(errorDelayMs, token);
                                        }
                                    }
                                }
                                catch (Android.OS.OperationCanceledException e)
                                {
                                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.OutOfReach;
                                    MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                                    running = false;
#pragma warning disable CA1416
                                    Crashes.TrackError(e);
#pragma warning restore CA1416
                                }
                                catch (Exception e)
                                {
                                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.OutOfReach;
                                    MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
#pragma warning disable CA1416
                                    Crashes.TrackError(e);
#pragma warning restore CA1416
                                    await Task.Delay(errorDelayMs, token);
                                }

                                // DataSync is lowered only once the queue is empty.
                                if (MsgQueue.Count <= 0)
                                {
                                    DataController.ReaderConnection.DataSync = false;
                                }

                                // collect the reply of the reader for a short time
                                try
                                {
                                // For up to 150 ms the loop checks Available() and reads exactly
                                // the bytes reported. As soon as any bytes have arrived they are
                                // published as one ReaderRx message and the window closes. For
                                // example, 12 bytes ready at 40 ms are read, published, and the
                                // wait ends; if nothing arrives within 150 ms nothing is
                                // published.
                                int receiveStart = Environment.TickCount;
                                byte[]? msgBytesStreamIn = null;
                                while (Environment.TickCount < receiveStart + 150)
                                {
                                    Stream inputStream = AsynchronousClientQ.TcpClient.InputStream;
                                    // The cast reaches the underlying Java stream, whose
                                    // available() gives the byte count readable without blocking.
                                    int numberOfBytesReceived = (inputStream as InputStreamInvoker).BaseInputStream.Available();
                                    if (numberOfBytesReceived > 0)
                                    {
                                        byte[] receiveBuffer = new byte[numberOfBytesReceived];
                                        await inputStream.ReadAsync(receiveBuffer, token);
                                        if (msgBytesStreamIn != null)
                                        {
                                            msgBytesStreamIn = Rutine.Join2ByteArray(msgBytesStreamIn, receiveBuffer);
                                        }
                                        else
                                        {
                                            msgBytesStreamIn = receiveBuffer;
                                        }
                                        lastDataReceived = DateTime.Now;
                                        lastMessageDT = DateTime.Now;
                                    }
                                    if (msgBytesStreamIn != null)
                                    {
                                        EvbevioProtokolMsg evbevioProtokolMsg = new EvbevioProtokolMsg();
                                        evbevioProtokolMsg.Response = msgBytesStreamIn;
                                        MessagingCenter.Send(evbevioProtokolMsg, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderRx));
                                        lastDataReceived = DateTime.Now;
                                        lastMessageDT = DateTime.Now;
                                        break;
                                    }
                                }
                                }
                                catch (Exception e)
                                {
                                    // After any receive error the socket is closed but not
                                    // cleared; on the next pass the IsClosed check leads to
                                    // ConnectWifi.
                                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketWaitingForConnection;
                                    MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                                    AsynchronousClientQ.TcpClient?.Close();
#pragma warning disable CA1416
                                    Crashes.TrackError(e);
#pragma warning restore CA1416
                                }
                            }
                        }
                        else
                        {
                            // The pre-Q loop has the same structure but no receive window, since
                            // sendMessageToDevice already waits for AsynchronousClient's reply.
                            while (running)
                            {
                                await Task.Delay(shortDelayMs, token);
                                TimeSpan connectionDuration = DateTime.Now - lastDataReceived;
                                checkPingRequired((int)connectionDuration.TotalSeconds);
                                MoveCompleteListToScanList();
                                // As in the Android Q loop, a connected and bound socket keeps
                                // lastMessageDT fresh.
                                if (asyncClient?.socket != null)
                                {
                                    if ((DataController.ReaderConnection.WifiConnectionState
                                         == Evbevio.WifiState.SocketConnected) && asyncClient.socket.IsBound)
                                    {
                                        lastMessageDT = DateTime.Now;
                                    }
                                }

                                connectionDuration = DateTime.Now - lastMessageDT;
                                if ((int)connectionDuration.TotalSeconds > noDataTimeoutSeconds && (DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.ReaderNotFound || DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.OutOfReach))
                                {
                                    break;
                                }

                                try
                                {
                                    if (asyncClient?.socket == null)
                                    {
                                        // wait for rx thread to fill list or state changes
                                        await Task.Delay(shortDelayMs, token);
                                        await ConnectWifi();
                                        continue;
                                    }
                                    lock (MsgQueue)
                                    {
                                        MsgQueue.ToList().Where(x => x.active == false).ToList().ForEach(x => MsgQueue.Remove(x));
                                    }
                                    DataController.ReaderConnection.MsgCounter = MsgQueue.Count;
                                    if (wifiNetworkProcessInProgress)
                                    {
                                        continue;
                                    }
                                    // A socket that is no longer connected leads to a new
                                    // connection attempt through ConnectWifi.
                                    if (!asyncClient.socket.Connected)
                                    {
                                        await ConnectWifi();
                                        continue;
                                    }

                                    DataController.ReaderConnection.DataSync = true;
                                    var activeMsgs = MsgQueue.Where(x => x.active == true).ToList();
                                    foreach (var activeMsg in activeMsgs)
                                    {
                                        DataController.ReaderConnection.MsgCounter = MsgQueue.Count;
                                        try
                                        {
                                            // A disconnected or unbound socket skips the message
                                            // but leaves it active for a later pass.
                                            if (!asyncClient.socket.Connected || !asyncClient.socket.IsBound)
                                                continue;
                                            // Unlike the Android Q loop, the message is marked
                                            // inactive only after a successful send. After three
                                            // failures it stays active and is tried again on the
                                            // next pass; the 250 ms pause after a success spaces
                                            // out consecutive messages.
                                            for (int sendRetries = 0; sendRetries < 3; sendRetries++)
                                            {
                                                if (sendMessageToDevice(activeMsg, 5, 5000) == true)
                                                {
                                                    activeMsg.active = false;
                                                    await Task.Delay(250, token);
                                                    break;
                                                }
                                            }

                                            // Refreshed whether or not any attempt succeeded.
                                            lastDataReceived = DateTime.Now;
                                        }
                                        catch (SocketException e)
                                        {
                                            // Errorcode 10035 is normal b/c we have no data to receive
                                            if (e.ErrorCode != 10035)
                                            {
                                                DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketGotNoData;
                                                MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                                            }
                                            // The pause applies to every socket error, including
                                            // the code that is not reported.
                                            await Task.Delay(errorDelayMs, token);

                                        }
                                        catch (System.IO.IOException)
                                        {
                                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketWaitingForConnection;
                                            MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                                            await Task.Delay(errorDelayMs, token);
                                        }
                                        catch (InvalidOperationException)
                                        {
                                            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.NoNetwork;
                                            MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                                            await Task.Delay(errorDelayMs, token);
                                        }
                                        catch (Exception)
                                        {
                                            DataController.ReaderConnection.WifiConnectionState = GetWifiState();
                                            MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                                            await Task.Delay(errorDelayMs, token);
                                        }
                                    }
                                }
                                catch (Android.OS.OperationCanceledException e)
                                {
                                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.OutOfReach;
                                    MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                                    running = false;
#pragma warning disable CA1416
                                    Crashes.TrackError(e);
#pragma warning restore CA1416
                                }
                                catch (Exception e)
                                {
                                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.OutOfReach;
                                    MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
#pragma warning disable CA1416
                                    Crashes.TrackError(e);
#pragma warning restore CA1416
                                    await Task.Delay(errorDelayMs, token);
                                }

                                if (MsgQueue.Count <= 0)
                                {
                                    DataController.ReaderConnection.DataSync = false;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
#pragma warning disable CA1416
                        Crashes.TrackError(e);
#pragma warning restore CA1416
                    }
                }
                finally
                {
                    // Runs however the loop ended, so listeners always see OutOfReach before the
                    // teardown below.
                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.OutOfReach;
                    MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
                }
            }, token);

            // Unsubscribing comes before disconnecting, so no ReaderConnect or ToReader message
            // can start new work during teardown; the final state Undefined overrides the
            // ReaderDisconnected that DisconnectFromReaderDevice publishes.
            UnSubscribeAll();
            DisconnectFromReaderDevice();
            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.Undefined;
        }

        /// <summary>
        /// Send a message to the doorReader device. Receive the reply (read out or mirror)
        /// </summary>
        /// <param name="msgOut2Reader"></param>
        /// <param name="sendBufferMilliSec"></param>
        /// <param name="receiveTimeOutMilliSec"></param>
        /// <returns></returns>
        private bool sendMessageToDevice(EvbevioProtokolMsg msgOut2Reader, int sendBufferMilliSec, int receiveTimeOutMilliSec)
        {
            // Send, then wait at most sendBufferMilliSec for SendDone, then start a receive. The
            // result is only whether ReceiveDone fires within receiveTimeOutMilliSec; for example,
            // (5, 5000) returns false when no reply is complete after 5 s.
            asyncClient.Send(asyncClient.socket, msgOut2Reader.Request);
            asyncClient.SendDone.WaitOne(sendBufferMilliSec);
            asyncClient.Receive(asyncClient.socket);
            return asyncClient.ReceiveDone.WaitOne(receiveTimeOutMilliSec);
        }

        /// <summary>
        /// Scan for Available Devices using his signature.
        /// </summary>
        [Obsolete]
        public void ScanAvailableDevicesAsync(List<BrilerixDoorDevice> deviceList)
        {

            // Synchronous despite its name: it only starts a scan, and WifiScanReceiver publishes
            // the results when Android broadcasts them.
            try
            {
                if (wifiManager.IsWifiEnabled == false)
                {
                    wifiManager.SetWifiEnabled(true);
                }

                if (wifiManager.IsWifiEnabled)
                {
                    wifiManager.StartScan();
                }

            }
            catch (Exception e)
            {
                DataController.ReaderConnection.WifiConnectionState
                    = Evbevio.WifiState.NoNetwork;
                MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
#pragma warning disable CA1416
                Crashes.TrackError(e);
#pragma warning restore CA1416
            }
        }

        private Evbevio.WifiState GetWifiState()
        {
            // A fallback state used after errors: SocketConnected is kept as it is.
            if (DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.SocketConnected)
            {
                return Evbevio.WifiState.SocketConnected;
            }

            // For example, 61 s since lastMessageDT gives ReaderNotFound, which lets the loop's
            // timeout check end the run on a later pass; anything younger gives SocketInProcess.
            if ((int)(DateTime.Now - lastMessageDT).TotalSeconds > noDataTimeoutSeconds)
            {
                return Evbevio.WifiState.ReaderNotFound;
            }

            return Evbevio.WifiState.SocketInProcess;
        }

        private static string? GetCurrentSsidOfDevice()
        {
            // A static version of getCurrentSsid for the nested receiver, which has no connector
            // instance; it applies the same supplicant and IP address conditions.
            if (wifiManager.ConnectionInfo.SupplicantState == SupplicantState.Completed)
            {
                if (wifiManager.ConnectionInfo.IpAddress != 0)
                {
                    return Rutine.CleanSSID(wifiManager.ConnectionInfo.SSID);
                }

            }
            return null;
        }

        private void ConnectorNetworkCallbackAvailable(Android.Net.Network network)
        {
            // Runs on Android's callback thread once the requested reader network is up.
            try
            {
                // The reader's address is a setting (host:port), by default the reader's own 192.168.4.1:55555.
                var readerEP = System.Net.IPEndPoint.Parse(Environment.GetEnvironmentVariable("BRILERIX_READER_ADDRESS") ?? "192.168.4.1:55555");
                // The network's own SocketFactory binds the socket to the reader network, even
                // though that network has no internet and is not the device default. A malformed
                // address setting makes Parse throw, which is only reported, so the socket stays
                // null.
                AsynchronousClientQ.TcpClient = network.SocketFactory.CreateSocket(readerEP.Address.ToString(), readerEP.Port);

                // 8 KB buffers, keepalive, and a read timeout of 1,800,000 ms, which is 30
                // minutes.
                AsynchronousClientQ.TcpClient.SendBufferSize = 8192;
                AsynchronousClientQ.TcpClient.ReceiveBufferSize = 8192;
                AsynchronousClientQ.TcpClient.KeepAlive = true;
                // Because the read timeout is so long, the loop checks Available() before reading
                // instead of blocking on the stream.
                AsynchronousClientQ.TcpClient.SoTimeout = 1800000;
                if (AsynchronousClientQ.TcpClient.IsConnected && AsynchronousClientQ.TcpClient.IsClosed == false)
                {
                    lastMessageDT = DateTime.Now;
                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.SocketConnected;
                }
                else
                {
                    DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.ReaderNotFound;
                }
                MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
            }
            catch (Exception e)
            {
#pragma warning disable CA1416
                Crashes.TrackError(e);
#pragma warning restore CA1416
            }

            // Lowered outside the try, so a failed socket setup still lets the next ConnectWifi
            // file a new request.
            wifiNetworkProcessInProgress = false;
        }

        private void ConnectorNetworkCallBackUnavailable()
        {
            // Raising the flag makes the loop break on its next pass, and releasing the request
            // frees the callback.
            networkUnavailable = true;
            ReleaseNetworkRequest();
            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.NoNetwork;
            MessagingCenter.Send(DataController.ReaderConnection, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderStateChange));
            wifiNetworkProcessInProgress = false;
        }

        private void addMsg2MessengerList(EvbevioProtokolMsg localItem)
        {
            // Messages without a Request are dropped, so the queue holds only something that can
            // be sent.
            if (localItem.Request == null)
                return;
            lock (MsgDone)
            {
                MsgDone.Add(localItem);
            }
        }

        private void onConnectionDataReceived(object sender, bool value)
        {

            // The handler for ReaderDisconnect; both arguments are ignored.
            DisconnectFromReaderDevice();
        }

        private class WifiNetworkCallback : ConnectivityManager.NetworkCallback
        {
            /// <summary>
            /// Delegates set by InitializeConnector, so the callback can call the connector's
            /// instance methods.
            /// </summary>
            public Action<Android.Net.Network>? OnAvailableCallback { get; set; }

            public Action? OnUnavailableCallback { get; set; }

            /// <summary>
            /// The base method runs first, then the connector's handler.
            /// </summary>
            public override void OnAvailable(Android.Net.Network network)
            {
                base.OnAvailable(network);
                OnAvailableCallback?.Invoke(network);
            }

            /// <summary>
            /// The handler is called first, and the static flag is set here as well.
            /// </summary>
            public override void OnUnavailable()
            {
                base.OnUnavailable();
                OnUnavailableCallback?.Invoke();
                // Set after the handler, so the flag is raised even if no handler is assigned.
                networkUnavailable = true;
            }
        }

        private class WifiScanReceiver : BroadcastReceiver
        {
            [Obsolete]
            public override void OnReceive(Android.Content.Context? context, Intent? intent)
            {
                // This nested receiver sees only the connector's static fields, so without a
                // WifiManager or an intent it does nothing.
                if (wifiManager == null)
                    return;
                if (intent == null)
                    return;
                try
                {
                    string? currentSsid = null;
                    // Every matching SSID becomes a device entry, and the list is published even
                    // when it is empty.
                    if (WifiManager.ScanResultsAvailableAction == intent.Action)
                    {
                        List<BrilerixDoorDevice> foundDevices = new List<BrilerixDoorDevice>();
                        foreach (ScanResult scanResult in wifiManager.ScanResults)
                        {
                            string? deviceName = null;
                            // Replace removes every occurrence of the prefix from the SSID; for
                            // example, with prefix "R_", "R_Door" gives the name "Door".
                            if (scanResult.Ssid.StartsWith(DataController.SystemSettings.SsidBrilerixPrefix))
                            {
                                deviceName = scanResult.Ssid.Replace(DataController.SystemSettings.SsidBrilerixPrefix, "");
                            }
                            // A factory SSID is checked in lowercase and trimmed, and its full
                            // SSID becomes the name, which wins over a prefix match.
                            if (DataController.IsFactorySSID(scanResult.Ssid.ToLower().Trim()))
                            {
                                deviceName = scanResult.Ssid;
                            }
                            if (deviceName != null)
                            {
                                foundDevices.Add(new BrilerixDoorDevice
                                {
                                    Name = deviceName,
                                    SSID = scanResult.Ssid,
                                    CommunicationType = ReaderCommunicationType.Wifi
                                });
                            }
                        }
                        MessagingCenter.Send(foundDevices, Enum.GetName(typeof(Evbevio.MessageCenterMsgs), Evbevio.MessageCenterMsgs.ReaderScanWiFiResults));
                    }
                    // Reads the SSID only when the broadcast says the network is connected.
                    if (WifiManager.NetworkStateChangedAction == intent.Action)
                    {
                        NetworkInfo networkInfo = (NetworkInfo)intent.GetParcelableExtra(WifiManager.ExtraNetworkInfo);
                        NetworkInfo.DetailedState detailedState = networkInfo.GetDetailedState();
                        if (networkInfo.IsConnected || detailedState == NetworkInfo.DetailedState.Connected)
                        {
                            currentSsid = Rutine.CleanSSID(wifiManager.ConnectionInfo.SSID);
                        }
                    }
                    // Supplicant changes use the same completed-and-has-IP rule as
                    // GetCurrentSsidOfDevice.
                    if (WifiManager.SupplicantStateChangedAction == intent.Action)
                    {
                        currentSsid = GetCurrentSsidOfDevice();
                    }
                    // connectedSsid changes only when a non-null SSID different from the stored
                    // one was found.
                    if (currentSsid != null && connectedSsid != currentSsid)
                    {
                        connectedSsid = currentSsid;
                    }
                }
                catch (Exception e)
                {
#pragma warning disable CA1416
                    Crashes.TrackError(e);
#pragma warning restore CA1416
                }
            }
        }
    }
}
