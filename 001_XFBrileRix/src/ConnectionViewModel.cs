using System;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XF_BrileRix;
using XF_BrileRix.Common;
using XF_BrileRix.Model.Debug;


namespace XF_BrileRix
{
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
#pragma warning disable RECS0135 // Expression is always 'false'

    /// <summary>
    /// The connection view model where all to the Evbevio device or gateway connection are stored
    /// </summary>
    public class ConnectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Is pinging of the currently connected product enabled?
        /// </summary>
        private bool _pingEnabled = true;

        /// <summary>
        /// The state color of the navigation bar
        /// </summary>
        private Color stateColor = Color.FromHex("#E40000");


        #region presentation layer scan Listfelder und Debug Listfelder

        /// <summary>
        /// The not connected grey
        /// </summary>
        private const string NotConnectedStatusbarBackgroundColor = "#20E0E0E0";

        /// <summary>
        /// The connection progress orange
        /// </summary>
        private const string ConnectingStatusbarBackgroundColor = "#D0FFA500";

        /// <summary>
        /// The connection good green
        /// </summary>
        private const string ConnectedStatusbarBackgroundColor = "#C03CA24F";

        private BrilerixDoorDevice _connectedDoorDevice;

        /// <summary>
        /// Repräsentativ für alle Außentür-Reader(BLE) DoorReaders
        /// </summary>
        public ThreadSafeBindableCollection<BrilerixDoorDevice> BrilerixBleDoorDeviceList
        {
            get
            {
                return new ThreadSafeBindableCollection<BrilerixDoorDevice>(BrilerixDoorDevices.BrilerixDoorDeviceList.Where(d => d.CommunicationType == ReaderCommunicationType.BLE).ToList());
            }
        }

        public int BrilerixBleDoorDeviceViewListHeight => BrilerixBleDoorDeviceList.Count * 200;

        /// <summary>
        /// Repräsentativ für die mit einer Openpermission versehenen Außentür-Reader(BLE) DoorReaders
        /// </summary>
        public ThreadSafeBindableCollection<BrilerixDoorDevice> BrilerixBleOpenPermissionDeviceList
        {
            get
            {
                return new ThreadSafeBindableCollection<BrilerixDoorDevice>(BrilerixBleDoorDeviceList.Where(d => d.DoorOpenPermission).ToList());
            }
        }

        /// <summary>
        /// Repräsentativ für den ersten gefundenen DoorReader, der seinen Namen verändert hat
        /// </summary>
        public bool FoundNewBleRenamedDoorDevices1St => DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList.Count > 0 && !BluetoothPairedDoorReaders;

        public bool FoundNewBleRenamedDoorDevicesMore => DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList.Where(d => !BrilerixBleDoorDeviceList.Contains(d)).Count() > 0 && BluetoothPairedDoorReaders;

        #endregion

