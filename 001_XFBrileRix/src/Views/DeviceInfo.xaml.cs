/*
 * Shows details about the connected reader and its gateway, lets an admin share a text report, and
 * offers firmware upgrades. The constructor binds the page to the system settings, fills the
 * gateway labels from the connected door device and asks the device for gateway info. Sharing
 * works in steps: subscribe to LogDataChanged, clear the old log events and request all log data.
 * When the first change message arrives, ShareReaderInfo writes the settings, gateway values and
 * log to a cache file and opens the share sheet. Tapping the upgrade button opens at most one
 * FirmwareUpgradePopup, and that popup's events plus the base page's DeviceReset event drive
 * _inFirmwareUpdate, navigation and reloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Essentials = Xamarin.Essentials;

using Evbevio;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using XF_BrileRix.Messages;
using Rg.Plugins.Popup.Services;
using XF_BrileRix.ViewModels;

namespace XF_BrileRix.Views
{
    /// <summary>
    /// Defines the <see cref="DeviceInfo" />.
    /// </summary>
    public partial class DeviceInfo : AdminContentPage
    {
        #region Declarations

        /// <summary>
        /// Defines the _fwUpdateDialog.
        /// </summary>
        private FirmwareUpgradePopup _fwUpdateDialog = null;

        /// <summary>
        /// Defines the userAdd.
        /// </summary>
        private UserAddPopup userAdd;

        /// <summary>
        /// Defines the _inFirmwareUpdate.
        /// </summary>
        private bool _inFirmwareUpdate = false;

        /// <summary>
        /// ShareReaderInfo fills the placeholders {0} to {69} by position from its 70-element
        /// values array. A new line here needs a value at the matching array index, because
        /// string.Format throws FormatException when an index is past the end of the array. {52:F1}
        /// prints a numeric temperature with one decimal, so 23.46 becomes 23.5.
        /// </summary>
        private const string ReaderInfoFormat =
            "Mobile app version: {0}\r\nPhone info: {1} ({2}, {3})\r\n\r\n" +
            "Total users: {4}\r\nTotal fingerprints: {5}\r\nTotal NFC devices: {6}\r\nTotal keycodes: {7}\r\nTotal timers: {8}\r\nLED timer: {9}\r\n\r\n" +
            "Numpad code length: {10}\r\nBell key setting: {11}\r\nExternal key setting: {12}\r\nDoor locker counter: {13}\r\n\r\n" +
            "Reader model: {14}\r\nReader model no.: {15}\r\nControl unit model: {16}\r\nControl unit model no.: {17}\r\nDevice model no.: {18}\r\n" +
            "Extra data FPC: {19}\r\nProtocol version: {20}\r\nFirmware checksum: {21}\r\nFW version: {22}\r\nFW Update counter: {23}\r\nFW build: {24}\r\n" +
            "Main modul UID: {25}\r\nControl unit FW version: {26}\r\nControl unit FW build: {27}\r\nControl unit UID: {28}\r\nBT Stack version: {29}\r\n" +
            "Memory size: {30}\r\nMax FP no.: {31}\r\nFP sensor version: {32}\r\nFP sensor SW version:{33}\r\n\r\n" +
            "Integrated LED power: {34}\r\nExternal LED power: {35}\r\n\r\n" +
            "Numpad threshold: {36}\r\nBell threshold: {37}\r\n" +
            "LPMODE: {38}, TTD: {39}, ATD: {40}, DI: {41}, TRD: {42}, DHT: {43}, CHARGE_TIME: {44}, PULSE_SCALE: {45}, KEY_PRESS_TIME: {46}\r\n\r\n" +
            "Keyboard sensitivity level: {47}\r\n\r\n" +
            "Device date: {48}\r\nDevice up-time: {49} s\r\nMobile phone date: {50}\r\nReader name: {51}\r\nReader temperature: {52:F1}°C\r\n" +
            "Low FP Sensitivity: {53} ({54})\r\nBluetooth door open enabled: {55}\r\n\r\n" +
            "---------------------- Brilerix Gateway ---------------------- \r\n" +
            "Gateway Wifi SSID: {56}\r\nGateway Wifi Password: {57}\r\nGateway Wifi priority: {58}\r\nGateway connection: {59}\r\n" +
            "Gateway connect mode: {60}\r\nGateway NTP: {61}\r\nGateway Gateway_FirmwareVersion: {62}\r\nGateway Gateway_Model: {63}\r\n\r\n" +
            "MQTT broker URL: {64}\r\nMQTT broker port: {65}\r\nMQTT broker username: {66}\r\nMQTT broker password: {67}\r\n" +
            "MQTT broker clientID: {68}\r\nMQTT broker SecretKey: {69}\r\n" +
            "--------------------------------------------------------------\r\n";

        /// <summary>
        /// Holds seven placeholders for the geo data, and is appended to the report only when auto
        /// timers are available.
        /// </summary>
        private const string AutoTimerFormat =
            "\r\n\r\nLatitude: {0}\r\nLongitude: {1}\r\nAltitude: {2}\r\nAuto timer valid: {3}\r\nAuto timer status: {4}\r\nSunrise: {5}\r\nSunset: {6}";

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo"/> class.
        /// </summary>
        public DeviceInfo()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // The binding context is set before InitializeComponent, so the bindings created from
            // the XAML resolve against the system settings as soon as they are built.
            BindingContext = DataController.SystemSettings;

            // Creates the named elements such as BrilerixFooter and the gateway labels, so it must
            // run before any code below touches them.
            InitializeComponent();

            // MainDisplayInfo.Height is in pixels, so the footer is hidden on a 1280-pixel-high
            // display and stays visible on a 1920-pixel one.
            if (Essentials.DeviceDisplay.MainDisplayInfo.Height <= 1280)
            {
                this.BrilerixFooter.IsVisible = false;
            }

            // These are events of the base admin page, and the handler for the FPC error is empty.
            this.ErrorAtLastFPC += DeviceInfo_ErrorAtLastFPC;
            this.DeviceReset += AdminMenu_DeviceReset;

            // When no door device is connected, the gateway labels keep their XAML defaults and no
            // gateway info is requested.
            if (DataController.ReaderConnection.ConnectedDoorDevice != null)
            {
                lblGatewayFWVersion.Text = DataController.ReaderConnection.ConnectedDoorDevice.Gateway_FirmwareVersion;
                lblGatewayInternetCon.Text = DataController.ReaderConnection.ConnectedDoorDevice.Gateway_ConnectionStatus.ToString();
                lblGatewayBrokerCon.Text = DataController.ReaderConnection.ConnectedDoorDevice.MqttConnectionStatus.ToString();
                // Turns the subscription flag into the text SUCCESSFUL or FAILED instead of True
                // or False.
                lblGatewayBrokerTopicSubscription.Text = DataController.ReaderConnection.ConnectedDoorDevice.MqttSubscriptionSuccessful ? "SUCCESSFUL" : "FAILED";

                // Asks the connected device for current gateway information after the labels have
                // been filled from the values already cached.
                DataController.sendMessage_GetGatewayInfo();
            }
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// The OnAppearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// The OnDisappearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Drops the log subscription in case the page goes away before the log data arrives,
            // so ShareReaderInfo does not run for a page that is no longer shown.
            MessagingCenter.Unsubscribe<DataChanged>(this, MessageCenterMsgs.LogDataChanged.ToString());
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString());
        }
        #endregion

        #region Events

        /// <summary>
        /// The ShareDeviceInfo.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private async void ShareDeviceInfo(object sender, EventArgs e)
        {
            // Disabling the button first keeps a second tap from starting another log download
            // while this one is still running.
            btnShare.IsEnabled = false;

            // Marks the coming log download as a data sync and prepares the results UI before the
            // request is sent.
            DataController.DeviceLogEvents.DataSync = true;
            DataController.DeviceLogEvents.PrepareResultsUI();

            Device.BeginInvokeOnMainThread(() =>
            {
                btnShare.IsVisible = false;
                progressbarShare.IsVisible = true;
            });
            // The short await lets the main thread show the progress bar before the log work
            // begins.
            await Task.Delay(100);

            // The subscription is made before CallGetLogData below, so even a fast LogDataChanged
            // message is caught. The handler unsubscribes first, so the report is built only once
            // per tap.
            MessagingCenter.Subscribe<DataChanged>(this, MessageCenterMsgs.LogDataChanged.ToString(), (data) =>
            {
                MessagingCenter.Unsubscribe<DataChanged>(this, MessageCenterMsgs.LogDataChanged.ToString());

                // ShareReaderInfo is async void and is not awaited here, so the button is restored
                // below while the file write and share sheet are still in progress.
                ShareReaderInfo();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(500);
                    progressbarShare.IsVisible = false;
                    btnShare.IsVisible = true;
                    btnShare.IsEnabled = true;
                });
            });

            // Clearing the held events means the report contains only the log returned by the
            // request that follows.
            DataController.DeviceLogEvents.Clear();
            GC.Collect();

            // Requests every log event type. The LogDataChanged message that follows triggers the
            // handler above.
            DataController.CallGetLogData(LOG_EVENT_TYPE.ALL, 0);
        }

        private async void ShareReaderInfo()
        {
            // Supplies the reader name and all the gateway and MQTT fields in the report.
            BrilerixDoorDevice doorDevice = DataController.ReaderConnection.ConnectedDoorDevice;
            string fileName = "BrilerixReaderInfo.txt";
            // The file name is fixed and in the cache directory, so each share overwrites the file
            // from the previous one.
            string filePath = Path.Combine(FileSystem.CacheDirectory, fileName);

            // Each event becomes one line through its ToString, in LogEventListOrdered order, and
            // the column header is placed before them on the next line.
            string logData = string.Join<DeviceLogEvent>(Environment.NewLine, DataController.DeviceLogEvents.LogEventListOrdered);
            logData = string.Concat(DeviceLogEvent.HeaderToString(), Environment.NewLine, logData);

            // Takes the first timer flagged DoorLED and reports its Enabled flag as TRUE or FALSE.
            // It reports NONE when TimerList is null or when no timer drives the door LED.
            string ledTimer = DataController.DeviceTimers.TimerList?.ToList()?.FirstOrDefault(t => t.DoorLED)?.Enabled.ToString().ToUpper() ?? "NONE";

            var settings = DataController.SystemSettings;
            // The order of this array must match the numbered placeholders in ReaderInfoFormat.
            // For example, index 51 is the connected device name, which fills "Reader name: {51}".
            object[] values = new object[]
            {
                settings.AppVersion,
                DataController.PhoneInfo,
                Xamarin.Essentials.DeviceInfo.Model,
                Xamarin.Essentials.DeviceInfo.Idiom,
                DataController.Users.UserCount,
                DataController.Users.FingerprintCount,
                DataController.Users.NfcDeviceCount,
                DataController.Users.KeycodeCount,
                DataController.DeviceTimers.TimerCount,
                ledTimer,
                settings.KeyCodeLength,
                settings.BellKeySetting,
                settings.ExternalKeySetting,
                settings.Device_CounterMainLock,
                settings.Device_Model,
                settings.Device_Model_HW,
                settings.Device_Model_IO,
                settings.Device_Model_IO_HW,
                settings.Device_ModelNo,
                settings.Device_ExtraDataFSW,
                settings.Device_ProtocolVersion,
                settings.Device_FirmwareChecksum,
                settings.Device_MainModulFirmWareVersion,
                settings.Device_MainModulFirmWareUpdateCounter,
                settings.Device_MainModulFirmWareBuilded,
                settings.Device_MainModulFirmWareUID,
                settings.Device_IOModulFirmWareVersion,
                settings.Device_IOModulFirmWareBuilded,
                settings.Device_IOFirmWareUID,
                settings.Device_BluetoothStackVersion,
                settings.Device_DataStorage,
                settings.Device_MaxFP,
                settings.Device_FP,
                settings.Device_FP_SW,
                settings.IntegratedLEDPower,
                settings.ExternalLEDPower,
                settings.NumpadThresholdlevel,
                settings.BellThresholdlevel,
                settings.LP_MODE,
                settings.TTD,
                settings.ATD,
                settings.DI,
                settings.TRD,
                settings.DHT,
                settings.CHARGE_TIME,
                settings.PULSE_SCALE,
                settings.KEY_PRESS_TIME,
                settings.KeyboardThresholdlevel,
                settings.SysDateTime,
                settings.Device_UpTime,
                DateTime.Now,
                DataController.ReaderConnection.ConnectedDoorDevice.Name,
                settings.ReaderDeviceTemperature,
                settings.FPFAR_Low,
                StringExtensions.TrimStart(settings.FPFAR.ToString(), "FAR_1_"),
                settings.IOModulConnectionAlwaysOn,
                doorDevice.Gateway_AP_SSID,
                MaskSecret(doorDevice.Gateway_AP_Password),
                doorDevice.Gateway_Connection_WifiPriority,
                doorDevice.Gateway_Connection,
                doorDevice.Gateway_ConnectMode,
                doorDevice.Gateway_NTP,
                doorDevice.Gateway_FirmwareVersion,
                doorDevice.Gateway_Model,
                doorDevice.MqttBrokerUrl,
                doorDevice.MqttBrokerPort,
                doorDevice.MqttBrokerUsername,
                MaskSecret(doorDevice.MqttBrokerPassword),
                doorDevice.MqttClientID,
                MaskSecret(doorDevice.MqttSecretKey)
            };

            // The object array binds to the params argument of string.Format, so each element
            // fills the placeholder with its own index.
            string info = string.Format(ReaderInfoFormat, values);

            // Only models reporting auto timer support get the latitude, longitude and
            // sunrise/sunset block.
            if (settings.AutoTimerAvailable)
            {
                var geoData = settings.TimerGeoData;
                info += string.Format(AutoTimerFormat, geoData.Latitude, geoData.Longitude, geoData.Altitude, geoData.TimerValid, geoData.Status, geoData.Sunrise, geoData.Sunset);
            }

            // The log comes last, after the settings, the gateway block and the optional auto
            // timer block.
            info = string.Concat(info, "\r\n\r\nLog data:\r\n", logData);
            // WriteAllText replaces any existing file at this path with the new report.
            File.WriteAllText(filePath, info);

            // Opens the platform share sheet with the written file and returns once the share
            // request completes.
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = "Share brileRix reader info",
                File = new ShareFile(filePath)
            });

            GC.Collect();
        }

        /// <summary>
        /// A null or empty secret is returned unchanged, so the report still shows that no value is
        /// set. Any other value becomes eight asterisks whatever its length, so "abc" and a
        /// 40-character key both print as ********.
        /// </summary>
        private static string MaskSecret(string secret)
        {
            return string.IsNullOrEmpty(secret) ? secret : "********";
        }

        /// <summary>
        /// The DeviceInfo_ErrorAtLastFPC.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void DeviceInfo_ErrorAtLastFPC(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The btnCheckFirmwareUpgrade_OnTapped.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void btnCheckFirmwareUpgrade_OnTapped(object sender, EventArgs e)
        {
            // The door device is checked first, so when both it and the gateway have newer
            // firmware the popup opens for the door device (third argument false). The gateway is
            // offered only when the door device check returns false.
            if (this.CheckFirmwareVersion())
            {
                // The null check is repeated inside the main-thread callback because two quick
                // taps can queue two callbacks before either runs. Only the first one creates and
                // pushes a popup, and the Disappearing handler clears the field to allow the next
                // tap.
                if (_fwUpdateDialog == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_fwUpdateDialog == null)
                        {
                            _fwUpdateDialog = new FirmwareUpgradePopup(false, 17, false);
                            _fwUpdateDialog.UpdateStarted += _fwUpdateDialog_UpdateStarted;
                            _fwUpdateDialog.UpdateFinished += _fwUpdateDialog_UpdateFinished;
                            _fwUpdateDialog.Disappearing += _fwUpdateDialog_Disappearing;

                            PopupNavigation.Instance.PushAsync(_fwUpdateDialog, true);
                        }
                    });
                }
            }
            else if (DataController.SystemSettings.GatewayAvailable && this.CheckGatewayFirmwareVersion())
            {
                if (_fwUpdateDialog == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_fwUpdateDialog == null)
                        {
                            _fwUpdateDialog = new FirmwareUpgradePopup(false, 17, true);
                            _fwUpdateDialog.UpdateStarted += _fwUpdateDialog_UpdateStarted;
                            _fwUpdateDialog.UpdateFinished += _fwUpdateDialog_UpdateFinished;
                            _fwUpdateDialog.Disappearing += _fwUpdateDialog_Disappearing;

                            PopupNavigation.Instance.PushAsync(_fwUpdateDialog, true);
                        }
                    });
                }
            }
            else
            {
                // Shown when neither check finds newer firmware, which includes the case where a
                // data sync is in progress.
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.NoNewFirmwareText, StringResources.DialogButtonOKText);
            }
        }

        //Check door device firmware version
        private bool CheckFirmwareVersion()
        {
            // During a data sync, no update is ever reported.
            if (DataController.SystemSettings.DataSync)
            {
                return false;
            }

            // The main module is compared only when the IO model is not MODEL_IO_BT_SOLO. A
            // positive CompareFirmwareVersion result for the installed version against the latest
            // one counts as an update being available.
            if (DataController.SystemSettings.Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO && Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_MainModulFirmWareVersion, Rutine.GetLatestFirmwareVersion(DataController.SystemSettings.Device_Model, "17", DataController.SystemSettings.Device_Model_IO, false)) > 0)
            {
                return true;
            }
            else if (Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_IOModulFirmWareVersion, Rutine.GetLatestFirmwareVersion(null, "17", DataController.SystemSettings.Device_Model_IO, false)) > 0)
            {
                return true;
            }

            return false;
        }

        //Check gateway device firmware version
        private bool CheckGatewayFirmwareVersion()
        {
            if (DataController.SystemSettings.DataSync)
            {
                return false;
            }

            // Compares the installed gateway version against the latest gateway firmware, selected
            // by passing true as the last argument.
            if (Rutine.CompareFirmwareVersion(DataController.ReaderConnection.ConnectedDoorDevice.Gateway_FirmwareVersion, Rutine.GetLatestFirmwareVersion(null, null, null, true)) > 0)
            {
                return true;
            }

            return false;
        }

        private void _fwUpdateDialog_UpdateStarted(object sender, EventArgs e)
        {
            // Set when the popup reports that flashing has begun. It is cleared again by
            // UpdateFinished or by a reset with an error id.
            _inFirmwareUpdate = true;
        }

        private void _fwUpdateDialog_UpdateFinished(object sender, EventArgs e)
        {
            // The page is popped on the main thread because UpdateFinished may be raised from
            // another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsync();
            });

            Rutine.CloseAllPopups();

            // After the popups are closed, the data is reset, the update flag is cleared and
            // pinging is switched back on, in that order.
            DataController.ResetData(true);
            _inFirmwareUpdate = false;
            DataController.ReaderConnection.PingEnabled = true;
        }

        private void _fwUpdateDialog_Disappearing(object sender, EventArgs e)
        {
            // Clearing the field lets the next tap create a new popup. The old instance is not
            // unsubscribed from here.
            _fwUpdateDialog = null;
        }

        /// <summary>
        /// The AdminMenu_DeviceReset.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="ResponseEventArgs"/>.</param>
        private void AdminMenu_DeviceReset(object sender, ResponseEventArgs e)
        {
            // Ids 1 and 6 show the two success toasts. Ids 0, 2 to 5 and 7 to 10 clear the update
            // flag, show an alert containing the id and close all popups. Any other id only leads
            // to the reload below.
            switch (e.Id)
            {
                case 1:
                case 6:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Rutine.LongToast(StringResources.ToastFWUpgradeSuccess);
                        Rutine.ShortToast(StringResources.ToastFWUpgradeCheck);
                    });
                    break;
                case 0:
                case 2:
                case 3:
                case 4:
                case 5:
                case 7:
                case 8:
                case 9:
                case 10:
                    _inFirmwareUpdate = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(StringResources.ErrorTextLabel, string.Format(StringResources.ToastFWUpgradeError, e.Id), "Zapri");
                    });

                    Rutine.CloseAllPopups();
                    break;
                default:
                    break;
            }

            // Runs for every id, including those that fall to default. After a 2000 ms pause on
            // the main thread, it reloads the device info and turns pinging back on.
            Device.BeginInvokeOnMainThread(() =>
            {
                Thread.Sleep(2000);
                DataController.LoadDeviceInfo();
                DataController.ReaderConnection.PingEnabled = true;
            });
        }

        #endregion
    }
}
