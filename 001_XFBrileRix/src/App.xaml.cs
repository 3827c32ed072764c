/*
 * Starts the door app: it sets the locale, requests the permissions the saved readers need, and
 * then, on a background task, waits for the local reader list to load, hooks Bluetooth adapter
 * state changes and starts the BLE manager when the adapter is on. Most coordination goes through
 * MessagingCenter. Start and stop messages drive the Wi-Fi and BLE managers, and the BT
 * device-list subscription merges each scan result into the shared reader lists held by
 * DataController, marking readers available or not and updating their signal values. Lifecycle
 * callbacks set DataController.IsUIUp, broadcast the UI status, restart scans and log the state to
 * App Center Analytics. The local started flags and the running flags in DataController stop a
 * manager from being started twice, so the stop methods must clear them before a restart can
 * happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using System.IO;
using Plugin.BLE;
using Xamarin.Essentials;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;
using XF_BrileRix.Services;
using XF_BrileRix.Views;
using System.Runtime.InteropServices;

namespace XF_BrileRix
{
    public partial class App : Application, IDisposable
    {
        public const int ConnectionRetryTimeout = 10000;
        #region private Members
        /// <summary>
        /// These payloads are reused for every start and stop send. Receivers subscribe by payload
        /// type together with the matching message key.
        /// </summary>
        private readonly StartWIFIManager _startWIFIManager = new StartWIFIManager();
        private readonly StopWIFIManager _stopWIFIManager = new StopWIFIManager();
        private readonly StartBTManager _startBTManager = new StartBTManager();
        private readonly StopBTManager _stopBTManager = new StopBTManager();
        private readonly String _readerListLock = "";
        /// <summary>
        /// _locationCheckerStop asks the running timer callback to end on its next tick.
        /// _locationCheckerStarted stops StartLocationChecker from creating a second timer while
        /// one is active.
        /// </summary>
        private bool _locationCheckerStop = false;
        private bool _locationCheckerStarted = false;
        /// <summary>
        /// Set by the adapter-on path and by the StartBTManager handler. A repeated On state
        /// therefore does not call StartBLEManager again. Only StopBLEConnection clears it, so
        /// turning Bluetooth off and back on does not restart the manager.
        /// </summary>
        private bool _bleManagerStarted = false;
        /// <summary>
        /// Created lazily by the StartBTManager subscription and disposed in StopBLEConnection.
        /// Null means no BLE service exists yet.
        /// </summary>
        private BLE_service BLEservice;
        /// <summary>
        /// On each tick, the location checker compares the live location state against this value.
        /// </summary>
        private bool IsLocationAvailable { get; set; }

        #endregion

        public static IGeolocationService GeolocationService { get; set; }

        public App()
        {
            InitializeComponent();

            DataController.iOSNFCDialogCancelled = true;

            // default to wifi communication
            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.WifiNoSelectedDevice;

            // The locale is set before anything else, including the MainPage built at the end of
            // the constructor.
            var loc = DependencyService.Get<ILocalize>();
            Rutine.SetLocale(loc.GetPreferredLanguage());

            DataController.StartSubscription();

            // With no saved readers, the first two permission flags are both set. Otherwise each
            // communication type in use gets its own request: BLE readers use the first flag and
            // Wi-Fi readers the second. A list holding both kinds therefore triggers two separate
            // requests.
            if (DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Count == 0)
            {
                Rutine.RequestPermissions(true, true, false, true);
            }
            else
            {
                if (DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Any(d => d.CommunicationType == ReaderCommunicationType.BLE))
                {
                    Rutine.RequestPermissions(true, false, false, true);
                }

                if (DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Any(d => d.CommunicationType == ReaderCommunicationType.Wifi))
                {
                    Rutine.RequestPermissions(false, true, false, true);
                }

            }

            // This runs off the UI thread, so the constructor returns and sets MainPage while the
            // reader list is still loading from local storage.
            Task.Run(async () =>
            {
                // wait for doordevices to load
                await DataController.ReaderConnection.BrilerixDoorDevices.LoadDoorDeviceListLocal();

                // Polls every 100 ms until DataSync drops, so the checks below work on the synced
                // list. There is no time limit on this wait.
                while (DataController.ReaderConnection.BrilerixDoorDevices.DataSync)
                    await Task.Delay(100);

                // The handler is attached only after loading, so adapter changes made before this
                // point raise no call here. The current state is read explicitly below to cover
                // that gap.
                CrossBluetoothLE.Current.StateChanged += Current_StateChanged;

                if (DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Any(d => d.CommunicationType == ReaderCommunicationType.BLE && d.DoorOpenPermission))
                {
                    DataController.iOSNFCDialogCancelled = true;
                }

                // Geofencing counts as active when any saved reader has a non-zero DoorOpenMode. A
                // null anywhere in the chain gives false.
                DataController.IsGeofenceActive = DataController.ReaderConnection?.BrilerixDoorDevices?.BrilerixDoorDeviceList?.Any(d => d.DoorOpenMode != 0) ?? false;

                // If the adapter is already on, no StateChanged event will arrive for it, so the
                // On path is run directly.
                if (CrossBluetoothLE.Current.State == BluetoothState.On)
                {
                    BleAdapterManager(CrossBluetoothLE.Current.State);
                }
                else
                {
                    DataController.BLEStatus.IsBLEEnabled = false;
                }


                // With no saved readers, or when BluetoothPairedDoorReaders is set, and only when
                // the adapter is on, a nested task opens location settings if needed. It then
                // waits for the BLE permissions before raising the UI status.
                if (DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Count == 0 ||
                   DataController.ReaderConnection.BluetoothPairedDoorReaders)
                {
                    if (CrossBluetoothLE.Current.State == BluetoothState.On)
                    {

                        Task.Run(async () =>
                        {
                            Rutine.OpenLocationSettingIfNecessary();

                            // Polls every 500 ms with no limit. The UI-up flag and message are
                            // therefore sent from this task only once the BLE permission check
                            // passes.
                            while (Rutine.PermissionsCheck(true, false, false) != Rutine.PermissionCheckResult.Ok)
                            {
                                await Task.Delay(500);
                            }

                            DataController.IsUIUp = true;
                            MessagingCenter.Send<UIEvent>(new UIEvent { IsUIUp = true }, Evbevio.MessageCenterMsgs.UIStatus.ToString());
                        });
                    }
                }
            });

            // The platform's geofence tells of the phone entering and leaving the area; each goes to the location log.
            if (GeolocationService != null)
            {
                GeolocationService.EnteredArea += EnteredAreaLocation;
                GeolocationService.LeftArea += LeftAreaLocation;
            }

            // Scan results are handled from construction on, before the BLE manager is started.
            SubscribeToBTConnectionStateChanges();

            MainPage = new NavigationPage(new MainView());

            // Logged when the constructor finishes. The background loading task above may still be
            // running at this point.
            Analytics.TrackEvent("UI",
                new Dictionary<string, string>(){
                        { "CurrentState", "INIT FINISHED" } });
        }

        /// <summary>
        /// The plugin raises this on each adapter state change, and only the new state is passed
        /// on.
        /// </summary>
        private void Current_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            BleAdapterManager(e.NewState);
        }

        /// <summary>
        /// Only On and Off change anything. The transitional and unknown states leave flags and
        /// lists as they are.
        /// </summary>
        private void BleAdapterManager(BluetoothState state)
        {
            switch (state)
            {
                case BluetoothState.Unknown:
                    break;
                case BluetoothState.Unavailable:
                    break;
                case BluetoothState.Unauthorized:
                    break;
                case BluetoothState.TurningOn:
                    break;
                case BluetoothState.On:
                    DataController.BLEStatus.IsBLEEnabled = true;

                    // The manager is started only on the first On state after launch or after
                    // StopBLEConnection. StartBLEManager also returns early while
                    // BLEManagerIsRunning is set.
                    if (_bleManagerStarted == false)
                    {
                        _bleManagerStarted = true;
                        ((App)Current).StartBLEManager();
                    }

                    // if some communications are postponed right after BT initialization try it again!

                    Rutine.OpenLocationSettingIfNecessary();

                    // On Android 11 and later, the platform service is asked for the BLE
                    // permission before the permission check below.
                    if (Xamarin.Forms.Device.RuntimePlatform == Device.Android &&
                        Xamarin.Essentials.DeviceInfo.Version.Major >= 11)
                    {
                        DependencyService.Get<IFeatureService>().BlePermission();
                        Task.Delay(1000);
                    }

                    // A scan is requested only when the BLE permission check passes. Otherwise
                    // nothing scans until a later trigger, such as OnResume, a location change or
                    // a BT disconnect event.
                    if (Rutine.PermissionsCheck(true, false, false) == Rutine.PermissionCheckResult.Ok)
                    {
                        // start BT scan if all permissions are given
                        MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.ScanBTDevices.ToString());
                    }
                    break;
                case BluetoothState.TurningOff:
                    break;
                case BluetoothState.Off:
                    DataController.BLEStatus.IsBLEEnabled = false;

                    // With the adapter off, every reader marked available is flipped to
                    // unavailable. ToList copies the matches before their flags change, so the
                    // Where is not enumerated while it is being modified.
                    DataController.ReaderConnection?.BrilerixDoorDevices?.BrilerixDoorDeviceList?.
                        Where(d => d.Available).ToList().ForEach(d => d.Available = false);
                    break;
            }
        }

        /// <summary>
        /// While the UI is up, polls location once per second on the UI timer and restarts the BLE
        /// scan once location becomes usable with permissions in place.
        /// </summary>
        private void StartLocationChecker()
        {
            if (_locationCheckerStarted == false)
            {
                _locationCheckerStop = false;
                _locationCheckerStarted = true;

                Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                {
                    // Returning false ends the Device.StartTimer loop. OnSleep sets the stop flag
                    // and clears IsUIUp, so either one ends the checker on the next tick.
                    if (_locationCheckerStop || DataController.IsUIUp == false)
                    {
                        // UI hidden, kill location checker
                        return false;
                    }

                    var loc = DependencyService.Get<IFeatureService>().IsLocationAvailable();

                    // Both tests compare the live value with IsLocationAvailable. If location is
                    // off and the stored value is also false, the location-off event is sent on
                    // every tick. Any difference between the two, for example live true against
                    // stored false, goes to the next branch.
                    if (loc == false && IsLocationAvailable == loc)
                    {
                        // location state changed
                        MessagingCenter.Send(new BTEvent { State = Evbevio.BTState.BTLocationIsOff }, Evbevio.MessageCenterMsgs.BTEvent.ToString());
                    }
                    else if (IsLocationAvailable != loc)
                    {
                        // location state changed
                        if (Rutine.PermissionsCheck(true, false, false) == Rutine.PermissionCheckResult.Ok)
                        {
                            // Location-on is announced first. A background task then stops the
                            // scan after 200 ms and starts it again 1 s later, so the new scan
                            // runs with location available.
                            MessagingCenter.Send(new BTEvent { State = Evbevio.BTState.BTLocationIsOn }, Evbevio.MessageCenterMsgs.BTEvent.ToString());
                            Task.Run(async () =>
                            {
                                await Task.Delay(200);
                                MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.StopScanBTDevices.ToString());
                                await Task.Delay(1000);
                                MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.ScanBTDevices.ToString());
                            });

                            // Both flags are reset and the timer ends itself, so a later OnResume
                            // can start a fresh checker.
                            _locationCheckerStop = true;
                            _locationCheckerStarted = false;
                            return false;
                        }
                    }

                    return true;
                });
            }
        }

        protected override async void OnStart()
        {
            System.Console.WriteLine("JOHNDOE  OnStart");
        }
        /// <summary>
        /// Checks the always-on location permission on Android only. It runs on the main thread
        /// because it shows an alert through MainPage.
        /// </summary>
        public void CheckAlwaysLocationPermissions(bool disconnect)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
                    return;

                var statusLocation = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();
                // If the permission is not granted, the user is warned and asked once. If it is
                // still denied, the app settings open and the main window is closed. When
                // disconnect is true, the adapter is disconnected whenever the first check failed,
                // even if the second request succeeds.
                if (statusLocation != PermissionStatus.Granted)
                {
                    await MainPage.DisplayAlert("Opozorilo", "V nastavitvah aplikacije morate dovoliti stalen dostop do lokacije! Ponovno zaženite aplikacijo, ko bo omogočen stalen dostop do lokacije.", "OK");
                    await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationAlways>();

                    statusLocation = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();
                    if (statusLocation != PermissionStatus.Granted)
                    {
                        Xamarin.Essentials.AppInfo.ShowSettingsUI();
                        System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                    }

                    if(disconnect)
                        Rutine.DisconnectCommunicationAdapter();
                }
            });
        }

        /// <summary>
        /// Stops the refresh timer and ends the location checker. Clearing IsUIUp and broadcasting
        /// the UI status tells subscribers that the app is now in the background.
        /// </summary>
        protected override void OnSleep()
        {
            DataController.SystemSettings.StopRefreshTimer();

            _locationCheckerStop = true;
            DataController.IsUIUp = false;
            MessagingCenter.Send(new UIEvent { IsUIUp = false }, Evbevio.MessageCenterMsgs.UIStatus.ToString());

            Analytics.TrackEvent("UI",
                new Dictionary<string, string>(){
                        { "CurrentState", "SLEEP" } });
        }

        /// <summary>
        /// Mirrors OnSleep. It restarts the refresh timer and marks the UI up, then either scans
        /// straight away or, without BLE permissions, starts the location checker, which requests
        /// the scan once location is usable.
        /// </summary>
        protected override void OnResume()
        {
            DataController.SystemSettings.InitRefreshTimer();

            DataController.IsUIUp = true;

            MessagingCenter.Send(new UIEvent { IsUIUp = true }, Evbevio.MessageCenterMsgs.UIStatus.ToString());

            // send BT  scan

            if (Rutine.PermissionsCheck(true, false, false) == Rutine.PermissionCheckResult.Ok)
            {
                MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.ScanBTDevices.ToString());
            }
            else
            {
                StartLocationChecker();
            }

            Analytics.TrackEvent("UI",
                new Dictionary<string, string>(){
                        { "CurrentState", "RESUME" } });
        }

        /// <summary>
        /// WIFIManagerIsRunning guards against a double start. The Wi-Fi state subscription is
        /// registered before the start message is sent.
        /// </summary>
        public void StartWifiConnection()
        {
            if (DataController.ReaderConnection.WIFIManagerIsRunning == false)
            {
                DataController.ReaderConnection.WIFIManagerIsRunning = true;
                SubscribeToConnectionStateChanges(ReaderCommunicationType.Wifi);

                DataController.ReaderConnection.ConnectionImage = "led_inprogress.png";

                MessagingCenter.Send(_startWIFIManager, Evbevio.MessageCenterMsgs.StartWIFIManager.ToString());
            }
        }

        /// <summary>
        /// Clears the running flag, tells the manager to stop and drops the Wi-Fi state
        /// subscription. Calling it when the manager is not running does nothing.
        /// </summary>
        public void StopWifiConnection()
        {
            if (DataController.ReaderConnection.WIFIManagerIsRunning)
            {
                DataController.ReaderConnection.WIFIManagerIsRunning = false;
                MessagingCenter.Send(_stopWIFIManager, Evbevio.MessageCenterMsgs.StopWIFIManager.ToString());
                MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString());
            }
        }

        /// <summary>
        /// Returns at once while BLEManagerIsRunning is set. On Android with asForegroundService
        /// true, the StartBTManager handler is not wired and no start message is sent, so this call
        /// only sets the flag and the subscriptions.
        /// </summary>
        public void StartBLEManager(bool asForegroundService = false)
        {
            if (DataController.ReaderConnection.BLEManagerIsRunning)
            {
                return;
            }

            DataController.ReaderConnection.BLEManagerIsRunning = true;

            if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS || asForegroundService == false)
                WireUpBLEManager();

            SubscribeToConnectionStateChanges(ReaderCommunicationType.BLE);
            SubscribeToBTConnectionStateChanges();

            DataController.ReaderConnection.ConnectionImage = "";

            // Start BLEmanager
            if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS || asForegroundService == false)
                MessagingCenter.Send(_startBTManager, Evbevio.MessageCenterMsgs.StartBTManager.ToString());
        }

        public void StopBLEConnection()
        {
            // A connected BLE device is cleared even when the manager is not running. The stop
            // message, unsubscriptions and service disposal run only while it is running.
            if (DataController.ReaderConnection?.ConnectedDoorDevice?.CommunicationType == ReaderCommunicationType.BLE)
            {
                DataController.ReaderConnection.ConnectedDoorDevice = null;
            }

            if (DataController.ReaderConnection.BLEManagerIsRunning)
            {
                DataController.ReaderConnection.BLEManagerIsRunning = false;
                MessagingCenter.Send(_stopBTManager, Evbevio.MessageCenterMsgs.StopBTManager.ToString());
                UnsubscribeToBLEManager();
                UnsubscribeToBTConnectionStateChanges();
                BLEservice?.Dispose();
                BLEservice = null;
            }

            // Cleared last, so the next adapter-on event can start BLE again.
            _bleManagerStarted = false;
        }

        /// <summary>
        /// Registers the state handler for one transport. StartWifiConnection and StartBLEManager
        /// each call it before sending their start message.
        /// </summary>
        private void SubscribeToConnectionStateChanges(ReaderCommunicationType communicationType)
        {
            switch (communicationType)
            {
                case ReaderCommunicationType.Wifi:
                    MessagingCenter.Subscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString(),
                    message =>
                    {
                        switch (message.WifiConnectionState)
                        {
                            // These Wi-Fi states describe socket or route errors and ask for a
                            // reconnect. WifiUnreachable stops the Wi-Fi manager instead, and
                            // other states are ignored.
                            case Evbevio.WifiState.WifiNotConnected:
                            case Evbevio.WifiState.WifiNoRouteToHost:
                            case Evbevio.WifiState.WifiNetworkSubsystemIsDown:
                            case Evbevio.WifiState.WifiNonConnectedSocket:
                            case Evbevio.WifiState.WifiGeneralSocketException:
                                ReconnectWifi();
                                break;
                            case Evbevio.WifiState.WifiUnreachable:
                                StopWifiConnection();
                                break;
                        }
                    });
                    break;
                case ReaderCommunicationType.BLE:
                    MessagingCenter.Subscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.BTEvent.ToString(), result =>
                    {
                        switch (result.State)
                        {
                            // After a BLE disconnect, a fresh scan is requested so that readers in
                            // range show up again. A request left without a response only shows a
                            // toast.
                            case Evbevio.BTState.BTDisconnected:
                                MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.ScanBTDevices.ToString());
                                break;
                            case Evbevio.BTState.BTRequestWithoutResponse:
                                Rutine.LongToast("Communication error");
                                break;
                            case Evbevio.BTState.BTConnected:
                                break;
                        }
                    });
                    break;
            }

        }

        /// <summary>
        /// Merges each scan result list into the shared reader lists. A null or empty list marks
        /// every available reader unavailable with RSSI -100 and removes BLE entries from both
        /// found lists. A non-empty list matches readers by UUID plus a name compared trimmed and
        /// upper-cased.
        /// </summary>
        private void SubscribeToBTConnectionStateChanges()
        {
            MessagingCenter.Subscribe<BTEvent, List<BrilerixDoorDevice>>(this, Evbevio.MessageCenterMsgs.BTDevicesList.ToString(),
                (sender, resultList) =>
                {
                    if (resultList == null || resultList.Count == 0)
                    {
                        DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.ToList().
                            Where(d => d.Available).ToList().ForEach(d =>
                            {
                                d.Available = false;
                                d.RSSI = -100;
                            });

                        DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList.RemoveAll(d => d.CommunicationType == ReaderCommunicationType.BLE);

                        DataController.ReaderConnection.BrilerixDoorDevices.FoundNewDoorDeviceList.RemoveAll(d => d.CommunicationType == ReaderCommunicationType.BLE);
                    }

                    var existingList = new List<BrilerixDoorDevice>();

                    if (resultList != null && resultList.Count > 0)
                    {
                        // existingList holds the saved BLE readers seen in this scan (one saved
                        // without its Bluetooth id yet by its name alone). It is built once, before the per-entry loop, under the lock on the BLE reader list.
                        lock (DataController.ReaderConnection.BrilerixBleDoorDeviceList)
                        {
                            existingList = DataController.ReaderConnection.BrilerixBleDoorDeviceList
                                .Where(d1 => resultList.Any(d => (d1.DeviceUuid == d.DeviceUuid || d1.DeviceUuid == Guid.Empty) && d1.Name.Trim().ToUpper() == d.Name.Trim().ToUpper())).ToList();
                        }
                    }

                    resultList?.ToList().ForEach(d =>
                    {

                        // For a matching reader, signal values are rounded to one decimal, so
                        // -67.46 becomes -67.5. Busy is set only on a change from false to true,
                        // so an already running busy countdown is not restarted by every scan.
                        var doorDevice = DataController.ReaderConnection.BrilerixBleDoorDeviceList.FirstOrDefault(d1 => d1.DeviceUuid == d.DeviceUuid && d1.Name.Trim().ToUpper() == d.Name.Trim().ToUpper());
                        if (doorDevice != null)
                        {
                            doorDevice.RSSI = Math.Round(d.RSSI, 1);
                            doorDevice.RSSITouch = Math.Round(d.RssiTouch, 1);
                            if (!doorDevice.Busy && d.Busy)
                            {
                                doorDevice.SetBusy(d.BussyTimerLeft);
                            }
                        }


                        // This runs for each scan entry. A seen reader with an empty UUID
                        // therefore takes the UUID, RSSI and, if it lacks one, the BLE device of
                        // the first entry processed, after which its UUID is no longer empty.
                        existingList.Where(d1 => d1.DeviceUuid == Guid.Empty).ForEach(d1 =>
                        {
                            d1.DeviceUuid = d.DeviceUuid;
                            d1.RSSI = d.RSSI;
                            if (d1.BleDevice == null)
                            {
                                d1.BleDevice = d.BleDevice;
                            }
                        });

                        // Every saved reader that appeared in this scan is marked available.
                        existingList.Where(d6 => d6.Available == false)
                            .ForEach(d3 =>
                            {
                                d3.Available = true;
                            });

                        lock (DataController.ReaderConnection.BrilerixBleDoorDeviceList)
                        {
                            // Saved readers that are missing from this scan and still marked
                            // available become unavailable with RSSI -100. This repeats for each
                            // scan entry with the same outcome.
                            DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.ToList().Where(d4 => !existingList.Contains(d4) && d4.Available).ToList().
                                ForEach(d5 =>
                                {
                                    d5.Available = false;
                                    d5.RSSI = -100;
                                });
                        }

                        // scan for new factory setup devices
                        if (d.IsFactorySSID())
                        {
                            // Factory-setup readers are added to FoundNewDoorDeviceList on the
                            // main thread, under that list's lock, unless an entry with the same
                            // UUID and upper-cased name is already in it or already saved. Entries
                            // that are no longer factory-setup are then removed.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lock (DataController.ReaderConnection.BrilerixDoorDevices.FoundNewDoorDeviceList)
                                {

                                    if (DataController.ReaderConnection.BrilerixDoorDevices.FoundNewDoorDeviceList.Any(d1 =>
                                            d1.DeviceUuid == d.DeviceUuid && d1.Name.ToUpper() == d.Name.ToUpper() && d1.CommunicationType == ReaderCommunicationType.BLE) == false)
                                    {
                                        if (DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Any(d1 =>
                                       d1.DeviceUuid == d.DeviceUuid && d1.Name.ToUpper() == d.Name.ToUpper() && d1.CommunicationType == ReaderCommunicationType.BLE) == false)
                                        {
                                            DataController.ReaderConnection.BrilerixDoorDevices.FoundNewDoorDeviceList.Add(d);
                                        }
                                    }

                                    DataController.ReaderConnection.BrilerixDoorDevices.FoundNewDoorDeviceList
                                        .RemoveAll(a => a.IsFactorySSID() == false);

                                }
                            });
                        }

                        // scan for prepaired devices
                        if (d.IsFactorySSID() == false)
                        {
                            // Readers that are already set up but not saved go to
                            // FoundDoorDeviceList after the same duplicate checks. These checks
                            // compare names upper-cased but untrimmed. Factory-setup entries are
                            // then removed from this list.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lock (DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList)
                                {

                                    if (DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList.Any(d1 =>
                                            d1.DeviceUuid == d.DeviceUuid && d1.Name.ToUpper() == d.Name.ToUpper() && d1.CommunicationType == ReaderCommunicationType.BLE) == false)
                                    {
                                        if (DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Any(d1 => d1.DeviceUuid == d.DeviceUuid &&
                                            d1.Name.ToUpper() == d.Name.ToUpper() && d1.CommunicationType == ReaderCommunicationType.BLE) == false)
                                        {
                                            DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList.Add(d);
                                        }
                                    }

                                    DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList
                                        .RemoveAll(c => c.IsFactorySSID());
                                }
                            });
                        }

                    });

                    // Sent after every list, including empty ones. The found-list updates were
                    // only queued to the main thread, so they may still be pending when receivers
                    // react.
                    MessagingCenter.Send(new BTEvent { State = Evbevio.BTState.BTScanNewDeviceResults }, Evbevio.MessageCenterMsgs.BTEvent.ToString());

                }
            );
        }

        private void UnsubscribeToBTConnectionStateChanges()
        {
            // Only the device-list subscription is removed. The other BLE handlers are dropped in
            // UnsubscribeToBLEManager.
            MessagingCenter.Unsubscribe<BTEvent, List<BrilerixDoorDevice>>(this, Evbevio.MessageCenterMsgs.BTDevicesList.ToString());
        }

        /// <summary>
        /// Removes every BLE-related subscription held by this App, including the BTEvent handler
        /// registered by SubscribeToConnectionStateChanges.
        /// </summary>
        private void UnsubscribeToBLEManager()
        {
            MessagingCenter.Unsubscribe<StopBTManager>(this, Evbevio.MessageCenterMsgs.StopBTManager.ToString());
            MessagingCenter.Unsubscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.ScanBTDevices.ToString());
            MessagingCenter.Unsubscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.StopScanBTDevices.ToString());
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(this, Evbevio.MessageCenterMsgs.ConnectToBleDevice.ToString());
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(this, Evbevio.MessageCenterMsgs.DisconnectBleDevice.ToString());
            MessagingCenter.Unsubscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.BTEvent.ToString());
            MessagingCenter.Unsubscribe<BTEvent, ThreadSafeBindableCollection<BrilerixDoorDevice>>(this, Evbevio.MessageCenterMsgs.BTDevicesList.ToString());
        }

        /// <summary>
        /// Asks the Wi-Fi side to try connecting again and shows the no-signal image in the
        /// meantime.
        /// </summary>
        private void ReconnectWifi()
        {
            MessagingCenter.Send<object, bool>(this, Evbevio.MessageCenterMsgs.TryToConnectWifi.ToString(), true);
            DataController.ReaderConnection.ConnectionImage = "signal_ns";
        }

        protected void OnBackButtonPressed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The BLE service is created only when a StartBTManager message arrives while none exists.
        /// Creating it also marks the UI up and broadcasts that status.
        /// </summary>
        private void WireUpBLEManager()
        {
            MessagingCenter.Subscribe<StartBTManager>(this, Evbevio.MessageCenterMsgs.StartBTManager.ToString(),
            (message) =>
            {
                if (BLEservice == null)
                {
                    _bleManagerStarted = true;
                    BLEservice = new BLE_service(false);

                    DataController.IsUIUp = true;
                    MessagingCenter.Send(new UIEvent { IsUIUp = true }, Evbevio.MessageCenterMsgs.UIStatus.ToString());
                }
            });
        }

        /// <summary>
        /// Disconnects the current reader according to the current communication type, or stops
        /// Wi-Fi when no reader is connected. It then clears the connected device and, by default,
        /// starts a new BLE scan.
        /// </summary>
        public void StopConnectionManagers(bool startScan = true)
        {
            if (DataController.ReaderConnection.ConnectedDoorDevice != null)
            {
                switch (DataController.ReaderConnection.CommunicationType)
                {
                    case CurrentCommunicationType.Wifi:
                        StopWifiConnection();
                        break;
                    case CurrentCommunicationType.BLE:
                        if (DataController.ReaderConnection.ConnectedDoorDevice != null)
                            MessagingCenter.Send(DataController.ReaderConnection.ConnectedDoorDevice, Evbevio.MessageCenterMsgs.DisconnectBleDevice.ToString());
                        break;
                    case CurrentCommunicationType.MQTT:
                        MessagingCenter.Send(DataController.ReaderConnection.ConnectedDoorDevice, Evbevio.MessageCenterMsgs.DisconnectMqttDevice.ToString());
                        break;
                }
            }
            else
            {
                StopWifiConnection();
            }

            DataController.ReaderConnection.ConnectedDoorDevice = null;


            if (startScan)
            {
                // start BT scan
                MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.ScanBTDevices.ToString());
            }
        }

        /// <summary>
        /// Stops both the BLE and the Wi-Fi connection when an unhandled exception is reported.
        /// </summary>
        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            StopBLEConnection();
            StopWifiConnection();
        }

        /// <summary>
        /// Stops any running scan and logs the disposed state. No subscriptions are removed here.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.StopScanBTDevices.ToString());

            Analytics.TrackEvent("UI",
                new Dictionary<string, string>(){
                        { "CurrentState", "DISPOSED" } });
        }

        /// <summary>
        /// Appends one geofence entry line, with coordinates and timestamp, to a text file in the
        /// documents folder, then sends a refresh message. Any failure, such as a file write error,
        /// is swallowed.
        /// </summary>
        private void EnteredAreaLocation(object sender, GeolocationEventArgs e)
        {
            try
            {
                var filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LocationStorage.txt");
                File.AppendAllText(filename, $"GEOFENCE in : Lat={e.Latitude}, Long={e.Longitude}, Cas: {e.Timestamp.ToString("dd.MM.yyyy HH:mm:ss")} {Environment.NewLine}");

                MessagingCenter.Send(this, "refresh");
            }
            catch (Exception ex)
            {
                // ignored
            }
        }

        /// <summary>
        /// Works like EnteredAreaLocation but writes an exit entry to the same file before sending
        /// refresh.
        /// </summary>
        private void LeftAreaLocation(object sender, GeolocationEventArgs e)
        {
            try
            {
                var filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LocationStorage.txt");
                File.AppendAllText(filename, $"GEOFENCE out : Lat={e.Latitude}, Long={e.Longitude}, Cas: {e.Timestamp.ToString("dd.MM.yyyy HH:mm:ss")} {Environment.NewLine}");

                MessagingCenter.Send(this, "refresh");
            }
            catch (Exception ex)
            {
                // ignored
            }
        }
    }

}