        /// <summary>
        /// The connected Brilerix BLE or Wifi Door device
        /// </summary>
        public BrilerixDoorDevice ConnectedDoorDevice
        {
            get { return _connectedDoorDevice; }
            set
            {
                var pastConnectedDoorDevice = _connectedDoorDevice;

                _connectedDoorDevice = value;
                OnPropertyChanged("ConnectedDoorDevice");
                OnPropertyChanged(nameof(BTDevice));

                if (value == null)
                {
                    pastConnectedDoorDevice?.StateChanged();
                    CommunicationType = CurrentCommunicationType.None;
                }
                else
                {
                    if (_connectedDoorDevice != null)
                    {
                        _connectedDoorDevice.StateChanged();

                        switch (_connectedDoorDevice.CommunicationType)
                        {
                            case ReaderCommunicationType.Wifi:
                                CommunicationType = CurrentCommunicationType.Wifi;
                                break;
                            case ReaderCommunicationType.BLE:
                                CommunicationType = CurrentCommunicationType.BLE;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
        }

        private CurrentCommunicationType _communicationType;

        /// <summary>
        /// The connection type is either BLE, WLAN, MQTT or 'none'
        /// </summary>
        public CurrentCommunicationType CommunicationType
        {
            get { return _communicationType; }
            set
            {
                if (value == _communicationType) return;
                _communicationType = value;
                OnPropertyChanged("CommunicationType");
                OnPropertyChanged("CommunicationTypeMqtt");
                OnPropertyChanged("GatewayExistNotMqttConnection");
            }
        }

        /// <summary>
        /// MQTT bool instead of enum
        /// </summary>
        public bool CommunicationTypeMqtt => CommunicationType == CurrentCommunicationType.MQTT;


        private bool _gatewayExistNotMqttConnection;

        /// <summary>
        /// True when the app is connected with a BTLE Gateway - but not tunneled on MQTT
        /// the BTLE reader will use the MQTT Broker to share the open clearance
        /// </summary>
        public bool GatewayExistNotMqttConnection => CommunicationType == CurrentCommunicationType.BLE && DataController.SystemSettings.GatewayAvailable;


        /// <summary>
        /// True, when a Bluetooth connection is available
        /// </summary>
        public bool BTDevice => ConnectedDoorDevice?.CommunicationType == ReaderCommunicationType.BLE;

        /// <summary>
        /// Observer for the current WiFi Connection Detail State
        /// </summary>
        public Evbevio.WifiConnectorState wifiConnectorState { get; set; }

        /// <summary>
        /// Is ping enabled?
        /// </summary>
        public bool PingEnabled
        {
            get { return _pingEnabled; }
            set
            {
                _pingEnabled = value;
                OnPropertyChanged("PingEnabled");
            }
        }


        private int msgCounter;

        /// <summary>
        /// The message counter
        /// </summary>
        public int MsgCounter
        {
            get { return msgCounter; }
            set
            {
                msgCounter = value;
                OnPropertyChanged("MsgCounter");
            }
        }


        /// <summary>
        /// NavigationBar color can be changed
        /// </summary>
        public Color StateColor
        {
            get { return stateColor; }
            set
            {
                stateColor = value;
                OnPropertyChanged("StateColor");
            }
        }

        private bool _dataSync;

        /// <summary>
        /// Is synchronization between the device and app in process?
        /// </summary>
        public bool DataSync
        {
            get { return _dataSync; }
            set
            {
                _dataSync = value;
                OnPropertyChanged("DataSync");
                OnPropertyChanged(nameof(ConnectionReadyAndNoDataSync));
                OnPropertyChanged(nameof(BluetoothPairedDoorReaders));
                OnPropertyChanged(nameof(OpenPermissionBleDoorReaders));
                OnPropertyChanged(nameof(ShowNfcActivateButtonIOS));
                OnPropertyChanged(nameof(NumberOfPairDoorReaders));
                OnPropertyChanged(nameof(FoundNewBleRenamedDoorDevices1St));
                OnPropertyChanged(nameof(FoundNewBleRenamedDoorDevicesMore));
                OnPropertyChanged(nameof(BrilerixBleOpenPermissionDeviceList));
                OnPropertyChanged(nameof(ShowNfcHelperMask));
            }
        }

        private Evbevio.WifiState _wifiConnectionState;

        /// <summary>
        /// Current connection state of the WiFi device
        /// Used by the UI to change appearance if is connected, disconnected or error
        /// </summary>
        public Evbevio.WifiState WifiConnectionState
        {
            get { return _wifiConnectionState; }
            set
            {
                _wifiConnectionState = value;

                Device.BeginInvokeOnMainThread(() =>
                {


                    switch (value)
                    {
                        case Evbevio.WifiState.Default:
                        case Evbevio.WifiState.WifiUnreachable:
                        case Evbevio.WifiState.WifiNotConnected:
                        case Evbevio.WifiState.WifiNoSelectedDevice:
                        case Evbevio.WifiState.WifiOff:
                            {
                                if (DataController.ReaderConnection.ConnectedDoorDevice != null && DataController.ReaderConnection.ConnectedDoorDevice?.CommunicationType != ReaderCommunicationType.Wifi)
                                {
                                    // do not update UI when new connection type from BLE is NONE but WIFI-disconnect is fired ...
                                    // this is normal when autoselection changes the connection type, just do not update UI!
                                    // Otherwise the New ConnectioType will blink in wrong colour !
                                    break;
                                }

                                // fix old WiFi State (otherwise can not connect MQTT)
                                // Hold the Wifi UI in state "disconnected" if system is set to BLE connection!
                                ConnectionImage = "signal_ns";
                                ConnectionUIText = Resources.StringResources.WifiStatusDisconnected;
                                ConnectionStatusbarBackgroundColor = NotConnectedStatusbarBackgroundColor;
                                break;
                            }

                        case Evbevio.WifiState.WifiNoRouteToHost:
                        case Evbevio.WifiState.WifiNetworkSubsystemIsDown:
                        case Evbevio.WifiState.WifiNonConnectedSocket:
                            {

                                if (DataController.ReaderConnection.ConnectedDoorDevice != null && DataController.ReaderConnection.ConnectedDoorDevice?.CommunicationType != ReaderCommunicationType.Wifi)
                                {
                                    // do not update UI when new connection type from BLE is NONE but WIFI-disconnect is fired ...
                                    // this is normal when autoselection changes the connection type, just do not update UI!
                                    // Otherwise the New ConnectioType will blink in wrong colour !
                                    break;
                                }

                                ConnectionImage = "signal_ns";
                                ConnectionUIText = Resources.StringResources.WifiStatusDisconnected;
                                ConnectionStatusbarBackgroundColor = NotConnectedStatusbarBackgroundColor;
                                break;

                            }

                        case Evbevio.WifiState.WifiConnecting:
                            ConnectionImage = "led_inprogress";
                            ConnectionUIText = Resources.StringResources.WifiStatusConnecting;
                            ConnectionStatusbarBackgroundColor = ConnectingStatusbarBackgroundColor;
                            break;

                        case Evbevio.WifiState.WifiConnected:
                            ConnectionImage = "led_connected";
                            ConnectionUIText = Resources.StringResources.WifiStatusConnected;
                            ConnectionStatusbarBackgroundColor = ConnectedStatusbarBackgroundColor;
                            break;

                    }


                    OnPropertyChanged("WifiConnectionState");
                    OnPropertyChanged("ConnectionReadyAndNoDataSync");
                    OnPropertyChanged("ReaderConnectionState");
                    OnPropertyChanged("ConnectionImage");
                    OnPropertyChanged("ConnectionUIText");
                    OnPropertyChanged("ConnectionStatusbarBackgroundColor");
                });


            }
        }

        private Evbevio.BTState _btConnectionState;

        /// <summary>
        /// Current connection state of the BLE device
        /// Used by the UI to change appearance if is connected, disconnected or error
        /// </summary>
        public Evbevio.BTState BTConnectionState
        {
            get { return _btConnectionState; }
            set
            {
                _btConnectionState = value;

                Device.BeginInvokeOnMainThread(() =>
                {


                    switch (value)
                    {
                        case Evbevio.BTState.Default:
                        case Evbevio.BTState.BTOn:
                        case Evbevio.BTState.BTUnknown:
                        case Evbevio.BTState.BTUnavailable:
                        case Evbevio.BTState.BTUnauthorized:
                        case Evbevio.BTState.BTUnreachable:
                        case Evbevio.BTState.BTDisconnected:
                        case Evbevio.BTState.BTNoSelectedDevice:
                        case Evbevio.BTState.BTDeviceNotFound:
                        case Evbevio.BTState.BTIORemovedPairingInfo:
                        case Evbevio.BTState.BTLocationIsOff:
                        case Evbevio.BTState.BTLocationIsOn:
                        case Evbevio.BTState.BTScanNewDeviceResults:
                        case Evbevio.BTState.BTOff:
                            // no established connection, show the disconnected state unless another connection type is active
                            if (DataController.ReaderConnection.ConnectedDoorDevice == null || DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType == ReaderCommunicationType.BLE)
                            {
                                ConnectionImage = "signal_ns";
                                ConnectionUIText = Resources.StringResources.WifiStatusDisconnected;
                                ConnectionStatusbarBackgroundColor = NotConnectedStatusbarBackgroundColor;
                            }
                            break;
                        case Evbevio.BTState.BTConnecting:
                            ConnectionImage = "led_inprogress";
                            ConnectionUIText = Resources.StringResources.WifiStatusConnecting;
                            ConnectionStatusbarBackgroundColor = ConnectingStatusbarBackgroundColor;
                            break;
                        case Evbevio.BTState.BTConnected:
                            ConnectionImage = "led_connected";
                            ConnectionUIText = Resources.StringResources.WifiStatusConnected;
                            ConnectionStatusbarBackgroundColor = ConnectedStatusbarBackgroundColor;
                            break;
                        case Evbevio.BTState.BTGeneralException:
                        case Evbevio.BTState.BTScanError:

                            if (DataController.ReaderConnection.ConnectedDoorDevice != null && DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType != ReaderCommunicationType.BLE)
                            {
                                // do not update UI when new connection type from BLE is NONE but WIFI-disconnect is fired ...
                                // this is normal when autoselection changes the connection type, just do not update UI!
                                // Otherwise the New ConnectioType will blink in wrong colour !
                                break;
                            }

                            ConnectionImage = "led_error";
                            ConnectionUIText = Resources.StringResources.WifiStatusDisconnected;
                            ConnectionStatusbarBackgroundColor = NotConnectedStatusbarBackgroundColor;

                            break;
                    }


                    OnPropertyChanged("BTConnectionState");
                    OnPropertyChanged("ConnectionReadyAndNoDataSync");
                    OnPropertyChanged("ReaderConnectionState");
                    OnPropertyChanged("ConnectionImage");
                    OnPropertyChanged("ConnectionUIText");
                    OnPropertyChanged("ConnectionStatusbarBackgroundColor");
                    OnPropertyChanged("BrilerixBleOpenPermissionDeviceList");
                });
            }
        }

        private Evbevio.MqttState _mqttConnectionState;

        /// <summary>
        /// Mqtt connection state
        /// </summary>
        public Evbevio.MqttState MqttConnectionState
        {
            get { return _mqttConnectionState; }
            set
            {
                _mqttConnectionState = value;

                Device.BeginInvokeOnMainThread(() =>
                {


                    switch (value)
                    {
                        case Evbevio.MqttState.Connecting:
                            ConnectionImage = "led_inprogress";
                            ConnectionUIText = Resources.StringResources.WifiStatusConnecting;
                            ConnectionStatusbarBackgroundColor = ConnectingStatusbarBackgroundColor;
                            break;

                        case Evbevio.MqttState.Connected:
                            ConnectionImage = "led_connected";
                            ConnectionUIText = Resources.StringResources.WifiStatusConnected;
                            ConnectionStatusbarBackgroundColor = ConnectedStatusbarBackgroundColor;
                            break;

                        case Evbevio.MqttState.GeneralException:
                            if (
                                DataController.ReaderConnection.ConnectedDoorDevice != null && DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType != ReaderCommunicationType.BLE)
                            {
                                // do not update UI when new connection type from BLE is NONE but WIFI-disconnect is fired ...
                                // this is normal when autoselection changes the connection type, just do not update UI!
                                // Otherwise the New ConnectioType will blink in wrong colour !
                                break;
                            }

                            ConnectionImage = "led_error";
                            ConnectionUIText = Resources.StringResources.WifiStatusDisconnected;
                            ConnectionStatusbarBackgroundColor = NotConnectedStatusbarBackgroundColor;

                            break;

                        // MQTT could not connect
                        case Evbevio.MqttState.Unreachable:
                        case Evbevio.MqttState.Disconnected:
                            if (
                                DataController.ReaderConnection.ConnectedDoorDevice != null && DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType != ReaderCommunicationType.BLE)
                            {
                                // do not update UI when new connection type from BLE is NONE but WIFI-disconnect is fired ...
                                // this is normal when autoselection changes the connection type, just do not update UI!
                                // Otherwise the New ConnectioType will blink in wrong colour !
                                break;
                            }
                            ConnectionImage = "signal_ns";
                            ConnectionUIText = Resources.StringResources.WifiStatusDisconnected;
                            ConnectionStatusbarBackgroundColor = NotConnectedStatusbarBackgroundColor;
                            break;
                    }


                    OnPropertyChanged("MqttConnectionState");
                    OnPropertyChanged("ConnectionReadyAndNoDataSync");
                    OnPropertyChanged("ReaderConnectionState");
                    OnPropertyChanged("ConnectionImage");
                    OnPropertyChanged("ConnectionUIText");
                    OnPropertyChanged("ConnectionStatusbarBackgroundColor");
                    OnPropertyChanged("BrilerixBleOpenPermissionDeviceList");
                });
            }
        }

        /// <summary>
        /// Is the reader ready to do something?
        /// Used for internal decisions if we can proceed with our event flow or if we should wait
        /// </summary>
        public Evbevio.ReaderState ReaderConnectionState
        {
            get
            {
                var result = Evbevio.ReaderState.Disconnected;

                var wifistate = WifiConnectionState;
                switch (wifistate)
                {
                    case Evbevio.WifiState.WifiConnected:
                        result = Evbevio.ReaderState.Connected;
                        break;

                    case Evbevio.WifiState.WifiNoRouteToHost:
                    case Evbevio.WifiState.WifiNetworkSubsystemIsDown:
                    case Evbevio.WifiState.WifiNonConnectedSocket:
                        result = Evbevio.ReaderState.Error;
                        break;

                    case Evbevio.WifiState.WifiConnecting:
                        result = Evbevio.ReaderState.Connecting;
                        break;
                }


                var btstate = BTConnectionState;
                switch (btstate)
                {
                    case Evbevio.BTState.BTConnected:
                        result = Evbevio.ReaderState.Connected;
                        break;

                    case Evbevio.BTState.BTGeneralException:
                    case Evbevio.BTState.BTScanError:
                        if (result != Evbevio.ReaderState.Connected)
                        {
                            result = Evbevio.ReaderState.Error;
                        }
                        break;

                    case Evbevio.BTState.BTConnecting:
                        result = Evbevio.ReaderState.Connecting;
                        break;
                }


                var mqttState = MqttConnectionState;
                switch (mqttState)
                {
                    case Evbevio.MqttState.Connected:
                        result = Evbevio.ReaderState.Connected;
                        break;

                    case Evbevio.MqttState.GeneralException:
                        if (result != Evbevio.ReaderState.Connected)
                        {
                            result = Evbevio.ReaderState.Error;
                        }
                        break;
                    case Evbevio.MqttState.Unreachable:
                        if (result != Evbevio.ReaderState.Connected)
                        {
                            result = Evbevio.ReaderState.Error;
                        }

                        break;
                    case Evbevio.MqttState.Connecting:
                        result = Evbevio.ReaderState.Connecting;
                        break;
                    default:
                        break;
                }

                return result;
            }
        }



        /// <summary>
        /// Helper function that generates a strong password for the customers smartphone WiFi
        /// this password is generated and sent to the reader with the WLAN config
        /// it allows the reader to send events to the app when it is not in the local WiFi
        /// </summary>
        /// <returns></returns>
        public static string GeneratePasswordAP()
        {
            return Rutine.GenerateAlphaNumPassword(8);
        }


        private string _connectionImage = "signal_ns";

        /// <summary>
        /// Shows the connection info image
        /// </summary>
        public string ConnectionImage
        {
            get
            {
                double? rssi = null;

                var d = ConnectedDoorDevice;

                if (d == null)
                {
                    // Check if there is a signle device discovered
                    if (DataController.ReaderConnection.BrilerixBleDoorDeviceList.Where(d => d.Available == true).Count() == 1)
                    {
                        d = DataController.ReaderConnection.BrilerixBleDoorDeviceList.Where(d => d.Available == true).FirstOrDefault();
                        if (d != null)
                        {
                            rssi = d.RSSI;
                        }
                    }
                }
                else
                {
                    rssi = d.RSSI;
                }


                if (d != null && d.CommunicationType == ReaderCommunicationType.BLE)
                {
                    if (rssi >= -60)
                        return "signal_4";
                    if (rssi >= -70)
                        return "signal_3";
                    if (rssi >= -80)
                        return "signal_2";
                    if (rssi >= -85)
                        return "signal_1";
                    if (rssi >= -90)
                        return "signal_0";

                    return "signal_ns";
                }

                return _connectionImage;
            }
            set
            {
                _connectionImage = value;
                OnPropertyChanged("ConnectionImage");
            }
        }

        private string _connectionText = Resources.StringResources.WifiStatusDisconnected;

        /// <summary>
        /// Shows the connection info text
        /// </summary>
        public string ConnectionUIText
        {
            get { return _connectionText; }
            set
            {
                _connectionText = value;
                OnPropertyChanged("ConnectionUIText");
            }
        }

        private string _connectionStatusbarBackgroundColor = NotConnectedStatusbarBackgroundColor;

        /// <summary>
        /// Shows the connection status bar background color
        /// </summary>
        public string ConnectionStatusbarBackgroundColor
        {
            get { return _connectionStatusbarBackgroundColor; }
            set
            {
                _connectionStatusbarBackgroundColor = value;
                OnPropertyChanged("ConnectionStatusbarBackgroundColor");
            }
        }

        /// <summary>
        /// True if a WiFi manager connector is still running
        /// </summary>
        public bool WIFIManagerStarted { get; set; }


        /// <summary>
        /// Determines if a reader is connected and no synchronization is in process
        /// When this is true, we can receive events
        /// Everything else is not relevant; an event is needed and only an established connection
        /// </summary>
        public bool ConnectionReadyAndNoDataSync
        {
            get
            {
                return !DataSync && ReaderConnectionState == Evbevio.ReaderState.Connected;
            }
        }

        private bool _isRefreshing;

        /// <summary>
        /// True, when a pull to refresh should be executed
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// True, if the WifiManager is ready to start.
        /// </summary>
        public bool WIFIManagerIsRunning { get; set; }

        /// <summary>
        /// Is the Ble-Manager up and running?
        /// </summary>
        public bool BLEManagerIsRunning { get; set; }

        private string initSequenceDebug = "/";

        public string InitSequenceDebug
        {
            get { return initSequenceDebug; }
            set
            {
                initSequenceDebug = value;

                InitSequenceLoadingPercent = InitSequenceLoadingPercent + InitLoadStep;


                Device.BeginInvokeOnMainThread(() =>
                {
                    OnPropertyChanged("InitSequenceDebug");
                });

            }
        }

        /// <summary>
        /// Init step should be 4 (net 100% max with 25*4 Repeats)
        /// </summary>
        public static readonly decimal InitLoadStep = 0.04M;

        private decimal initSequenceLoadingPercent;

        public decimal InitSequenceLoadingPercent
        {
            get { return initSequenceLoadingPercent; }
            set
            {
                initSequenceLoadingPercent = value;

                Device.BeginInvokeOnMainThread(() =>
                {
                    OnPropertyChanged("InitSequenceLoadingPercent");
                });

            }
        }

        private decimal _bleSignalPower;

        public decimal BleSignalPower
        {
            get { return _bleSignalPower; }
            set
            {
                _bleSignalPower = value;
                OnPropertyChanged("BleSignalPower");
            }
        }

        private int _mtuSize = 244;

        public int MtuSize
        {
            get { return _mtuSize; }
            set
            {
                _mtuSize = value;
                OnPropertyChanged("MtuSize");
            }
        }

        private string _variable2;

        public string Variable2
        {
            get { return _variable2; }
            set
            {
                _variable2 = value;
                OnPropertyChanged("Variable2");
            }
        }

        private string _bleDeviceName;

        public string BleDeviceName
        {
            get { return _bleDeviceName; }
            set
            {
                _bleDeviceName = value;
                OnPropertyChanged("BleDeviceName");
            }
        }



        private ThreadSafeBindableCollection<BleDebugInfoRecord> _bleDebugList = new ThreadSafeBindableCollection<BleDebugInfoRecord>();
        public ThreadSafeBindableCollection<BleDebugInfoRecord> BleDebugList
        {
            get { return _bleDebugList; }
            set
            {

                _bleDebugList = value;
                OnPropertyChanged("BleDebugList");


            }
        }


        public bool RssiDebug { get; set; }


        private bool _autoOpeningByGeofencingRulesEnabled = true;
        /// <summary>
        /// Dose the App automatically open the reader (when the geofenn rules are fullfiled)
        /// </summary>
        public bool AutoOpeningByGeofencingRulesEnabled
        {
            get { return _autoOpeningByGeofencingRulesEnabled; }
            set
            {
                _autoOpeningByGeofencingRulesEnabled = value;
                OnPropertyChanged(nameof(AutoOpeningByGeofencingRulesEnabled));
            }
        }

        #region current door reader devices


        /// <summary>
        /// True, when Brilerix Bluetooth devices are paired
        /// </summary>
        public bool BluetoothPairedDoorReaders => BrilerixDoorDevices.BrilerixDoorDeviceList.Any(d => d.CommunicationType == ReaderCommunicationType.BLE);

        /// <summary>
        /// True, when Brilerix Bluetooth permitted OpenDevices are paired
        /// </summary>
        public bool OpenPermissionBleDoorReaders => BrilerixDoorDevices.BrilerixDoorDeviceList.Any(d => d.CommunicationType == ReaderCommunicationType.BLE && d.DoorOpenPermission);

        public bool ShowNfcHelperMask => !OpenPermissionBleDoorReaders && !FoundNewBleRenamedDoorDevices1St;

        public bool ShowNfcActivateButtonIOS => OpenPermissionBleDoorReaders && Device.RuntimePlatform == "iOS";

        /// <summary>
        /// How many Brilerix Bluetooth devices are paired
        /// </summary>
        public int NumberOfPairDoorReaders => BrilerixDoorDevices.BrilerixDoorDeviceList.Count(d => d.CommunicationType == ReaderCommunicationType.BLE);



        /// <summary>
        /// The devices houses
        /// </summary>
        public readonly BrilerixDoorDeviceViewModel BrilerixDoorDevices = new BrilerixDoorDeviceViewModel();

        #endregion

        public ConnectionViewModel()
        {
            BrilerixDoorDevices.BrilerixDoorDeviceList.CollectionChanged += BrilerixDoorDeviceList_CollectionChanged;
            BrilerixDoorDevices.FoundDoorDeviceList.CollectionChanged += FoundDoorDeviceList_CollectionChanged;
        }

        private void FoundDoorDeviceList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(FoundNewBleRenamedDoorDevices1St));
            OnPropertyChanged(nameof(FoundNewBleRenamedDoorDevicesMore));
            OnPropertyChanged(nameof(ShowNfcHelperMask));
        }

        private void BrilerixDoorDeviceList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(BluetoothPairedDoorReaders));
            OnPropertyChanged(nameof(OpenPermissionBleDoorReaders));
            OnPropertyChanged(nameof(ShowNfcActivateButtonIOS));
            OnPropertyChanged(nameof(NumberOfPairDoorReaders));
            OnPropertyChanged(nameof(BrilerixBleDoorDeviceList));
            OnPropertyChanged(nameof(BrilerixBleOpenPermissionDeviceList));
            OnPropertyChanged(nameof(FoundNewBleRenamedDoorDevices1St));
            OnPropertyChanged(nameof(FoundNewBleRenamedDoorDevicesMore));
            OnPropertyChanged(nameof(ShowNfcHelperMask));
            OnPropertyChanged(nameof(BrilerixBleDoorDeviceViewListHeight));
        }

        public void RSSIChanged()
        {
            OnPropertyChanged(nameof(ConnectionImage));
        }
    }

}
