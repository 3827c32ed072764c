using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareUpgradePopup : PopupPage
    {
        /// <summary>
        /// Complete image of the target currently being uploaded. Each UploadFirmware call replaces
        /// it, and MC_PacketsDownload and UploadPacket slice packets out of it.
        /// </summary>
        private byte[] _fileContent;
        private string _modulDesc;
        /// <summary>
        /// Set in the constructor when the version jump carries a factory-reset warning.
        /// OnDisappearing checks it to drop the connected device from the saved list after a
        /// successful upload.
        /// </summary>
        private bool factoryResetRequired = false;
        
        /// <summary>
        /// True from the moment an upload is requested until MC_PacketsDownload starts sending
        /// packets. WaitToUploadComplete keeps polling while it is true, so an init request that
        /// never gets a SUCCESS reply ends only through that method's timeouts.
        /// </summary>
        private bool _uploadInit = false;
        /// <summary>
        /// Taken from the constructor's force argument. When force and gateway are both passed, it
        /// is cleared and _forceUploadGWMode is set instead, so forcing applies to the gateway
        /// only.
        /// </summary>
        private bool _forceUploadMode = false;
        private bool _forceUploadGWMode = false;
        private bool _forceUploadBEP = false;

        /// <summary>
        /// Version strings as reported by the device and stored in settings. They are compared
        /// against the FirmwareFile descriptors below. A null descriptor means that target is not
        /// offered, and CheckFirmwareExceptions uses this to suppress a target.
        /// </summary>
        private string currentFirmwareVersionMain;
        private string currentFirmwareVersionIO;
        private string currentFirmwareVersionGateway;
        private FirmwareFile latestFirmwareVersionMain;
        private FirmwareFile latestFirmwareVersionIO;
        private FirmwareFile latestFirmwareVersionGateway;
        /// <summary>
        /// Hard cap on one target's wait in WaitToUploadComplete, counted from the start of that
        /// wait and covering the init handshake plus every packet.
        /// </summary>
        private const int FirmwareUpdateTimeout = 900000; // 15min
        /// <summary>
        /// Longest allowed gap between packet responses before WaitToUploadComplete aborts.
        /// ParseResponse also sleeps this long after a wrong packet confirmation.
        /// </summary>
        private const int ReaderBulkUploadTimeout = 40000; // 40s
        /// <summary>
        /// Success reports the final UI outcome: OnSuccess sets it and OnFailedUI clears it.
        /// UploadSuccess is set once the end-of-transfer step or a SET_SYSTEM_INFO SUCCESS reply is
        /// reached, and OnCancel and OnDisappearing read it.
        /// </summary>
        public bool Success { get; set; } 
        public bool UploadSuccess { get; set; }
        
        /// <summary>
        /// Upload type of the transfer in progress. ParseResponse overwrites it with the type
        /// recovered from the matching request, so it reflects the last init reply rather than the
        /// last UploadFirmware call.
        /// </summary>
        private Evbevio.UPLOAD_TYPE _uploadType;
        /// <summary>
        /// Countdown of packets still to confirm: total-1 when a transfer starts and -1 when none
        /// is running. The packet index sent is total - _currentPacketNo - 1, while the id sent
        /// with it is _currentPacketNo itself.
        /// </summary>
        private int _currentPacketNo = -1;
        /// <summary>
        /// Slice size used instead of the settings packet size when the connected device
        /// communicates over BLE.
        /// </summary>
        private int _blePacketSize = 1024;
        /// <summary>
        /// Version string used by CheckFirmwareExceptions and OnConfirm as the boundary for the
        /// intermediate upgrade paths. It also builds the resource file name of that image.
        /// </summary>
        private const string _last5Version = "1.5.89";
        /// <summary>
        /// Static, so these counters are shared by every instance of the popup. MC_PacketsDownload
        /// resets them at the start of each transfer.
        /// </summary>
        private static int _packetSize;
        private static int _physicalPacketSize;
        private static int _totalPacketsNumber;
        private static int _packetPosition;
        /// <summary>
        /// Set when WaitToUploadComplete times out, so late CONFIRMED replies are ignored. Only the
        /// next MC_PacketsDownload clears it.
        /// </summary>
        private static bool _uploadCanceled;
        /// <summary>
        /// Time of the latest packet response. WaitToUploadComplete measures the 40 s response gap
        /// from this value.
        /// </summary>
        private DateTime startPacketUpload = DateTime.Now;
        
        /// <summary>
        /// Static flag set when the gateway upload starts. It selects the gateway texts in
        /// UpgradeDone and stops ParseResponse from disconnecting the device on the final EOT
        /// reply.
        /// </summary>
        private static bool _gwFirmwareUpdate = false;
        /// <summary>
        /// Bus chosen by UploadFirmware: GATEWAY for gateway images and IO for all others. Every
        /// packet and the final EOT message reuse it.
        /// </summary>
        private Evbevio.MSG_BUS _bus;

        /// <summary>
        /// UpdateStarted is raised each time an image is loaded and its init message is sent.
        /// UpdateFinished is raised by CloseAllPopup, and by OnCancel only after a successful
        /// upload.
        /// </summary>
        public event EventHandler UpdateStarted, UpdateFinished;
        
        /// <summary>
        /// When true, ParseResponse skips init replies of the combined main-and-IO type. This keeps
        /// the pre-init sent before a main-only upload from starting a packet transfer.
        /// </summary>
        private bool _ignoreMainIOInitMessage = false;
        

        /// <summary>
        /// Collects current and target versions for the main, IO and gateway targets, then lets
        /// CheckFirmwareExceptions override the targets. If nothing is forced and all three version
        /// comparisons return 0, it closes all popups and returns before InitializeComponent, so
        /// none of the controls are set up. Otherwise it fills the detail label and, for two
        /// version jumps, replaces the description with a red factory-reset warning and enlarges
        /// the frame. For example, a current main version of 1.4.12 with a 1.5.x target triggers
        /// the first warning.
        /// </summary>
        public FirmwareUpgradePopup(bool force = false, int? bepVersion = null, bool gateway = false)
        {
            _forceUploadMode = force;
            if(force && gateway)
            {
                _forceUploadMode = false;
                _forceUploadGWMode = true;
            }

            // Device fingerprint software version string. Further down, only the number before its
            // first dot is compared with 17.
            string bepStr = DataController.SystemSettings.Device_FP_SW;
            // BT_SOLO devices get no main target here, so latestFirmwareVersionMain stays null for
            // them.
            if (DataController.SystemSettings.Device_Model_IO != Evbevio.MODELS_IO.MODEL_IO_BT_SOLO)
            {
                latestFirmwareVersionMain = Rutine.GetLatestFirmwareVersion(DataController.SystemSettings.Device_Model, "17", DataController.SystemSettings.Device_Model_IO);
            }

            latestFirmwareVersionIO = Rutine.GetLatestFirmwareVersion(io: DataController.SystemSettings.Device_Model_IO);
            if (gateway)
            {
                latestFirmwareVersionGateway = Rutine.GetLatestFirmwareVersion(io: DataController.SystemSettings.Device_Model_IO, gateway: true);
            }

            currentFirmwareVersionMain = DataController.SystemSettings.Device_MainModulFirmWareVersion;
            currentFirmwareVersionIO = DataController.SystemSettings.Device_IOModulFirmWareVersion;
            // Gateway version comes from the connected door device rather than from settings, and
            // ConnectedDoorDevice is dereferenced even when no gateway was requested.
            currentFirmwareVersionGateway = DataController.ReaderConnection.ConnectedDoorDevice.Gateway_FirmwareVersion;

            if (gateway)
            {
                // "0.0.0" or a blank string means no gateway is reported. Clearing the descriptor
                // makes every later gateway comparison and the gateway branch in OnConfirm skip
                // it.
                if (currentFirmwareVersionGateway == "0.0.0" || string.IsNullOrWhiteSpace(currentFirmwareVersionGateway))
                {
                    gateway = false;
                    latestFirmwareVersionGateway = null;
                }
            }

            // Every check here must return 0 for the popup to close. A forced mode always keeps it
            // open, even when the versions already match.
            if (!(_forceUploadMode || _forceUploadGWMode) && Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, latestFirmwareVersionMain) == 0 && Rutine.CompareFirmwareVersion(currentFirmwareVersionIO, latestFirmwareVersionIO) == 0 && Rutine.CompareFirmwareVersion(currentFirmwareVersionGateway, latestFirmwareVersionGateway) == 0)
            {
                Rutine.CloseAllPopups();
                return;
            }

            InitializeComponent();
            IsAnimationEnabled = false;
            progressBar.IsVisible = false;

            // Target version used for the factory-reset check. It is the main target unless a
            // gateway target was kept, and it can be null when the main target is absent.
            var latestVersion = latestFirmwareVersionMain?.VersionArray;

            if (gateway && latestFirmwareVersionGateway != null)
            {
                latestVersion = latestFirmwareVersionGateway?.VersionArray;
            }

            // Splits the current main version into integers, for example "1.4.12" into [1, 4, 12].
            // A non-numeric part makes Convert.ToInt32 throw FormatException, and a null version
            // string fails on Split.
            var currentVersionArray = currentFirmwareVersionMain.Split('.').ToList().ConvertAll(c => Convert.ToInt32(c)); 
            lblProgress.IsVisible = false;
            // Must run before the first SetUpgradeLabelDetails call, because it can replace or
            // null the target descriptors that the label reads.
            CheckFirmwareExceptions();
            SetUpgradeLabelDetails(false, false, false, _forceUploadMode, _forceUploadMode, _forceUploadGWMode);
            // Warns when the current main version is 1.x with minor below 5 and the target minor
            // is 5 or more. For example, current 1.4.12 against target 1.5.89 gives 1 == 1, 4 < 5
            // and 5 >= 5.
            if (latestVersion != null && currentVersionArray[0] == 1 && currentVersionArray[1] < 5 && latestVersion[1] >= 5)
            {
                factoryResetRequired = true;
                lblDesc.Text = $"{StringResources.DialogWarningTitle.ToUpper()}: {String.Format(StringResources.FirmwareUpgradeFactoryResetRequiredHelp, Environment.NewLine)}";
                lblDesc.TextColor = Color.Red;
                FrameContainer.HeightRequest = 450;
            }

            // Second warning: the caller passed bepVersion 17, the fingerprint version's first
            // number is below 17 (for example "16.2" gives 16), and the main target is 1.x with
            // minor above 5, as in 1.6.5. This text replaces the first warning if both apply.
            if (bepVersion == 17 && bepStr != null && Convert.ToInt32(bepStr.Split('.').FirstOrDefault()) < 17 && latestFirmwareVersionMain != null && latestFirmwareVersionMain.VersionArray[0] == 1 && latestFirmwareVersionMain.VersionArray[1] > 5)
            {
                factoryResetRequired = true;
                SetUpgradeLabelDetails(false, false, false, _forceUploadBEP, _forceUploadMode, _forceUploadGWMode);
                lblDesc.Text = $"{StringResources.DialogWarningTitle.ToUpper()}: {String.Format(StringResources.FirmwareUpgradeFactoryResetRequiredHelpBEP17, Environment.NewLine)}";
                lblDesc.TextColor = Color.Red;
                FrameContainer.HeightRequest = 450;
            }
        }

        /// <summary>
        /// Overrides the targets for intermediate upgrade steps. The first case points the main
        /// target at the _last5Version image in embedded resources and drops the IO target. For
        /// model mark "ab" the file name becomes SmartHandle_1_5_b89_model_AB_BEP09.imgmain. The
        /// second case, for IO models other than the three BT variants, fixes the IO target at
        /// 1.2.41 and drops the main target. BT_SOLO devices finally lose any main target, whatever
        /// the earlier cases set.
        /// </summary>
        void CheckFirmwareExceptions()
        {
            if (Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, "1.4.0") <= 0 && Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, _last5Version) > 0)
            {
                // The model mark is upper-cased before it goes into the resource file name, so the
                // file name must use the upper-case form.
                var modelMarkStr = DataController.SystemSettings.DeviceModelMark.ToUpper();
                var last5VersionStr = _last5Version;
                var doorControlV5 = last5VersionStr.Split('.').ToList().ConvertAll(v => Convert.ToInt32(v));
                var fwFile = new FirmwareFile { FileName = $"SmartHandle_{doorControlV5[0]}_{doorControlV5[1]}_b{doorControlV5[2]}_model_{modelMarkStr}_BEP09.imgmain", Folder = FirmwareFolder.Resources, Version = last5VersionStr, VersionArray = doorControlV5.ToArray() };
                latestFirmwareVersionMain = fwFile;
                latestFirmwareVersionIO = null;
            }

            // Both cases can match in sequence. When they do, the second one nulls the main target
            // that the first one just set, leaving only the IO target.
            if (DataController.SystemSettings.Device_Model_IO != Evbevio.MODELS_IO.MODEL_IO_BT && DataController.SystemSettings.Device_Model_IO != Evbevio.MODELS_IO.MODEL_IO_BT_v2 && DataController.SystemSettings.Device_Model_IO != Evbevio.MODELS_IO.MODEL_IO_BT_SOLO
                                                                                        && Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, _last5Version) <= 0 && Rutine.CompareFirmwareVersion(currentFirmwareVersionIO, "1.2.41") > 0)
            {
                var modelStr = "IO";
                // The IO model part of the file name is fixed to "IO", giving
                // SmartHandle_1_2_b41_model_IO.imgio for every matching device.
                var fwFile = new FirmwareFile { FileName = $"SmartHandle_1_2_b41_model_{modelStr}.imgio", Folder = FirmwareFolder.Resources, Version = "1.2.41", VersionArray = new[]{1,2,41} }; 
                latestFirmwareVersionIO = fwFile;
                latestFirmwareVersionMain = null;
            }

            if (DataController.SystemSettings.Device_Model_IO == Evbevio.MODELS_IO.MODEL_IO_BT_SOLO)
            {
                latestFirmwareVersionMain = null;
            }
        }

        /// <summary>
        /// Rebuilds lblDetails as one formatted block per target: a module name line, a
        /// current-version line and a new-version line. A target is listed when its version
        /// comparison is positive, or when its force flag is set and a descriptor exists. The main,
        /// io and gateway flags make the section being uploaded bold black and leave the others
        /// gray. isModuleAdded adds a blank line between sections.
        /// </summary>
        void SetUpgradeLabelDetails(bool main = false, bool io = false, bool gateway = false, bool forceMain = false, bool forceIO = false, bool forceGW = false)
        {
            var fs = new FormattedString();
            var isModuleAdded = false;

            var fontAttribute = FontAttributes.None;
            var fontColor = Color.Black;

            // Add Main Module Version
            if ((forceMain && latestFirmwareVersionMain != null) || Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, latestFirmwareVersionMain) > 0)
            {
                // Marks that a section exists, so the IO and gateway sections begin with a
                // separating newline.
                isModuleAdded = true;

                if (main)
                {
                    fontAttribute = FontAttributes.Bold;
                    fontColor = Color.Black;
                }
                else
                {
                    fontAttribute = FontAttributes.None;
                    fontColor = Color.Gray;
                }

                // The main section is always the first one, so building a new FormattedString here
                // discards nothing.
                fs = new FormattedString
                {
                    Spans =
                    {
                        new Span()
                        {
                            Text = StringResources.ModuleLabel + ": " +
                                   StringResources.FingerprintReaderLabel,
                            FontAttributes = fontAttribute, ForegroundColor = fontColor
                        },
                        new Span() {Text = Environment.NewLine},
                        new Span()
                        {
                            Text = StringResources.CurrentFirmwareVersion + ": " + currentFirmwareVersionMain,
                            FontAttributes = fontAttribute,
                            ForegroundColor = fontColor
                        },
                        new Span() {Text = Environment.NewLine},
                        new Span()
                        {
                            Text = StringResources.NewFirmwareVersion + ": " + latestFirmwareVersionMain?.Version,
                            FontAttributes = fontAttribute,
                            ForegroundColor = fontColor
                        },
                        new Span() {Text = Environment.NewLine}
                    }
                };
            }

            // Add IO Module Version
            if ((forceIO && latestFirmwareVersionIO != null) || Rutine.CompareFirmwareVersion(currentFirmwareVersionIO, latestFirmwareVersionIO) > 0)
            {
                // Font settings are recomputed for each section, so one section's highlight does
                // not carry over to the next.
                if (io)
                {
                    fontAttribute = FontAttributes.Bold;
                    fontColor = Color.Black;
                }
                else
                {
                    fontAttribute = FontAttributes.None;
                    fontColor = Color.Gray;
                }

                // A newline is added only when a section already exists above, so the block never
                // starts with an empty line.
                if (isModuleAdded) fs.Spans.Add(new Span() { Text = Environment.NewLine });
                fs.Spans.Add(new Span() { Text = StringResources.ModuleLabel + ": " + StringResources.IOModulControlUnitLabel, FontAttributes = fontAttribute, ForegroundColor = fontColor});
                fs.Spans.Add(new Span(){Text = Environment.NewLine});
                fs.Spans.Add(new Span() { Text = StringResources.CurrentFirmwareVersion + ": " + currentFirmwareVersionIO, FontAttributes = fontAttribute, ForegroundColor = fontColor});
                fs.Spans.Add(new Span(){Text = Environment.NewLine});
                fs.Spans.Add(new Span() { Text = StringResources.NewFirmwareVersion + ": " + latestFirmwareVersionIO?.Version, FontAttributes = fontAttribute, ForegroundColor = fontColor});

                // Set after the IO spans, so a following gateway section is separated from it.
                isModuleAdded = true;
            }

            //Gateway firmware
            if ((forceGW && latestFirmwareVersionGateway != null) || Rutine.CompareFirmwareVersion(currentFirmwareVersionGateway, latestFirmwareVersionGateway) > 0)
            {
                // Highlighted only while the gateway image is being uploaded, when OnConfirm
                // passes gateway=true.
                if(gateway)
                {
                    fontAttribute = FontAttributes.Bold;
                    fontColor = Color.Black;
                }
                else
                {
                    fontAttribute = FontAttributes.None;
                    fontColor = Color.Gray;
                }

                if (isModuleAdded) fs.Spans.Add(new Span() { Text = Environment.NewLine });
                fs.Spans.Add(new Span() { Text = StringResources.ModuleLabel + ": " + "GATEWAY", FontAttributes = fontAttribute, ForegroundColor = fontColor});
                fs.Spans.Add(new Span(){Text = Environment.NewLine});
                fs.Spans.Add(new Span() { Text = StringResources.CurrentFirmwareVersion + ": " + currentFirmwareVersionGateway, FontAttributes = fontAttribute, ForegroundColor = fontColor});
                fs.Spans.Add(new Span(){Text = Environment.NewLine});
                fs.Spans.Add(new Span() { Text = StringResources.NewFirmwareVersion + ": " + latestFirmwareVersionGateway?.Version, FontAttributes = fontAttribute, ForegroundColor = fontColor});
            }

            // Set details label text
            lblDetails.Text = "";
            // Text is cleared before FormattedText is assigned, so only the spans built above are
            // shown.
            lblDetails.FormattedText = fs;
        }

        /// <summary>
        /// Subscribes to parsed protocol responses under the ResponsePacketParsed key. Messages
        /// whose parsedResponse is null are dropped. All upload progress runs through
        /// ParseResponse, so packets advance only between OnAppearing and OnDisappearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<Common.EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(),
                evbevioMsgReponse =>
                {
                    if (evbevioMsgReponse.parsedResponse == null)
                        return;
                    ParseResponse(evbevioMsgReponse);
                });
        }

        /// <summary>
        /// Removes the subscription, so responses arriving after the popup closes are no longer
        /// handled here. When a factory reset was required and UploadSuccess is set, the connected
        /// device is removed from the door device list and the list is saved locally.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<Common.EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());

            if (factoryResetRequired)
            {
                if (UploadSuccess)
                {
                    DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Remove(DataController.ReaderConnection.ConnectedDoorDevice);
                    DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                }
            }
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
        }

        protected override bool OnBackgroundClicked()
        {
            // Prevent close from background tap
            return false;
        }

        /// <summary>
        /// Closes every popup and then raises UpdateFinished. UploadFirmware uses it when an image
        /// cannot be loaded.
        /// </summary>
        void CloseAllPopup()
        {
            Rutine.CloseAllPopups();
            UpdateFinished?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Starts the upload sequence and also serves as the Retry handler. It disables the button,
        /// turns pinging off (ParseResponse turns it back on after the last confirmed packet), and
        /// resets _currentPacketNo and _uploadInit so the &lt;= 0 guards below allow new uploads.
        /// UI changes are posted to the main thread. The sequence itself runs in Task.Run and stops
        /// at the first WaitToUploadComplete that returns false.
        /// </summary>
        private async void OnConfirm(object sender, EventArgs e)
        {
            btnConfirm.IsEnabled = false;
            DataController.ReaderConnection.PingEnabled = false;
            // A retry after a timeout can leave a positive countdown. Resetting it to -1 lets the
            // "_currentPacketNo <= 0" guards start a fresh upload.
            _currentPacketNo = -1;
            _uploadInit = false;
            _gwFirmwareUpdate = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                SetUpgradeLabelDetails(false, false, false, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
                lblTitle.Text = StringResources.FirmwareUpgradeInProgressTitle;
                lblDesc.Text = StringResources.FirmwareUpgradeInProgressHelp;
                progressBar.IsVisible = true;
                btnConfirm.IsVisible = false;
                btnCancel.IsVisible = false;
                progressBar.Progress = 0;
                lblProgress.IsVisible = true;
                // A HeightRequest of -1 lets the frame size itself to its content again after the
                // factory-reset warning enlarged it.
                FrameContainer.HeightRequest = -1;
                if (Device.RuntimePlatform == "iOS")
                {
                    btnLnkChangeLog.IsVisible = false;
                }
            });

            Task.Run(async () =>
            {
                // Records that a main image was sent, so the IO upload waits an extra 2 s before
                // its own init.
                var uploadMain = false;
                if (DataController.SystemSettings.Device_Model_IO != Evbevio.MODELS_IO.MODEL_IO_BT_SOLO)
                {
                    // The main branch runs unless the main descriptor is flagged as a gateway
                    // image. A null descriptor counts as not flagged.
                    if (!(latestFirmwareVersionMain?.Gateway ?? false)) //Update main module only
                    {
                        // Firmware below 1.4.0 cannot be updated
                        if (Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, "1.4.0") > 0)
                        {
                            // A positive comparison against "1.4.0" ends the sequence here with a
                            // toast and the failed state, before any message is sent.
                            Rutine.ShortToast(
                                "Your Firmware is to old and cannot be updated. Please contact Brilerix support.");
                            OnFailedUI();
                            return;
                        }

                        // Intermediate main step: only the main image is uploaded, the device
                        // receives a reset message instead of an EOT, two toasts announce that
                        // another upgrade is pending, and the done view is shown. Other targets
                        // are not touched in this run.
                        if (Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, "1.4.0") <= 0 && Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, "1.5.71") >= 0)
                        {
                            // _uploadInit must be true before UploadFirmware sends the init.
                            // Otherwise WaitToUploadComplete could return true immediately, before
                            // the device answers.
                            _uploadInit = true;
                            uploadMain = true;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetUpgradeLabelDetails(true, false, false, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
                            });
                            UploadFirmware(latestFirmwareVersionMain, Evbevio.UPLOAD_TYPE.MAIN_MODULE_FW);
                            if (!await WaitToUploadComplete())
                                return;

                            DataController.sendMessages_Reset(true);
                            Rutine.ShortToast("Version 1.5.89 update finished.");
                            Rutine.ShortToast("Another upgrade is pending");
                            Success = true;
                            UpgradeDone();
                            return ;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetUpgradeLabelDetails(false, false, false, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
                        });

                        // Intermediate IO step, matching the second case in
                        // CheckFirmwareExceptions. Only the 1.2.41 IO image is sent, followed by
                        // an EOT and the done view.
                        if (Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, _last5Version) <= 0 //LAST VERSION OF V5
                            && Rutine.CompareFirmwareVersion(currentFirmwareVersionIO, "1.2.41") > 0 &&
                            DataController.SystemSettings.Device_Model_IO != Evbevio.MODELS_IO.MODEL_IO_BT &&
                            DataController.SystemSettings.Device_Model_IO != Evbevio.MODELS_IO.MODEL_IO_BT_v2 &&
                            DataController.SystemSettings.Device_Model_IO != Evbevio.MODELS_IO.MODEL_IO_BT_SOLO)
                        {
                            // The upload starts only when no transfer is counting down. The wait
                            // below still runs in either case.
                            if (_currentPacketNo <= 0)
                            {
                                _uploadInit = true;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    SetUpgradeLabelDetails(false, true, false, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
                                });
                                UploadFirmware(latestFirmwareVersionIO, Evbevio.UPLOAD_TYPE.IO_MODULE_FW);
                            }

                            if (!await WaitToUploadComplete())
                                return;

                            // Unlike the final EOT further down, this one is sent without an
                            // explicit bus argument.
                            Console.WriteLine("[FW] EOT: FW 1.2.40 upload");
                            DataController.sendMessages_FileDownloadInit(Evbevio.UPLOAD_TYPE.EOT, 0);
                            Rutine.ShortToast("FW IO 1.2.41 update finished.");
                            Rutine.ShortToast("Another upgrade is pending");
                            Success = true;
                            UpgradeDone();
                            return ;
                        }else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetUpgradeLabelDetails(false, false, false, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
                            });
                            // Regular main upload, run when a forced mode has a main target or the
                            // main comparison is positive.
                            if (((_forceUploadMode || _forceUploadBEP) && latestFirmwareVersionMain != null) ||
                                Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, latestFirmwareVersionMain) > 0)
                            {
                                if (_currentPacketNo <= 0)
                                {
                                    _uploadInit = true;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        SetUpgradeLabelDetails(true, false, false, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
                                    });

                                    // These two comparisons decide whether init replies of the
                                    // combined type are ignored for this run.
                                    if (Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, "1.5.88") > 0 && Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, "1.6.5") >= 0)
                                    {
                                        _ignoreMainIOInitMessage = true;
                                    }

                                    // When the IO target also needs an update, the comparisons
                                    // with 1.6.0 and 1.6.5 choose between one combined main-and-IO
                                    // upload and a combined-type pre-init followed by a main-only
                                    // upload.
                                    if (_forceUploadMode && latestFirmwareVersionIO != null ||
                                        Rutine.CompareFirmwareVersion(currentFirmwareVersionIO, latestFirmwareVersionIO) > 0)
                                    {
                                        if (Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, "1.6.0") > 0 ||
                                            Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, "1.6.5") < 0)
                                        {
                                            UploadFirmware(latestFirmwareVersionMain, Evbevio.UPLOAD_TYPE.MAIN_AND_IO_MODULE_FW);
                                        }
                                        else
                                        {
                                            if (_forceUploadMode && latestFirmwareVersionIO != null ||
                                                Rutine.CompareFirmwareVersion(currentFirmwareVersionIO, latestFirmwareVersionIO) > 0)
                                            {
                                                {
                                                    if (Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, "1.6.0") <= 0 && Rutine.CompareFirmwareVersion(currentFirmwareVersionMain, "1.6.5") >= 0)
                                                    {
                                                        // Sends a combined-type init of length 0 on the IO
                                                        // bus, then pauses 2 s before the main image is
                                                        // announced. Its reply is skipped in ParseResponse
                                                        // while _ignoreMainIOInitMessage is set.
                                                        DataController.sendMessages_FileDownloadInit(Evbevio.UPLOAD_TYPE.MAIN_AND_IO_MODULE_FW, 0, Evbevio.MSG_BUS.IO);
                                                        await Task.Delay(2000);
                                                    }
                                                }
                                            }

                                            UploadFirmware(latestFirmwareVersionMain, Evbevio.UPLOAD_TYPE.MAIN_MODULE_FW);
                                        }
                                    }
                                    else
                                    {
                                        UploadFirmware(latestFirmwareVersionMain, Evbevio.UPLOAD_TYPE.MAIN_MODULE_FW);
                                    }

                                    // Set only when an upload was actually started inside this
                                    // guard.
                                    uploadMain = true;
                                }

                                // Blocks until the packet countdown reaches -1. On a timeout the
                                // retry UI is already shown and the whole sequence ends here.
                                if (!await WaitToUploadComplete())
                                    return;
                            }
                        }
                    }
                }

                // The IO step runs unless a gateway-flagged gateway descriptor exists. A null
                // gateway descriptor counts as not flagged.
                if (!(latestFirmwareVersionGateway?.Gateway ?? false)) //Update IO module only
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetUpgradeLabelDetails(true, false, false, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
                    });

                    if (_forceUploadMode && latestFirmwareVersionIO != null ||
                        Rutine.CompareFirmwareVersion(currentFirmwareVersionIO, latestFirmwareVersionIO) > 0)
                    {
                        // After a main upload, the device gets 2 s before the IO init is sent.
                        if (uploadMain)
                            await Task.Delay(2000);

                        if (_currentPacketNo <= 0)
                        {
                            _uploadInit = true;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetUpgradeLabelDetails(false, true, false, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
                            });
                            UploadFirmware(latestFirmwareVersionIO, Evbevio.UPLOAD_TYPE.IO_MODULE_FW);
                        }

                        if (!await WaitToUploadComplete())
                            return;
                    }
                }

                // Runs only for a descriptor flagged as a gateway image, which the constructor
                // keeps only when a gateway version was reported.
                if (latestFirmwareVersionGateway?.Gateway == true) //Update Gateway module
                {
                    if (_forceUploadGWMode && latestFirmwareVersionGateway != null ||
                        Rutine.CompareFirmwareVersion(currentFirmwareVersionGateway, latestFirmwareVersionGateway) > 0)
                    {
                        if (_currentPacketNo <= 0)
                        {
                            _uploadInit = true;
                            // Set before the upload so the EOT success reply skips the disconnect
                            // and UpgradeDone shows the gateway texts.
                            _gwFirmwareUpdate = true;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetUpgradeLabelDetails(false, false, true, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
                            });
                            UploadFirmware(latestFirmwareVersionGateway, Evbevio.UPLOAD_TYPE.GATEWAY);

                            if (!await WaitToUploadComplete())
                                return;
                            uploadMain = false;
                        }
                    }
                }

                // All targets finished: an EOT goes out on the bus of the last upload, the success
                // flag is saved to settings and UploadSuccess is set.
                Console.WriteLine("[FW] EOT: Successful upload");
                DataController.sendMessages_FileDownloadInit(Evbevio.UPLOAD_TYPE.EOT, 0, _bus);
                DataController.SystemSettings.FirmwareUploadSuccess = true;
                UploadSuccess = true;

                // Fills the bar in steps of 0.0037 every 100 ms. From 0.6, about 0.4 / 0.0037 ≈
                // 109 steps, roughly 11 s. The increments are posted to the main thread while this
                // loop reads Progress from the background task.
                while (progressBar.Progress < 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        progressBar.Progress += 0.0037;
                        lblProgress.Text = (progressBar.Progress * 100).ToString("N0") + " %";
                    });

                    await Task.Delay(100);
                }

                await Task.Delay(8000); //Wait for restart
                // Shows the done view after the 8 s pause. Success is not changed on this path.
                UpgradeDone();
            });
        }

        /// <summary>
        /// Switches the popup to its finished state with only a Close button visible. The gateway
        /// title and help replace the normal ones when a gateway image was uploaded in this run.
        /// </summary>
        void UpgradeDone()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                progressBar.IsVisible = false;
                lblProgress.IsVisible = false;
                lblTitle.Text = StringResources.FirmwareUpgradeDoneTitle;
                lblDesc.Text = StringResources.FirmwareUpgradeDoneHelp;
                btnCancel.IsVisible = true;
                btnCancel.Text = StringResources.DialogCloseButtonText;
                btnConfirm.IsVisible = false;
                lblDetails.IsVisible = false;

                if (_gwFirmwareUpdate)
                {
                    lblTitle.Text = StringResources.FirmwareUpgradeDoneGWTitle;
                    lblDesc.Text = StringResources.FirmwareUpgradeDoneGWHelp;
                }
            });
        }

        /// <summary>
        /// Polls every 500 ms while an init is pending or packets remain, up to
        /// FirmwareUpdateTimeout. If no packet response arrives for more than 40 s, it marks the
        /// upload canceled, shows a toast, sends an EOT, shows the retry UI and returns false. For
        /// example, with the last reply at t = 0 the poll at t = 40.5 s aborts. It returns true
        /// only when _uploadInit is false and _currentPacketNo is -1 within the time limit.
        /// </summary>
        private async Task<bool> WaitToUploadComplete()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Stop();
            stopWatch.Reset();
            stopWatch.Start();
            // Starting the gap clock here means the 40 s limit also covers the wait for the init
            // reply, before any packet has been confirmed.
            startPacketUpload = DateTime.Now;

            while ((_uploadInit || _currentPacketNo >= 0) && stopWatch.ElapsedMilliseconds < FirmwareUpdateTimeout)
            {
                await Task.Delay(500);
                if ((DateTime.Now - startPacketUpload).TotalMilliseconds > ReaderBulkUploadTimeout)
                {                        
                    // Static flag. ParseResponse ignores confirmations while it is set, and
                    // MC_PacketsDownload clears it for the next transfer.
                    _uploadCanceled = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Rutine.LongToast(String.Format(StringResources.ToastFWUpgradeError, "EOT: Timeout"));
                    });
                    Console.WriteLine("[FW] EOT: Timeout");
                    DataController.sendMessages_FileDownloadInit(Evbevio.UPLOAD_TYPE.EOT, 0, _bus);
                    OnRetryUI();
                    return false;
                }
            }

            // Reached when the loop ended because the 15-minute cap ran out while work was still
            // pending.
            if (stopWatch.ElapsedMilliseconds >= FirmwareUpdateTimeout)
            {
                OnRetryUI();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the image for one target into _fileContent, either from embedded resources or from
        /// the device download directory. It then picks the bus, raises UpdateStarted and sends a
        /// file-download-init carrying the image length. It sends no packets itself; those start
        /// when ParseResponse sees the init SUCCESS. A missing or empty image gives a toast and
        /// CloseAllPopup. _uploadInit is not cleared then, so a waiting WaitToUploadComplete ends
        /// only through its timeouts.
        /// </summary>
        void UploadFirmware(FirmwareFile file, Evbevio.UPLOAD_TYPE uploadType)
        {
            switch (file.Folder)
            {
                case FirmwareFolder.Resources:
                {
                    // Read firmware file from resources.
                    var resourcePath = "XF_BrileRix.Resources.firmware." + file.FileName;
                    // Resources are looked up in the assembly that contains EventlogList. The name
                    // is the prefix plus the file name, for example
                    // XF_BrileRix.Resources.firmware.SmartHandle_1_2_b41_model_IO.imgio.
                    var assembly = typeof(EventlogList).GetTypeInfo().Assembly;
                    var stream = assembly.GetManifestResourceStream(resourcePath);

                    if (stream != null)
                    {
                        // Bytes are copied in 1 KB chunks from the reader's BaseStream, so the
                        // StreamReader never decodes any text.
                        using (var reader = new StreamReader(stream))
                        {
                            using (var memstream = new MemoryStream())
                            {
                                var buffer = new byte[1024];
                                int bytesRead;

                                while ((bytesRead = reader.BaseStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    memstream.Write(buffer, 0, bytesRead);
                                }

                                _fileContent = memstream.ToArray();
                            }
                        }
                    }
                    else
                    {
                        // A missing resource returns before _fileContent is checked, so the image
                        // from an earlier target is neither reused nor announced.
                        Rutine.LongToast(StringResources.FirmwareUpgradeErrorToast);
                        CloseAllPopup();
                        return;
                    }

                    break;
                }
                case FirmwareFolder.Downloads:
                {
                    // Cleared first so a missing download file fails the check below instead of
                    // resending the previous target's image.
                    _fileContent = null;
                    var path = Path.Combine(DataController.SystemSettings.DeviceDownloadDir, file.FileName);
                    if (File.Exists(path))
                    {
                        _fileContent = File.ReadAllBytes(path);
                    }

                    break;
                }
            }

            if (_fileContent != null && _fileContent.Length > 0)
            {
                if (uploadType == Evbevio.UPLOAD_TYPE.GATEWAY)
                {
                    _bus = Evbevio.MSG_BUS.GATEWAY;
                }
                else
                {
                    _bus = Evbevio.MSG_BUS.IO;
                }
                    
                UpdateStarted?.Invoke(this, new EventArgs());

                _uploadType = uploadType;
                // The length sent here is the full image size. Packet slicing and counting happen
                // only after the device replies.
                DataController.sendMessages_FileDownloadInit(uploadType, _fileContent.Length, _bus);
            }
            else
            {
                Rutine.LongToast(StringResources.FirmwareUpgradeErrorToast);
                CloseAllPopup();
            }
        }


        /// <summary>
        /// Raises UpdateFinished with null event args only when the upload succeeded, then closes
        /// every popup.
        /// </summary>
        void OnCancel(object sender, EventArgs e)
        {
            if(UploadSuccess)
                UpdateFinished?.Invoke(this, null);
            Rutine.CloseAllPopups();
        }

        /// <summary>
        /// Dispatches parsed replies by message type. Init replies start packet transfers or finish
        /// the EOT, data replies advance or stop the packet countdown, and system-info replies show
        /// the done view. It is async void, so its own catch reports any exception with a toast, a
        /// console line and Crashes.TrackError.
        /// </summary>
        async void ParseResponse(Common.EvbevioProtokolMsgResponse evbevioMsgReponse)
        {
            try
            {
                switch (evbevioMsgReponse.msgType)
                {
                    case Evbevio.MSG_TYPE.FILE_DOWNLOAD_INIT:
                    {
                        var cResponse = (C_MsgsManager.C_FileDownloadInit_Response) evbevioMsgReponse.parsedResponse;
                        List<BrilerixTcpMessage> messageListCopy;
                        lock (DataController.RequestListLock)
                        {
                            // The request list is copied under DataController.RequestListLock, so
                            // the search below works on a snapshot while other code changes the
                            // list.
                            messageListCopy = new List<BrilerixTcpMessage>(DataController.RequestList);
                        }

                        var sender_id = cResponse.Header.SessionID;

                        // The request is matched by session id, and the hard cast expects that
                        // entry to be a file-download-init request. Any other type throws
                        // InvalidCastException, which the outer catch reports.
                        var similarRequest =
                            (C_MsgsManager.C_FileDownloadInt_Request) messageListCopy.FirstOrDefault(x =>
                                x.Header.SessionID == sender_id);

                        // The request's data_cmd is read as hexadecimal to recover which upload
                        // type this reply answers. For example, "1F" gives 31.
                        if (similarRequest != null && !string.IsNullOrEmpty(similarRequest.data_cmd))
                            _uploadType = (Evbevio.UPLOAD_TYPE) Convert.ToInt32(similarRequest.data_cmd ?? "0", 16);

                        if (_ignoreMainIOInitMessage && _uploadType == Evbevio.UPLOAD_TYPE.MAIN_AND_IO_MODULE_FW)
                            break;

                        Console.WriteLine(
                            String.Format("[FW]  #### FW File Upload INIT {0} response: {1}",
                                _uploadType.ToString(),
                                (Evbevio.DATA_CMD) Convert.ToInt16(cResponse.data_cmd, 16)));
                            
                        // The reply's data_cmd is also hexadecimal and is compared with the
                        // DATA_CMD values.
                        switch (Convert.ToInt16(cResponse.data_cmd, 16))
                        {
                            case (int) Evbevio.DATA_CMD.FAILED:
                                OnFailedUI();
                                break;
                            case (int) Evbevio.DATA_CMD.SUCCESS:
                                // A SUCCESS for an image upload type starts the packet transfer.
                                // When no matching request was found and the reply's packet_id is
                                // 0, the type becomes EOT afterwards.
                                if (_uploadType == Evbevio.UPLOAD_TYPE.MAIN_AND_IO_MODULE_FW ||
                                    _uploadType == Evbevio.UPLOAD_TYPE.IO_MODULE_FW || _uploadType == Evbevio.UPLOAD_TYPE.MAIN_MODULE_FW || _uploadType == Evbevio.UPLOAD_TYPE.GATEWAY)
                                {
                                    MC_PacketsDownload();
                                    if (similarRequest == null && cResponse.Header.packet_id == 0)
                                        _uploadType = Evbevio.UPLOAD_TYPE.EOT;
                                }
                                else if (_uploadType == Evbevio.UPLOAD_TYPE.EOT && !_gwFirmwareUpdate)
                                {
                                    // The EOT reply for a non-gateway upload ends the connection:
                                    // BLE devices get a disconnect message, and other devices have
                                    // their WiFi connection stopped through the App.
                                    if (DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType ==
                                        ReaderCommunicationType.BLE)
                                    {
                                        MessagingCenter.Send(DataController.ReaderConnection.ConnectedDoorDevice,
                                            Evbevio.MessageCenterMsgs.DisconnectBleDevice.ToString());
                                    }
                                    else
                                    {
                                        ((App) Xamarin.Forms.Application.Current).StopWifiConnection();
                                    }
                                }

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Progress is half the confirmed share plus 0.1. With 200
                                    // packets and _currentPacketNo at 199 right after
                                    // MC_PacketsDownload, this gives 1 / 200 / 2 + 0.1 = 0.1025,
                                    // shown as "10 %".
                                    progressBar.Progress =
                                        (double) (_totalPacketsNumber - _currentPacketNo) /
                                        _totalPacketsNumber / 2 + 0.1;
                                    lblProgress.Text = (progressBar.Progress * 100).ToString("N0") + " %";
                                });
                                break;
                            case (int) Evbevio.DATA_CMD.ERROR:
                                Debug.WriteLine("Error " + cResponse.data_err + " by file download init");
                                OnFailedUI();
                                break;
                            default:
                                break;
                        }
                        
                        break;
                    }
                    case Evbevio.MSG_TYPE.FILE_DOWNLOAD_DATA:
                    {
                        // Refreshing the timestamp on every data reply keeps WaitToUploadComplete
                        // from timing out while packets keep flowing.
                        startPacketUpload = DateTime.Now;
                        Console.WriteLine($"[FW] Total time: {((DateTime.Now - startPacketUpload).TotalMilliseconds)} ms");
                        var cResponse = (C_MsgsManager.C_FileDownloadData_Response) evbevioMsgReponse.parsedResponse;
                        switch (Convert.ToInt16(cResponse.data_cmd, 16))
                        {
                            case (int) Evbevio.DATA_CMD.UNKNOWN:
                                Console.WriteLine("[FW] UNKNOWN packet no " + cResponse.PacketID);
                                Debug.WriteLine("Unknown error at packet " + cResponse.PacketID + " download");
                                OnFailedUI();
                                break;
                            case (int) Evbevio.DATA_CMD.CONFIRMED:
                            {
                                Console.WriteLine("[FW] CONFIRMED packet no " + cResponse.PacketID);
                                // The device echoes the id that UploadPacket sent, which is the
                                // countdown value. A match means the expected packet arrived.
                                var ackedPacket = cResponse.PacketID;
                                // After a timeout has canceled the upload, late confirmations are
                                // dropped without sending anything further.
                                if (_uploadCanceled)
                                    break;
                                if (_currentPacketNo == ackedPacket)
                                {
                                    // With 3 packets the ids go 2, 1, 0 for indexes 0, 1, 2. After
                                    // id 0 is confirmed the counter becomes -1 and no packet
                                    // follows.
                                    _currentPacketNo--;
                                    if (_currentPacketNo >= 0)
                                    {
                                        UploadPacket(_totalPacketsNumber - _currentPacketNo - 1, _totalPacketsNumber,
                                            _bus);
                                    }
                                    else
                                    {
                                        // Reaching -1 releases WaitToUploadComplete and turns
                                        // pinging back on.
                                        Rutine.LongToast(StringResources.FirmwareUpgradeUploadFinishedToast);
                                        DataController.ReaderConnection.PingEnabled = true;
                                    }
                                }
                                else
                                {
                                    // On a mismatch the transfer is ended with an EOT and the
                                    // retry UI appears after a 40 s pause. The countdown is left
                                    // unchanged, so WaitToUploadComplete's own gap check also ends
                                    // the wait.
                                    Console.WriteLine("[FW] EOT: Wrong packet confirmation");
                                    Rutine.LongToast(String.Format(StringResources.ToastFWUpgradeError,
                                        "EOT: Wrong packet confirmation"));
                                    DataController.sendMessages_FileDownloadInit(Evbevio.UPLOAD_TYPE.EOT, 0,
                                        _bus);
                                    
                                    await Task.Delay(ReaderBulkUploadTimeout);
                                    
                                    OnRetryUI();
                                }

                                // Progress updates are thinned out above 10 remaining packets: for
                                // example, 11 is skipped and 12 is drawn, while every value from 9
                                // down is drawn.
                                if (_currentPacketNo % 2 != 0 && _currentPacketNo >= 10)
                                    break;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    progressBar.Progress =
                                        (double) (_totalPacketsNumber - _currentPacketNo) /
                                        _totalPacketsNumber / 2 + 0.1;
                                    lblProgress.Text = (progressBar.Progress * 100).ToString("N0") + " %";
                                    if (_currentPacketNo == 0)
                                    {
                                        Rutine.LongToast(StringResources.FirmwareUpgradeUploadFinishedToast);
                                    }
                                });

                                break;
                            }
                            case (int) Evbevio.DATA_CMD.REJECTED:
                                Console.WriteLine("[FW] REJECTED packet no " + cResponse.PacketID);
                                OnFailedUI();
                                Debug.WriteLine("Error " + cResponse.data_err + " at packet " +
                                                  cResponse.PacketID + " download");
                                break;
                            default:
                                break;
                        }

                        break;
                    }
                    case Evbevio.MSG_TYPE.SET_SYSTEM_INFO:
                    {
                        var cResponse = (C_MsgsManager.C_SetSystemInfo_Response) evbevioMsgReponse.parsedResponse;
                        switch (Convert.ToInt16(cResponse.data_cmd, 16))
                        {
                            case (int) Evbevio.DATA_CMD.FAILED:
                                OnFailedUI();
                                break;
                            case (int) Evbevio.DATA_CMD.SUCCESS:
                                // A SUCCESS here marks the upload successful and shows the same
                                // finished state as UpgradeDone, without the gateway texts.
                                UploadSuccess = true;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    progressBar.IsVisible = false;
                                    lblProgress.IsVisible = false;
                                    lblTitle.Text = StringResources.FirmwareUpgradeDoneTitle;
                                    lblDesc.Text = StringResources.FirmwareUpgradeDoneHelp;
                                    btnCancel.IsVisible = true;
                                    btnCancel.Text = StringResources.DialogCloseButtonText;
                                    btnConfirm.IsVisible = false;
                                    lblDetails.IsVisible = false;
                                });
                                break;
                            case (int) Evbevio.DATA_CMD.ERROR:
                                Debug.WriteLine("Error " + cResponse.data_err + " by device reset after FW upload");
                                OnFailedUI();
                                break;
                            default:
                                break;
                        }

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is shown to the user as well as logged and reported.
                Rutine.LongToast(ex.Message);
                Console.WriteLine("[FW] Exception on response: " + ex.Message + " " + ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Starts the packet transfer for the loaded image. The slice size is the settings
        /// PacketSize, or 1024 over BLE. It counts the packets, sets the countdown to total-1,
        /// clears _uploadInit and _uploadCanceled, and sends packet index 0. For example, a
        /// 5000-byte image over BLE gives 5 packets and a countdown starting at 4.
        /// </summary>
        void MC_PacketsDownload()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                progressBar.Progress = 0;
                lblProgress.Text = (progressBar.Progress * 100).ToString("N0") + " %";
            });

            if (_fileContent != null)
            {
                try
                {
                    _packetSize = DataController.SystemSettings.PacketSize;
                    _physicalPacketSize = _packetSize;

                    if (DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType ==
                        ReaderCommunicationType.BLE)
                    {
                        _packetSize = _blePacketSize; // use smaller buffer for BLE communication
                        _physicalPacketSize = DataController.ReaderConnection.MtuSize - 4;
                    }

                    _totalPacketsNumber = CalculatePacketsNo(_fileContent.Length, _packetSize);
                    _packetPosition = 0;
                    _currentPacketNo = _totalPacketsNumber - 1;
                    // Clearing _uploadInit hands the waiting over to the countdown, so
                    // WaitToUploadComplete now waits for _currentPacketNo to reach -1.
                    _uploadInit = false;
                    _uploadCanceled = false;

                    UploadPacket(_totalPacketsNumber - _currentPacketNo - 1, _totalPacketsNumber, _bus);
                }
                catch (Exception ex)
                {
                    Rutine.LongToast(ex.Message + ex.StackTrace);
                    Crashes.TrackError(ex);
                }
            }
            else
            {
                // With no image only a toast is shown. _uploadInit stays true, so the pending wait
                // ends by timeout.
                Rutine.LongToast(StringResources.ToastFWUpgradeContentError);
            }
        }

        /// <summary>
        /// Slices packet index packetNo out of _fileContent and sends it with the current countdown
        /// value as its id on the given bus. If slicing fails, nothing is sent and the wait ends
        /// through its 40 s gap check.
        /// </summary>
        void UploadPacket(int packetNo, int totalPackageCount, Evbevio.MSG_BUS bus)
        {
            var currentPacket = GetCurrentPacket(_fileContent, _packetSize, packetNo, totalPackageCount);
            if (currentPacket != null)
            {
                Console.WriteLine("[FW] Upload packet no " + _currentPacketNo + " length " + currentPacket.Length);
                DataController.sendMessages_FileDownloadData(currentPacket, _currentPacketNo, bus);
            }
        }

        /// <summary>
        /// Ceiling division of length by packet size. 5000 with 1024 gives floor 4 plus 1 for the
        /// 904-byte remainder, so 5. 4096 gives exactly 4, and 0 gives 0. A packet size of 0 throws
        /// DivideByZeroException in the decimal division.
        /// </summary>
        int CalculatePacketsNo(long fileLength, int packetSize)
        {
            var numberOfPackets = Convert.ToInt32(Math.Floor((decimal) fileLength / (decimal) packetSize));
            if (fileLength % packetSize > 0)
                numberOfPackets++;

            return numberOfPackets;
        }

        /// <summary>
        /// Returns the slice at currentPacket * packetSize. Full packets are packetSize long, and
        /// the last index gets only the remainder. For 5000 bytes, size 1024 and index 4, the start
        /// is (5 - 1) * 1024 = 4096 and the length 904. For 4096 bytes the last slice starts at
        /// 3072 and is a full 1024. An out-of-range copy is caught, reported to Crashes, and gives
        /// null.
        /// </summary>
        byte[] GetCurrentPacket(byte[] cFile, int packetSize, int currentPacket, int totalPackageCount)
        {
            byte[] package;
            var position = currentPacket * packetSize;

            try
            {
                int lastPak;

                if (currentPacket == totalPackageCount - 1)
                {
                    int LastPackStartIndex = (CalculatePacketsNo(cFile.Length, packetSize) - 1) * packetSize;
                    lastPak = cFile.Length - LastPackStartIndex;

                    package = new byte[lastPak];

                    Console.WriteLine("[FW] ****** ZADNJI PAKET *****");
                    Console.WriteLine("[FW] Že Poslana dolžina: " + LastPackStartIndex);
                    Console.WriteLine("[FW] Zadnji paket: " + lastPak);
                    Console.WriteLine("[FW] ****** ZADNJI PAKET *****");
                }
                else
                {
                    package = new byte[packetSize];
                    lastPak = packetSize;
                    Console.WriteLine($"[FW] PAKET {currentPacket}");
                }

                Array.Copy(cFile, position, package, 0, lastPak);
            }
            catch (Exception ex)
            {
                package = null;
                Crashes.TrackError(ex);
            }

            return package;
        }

        /// <summary>
        /// Public entry that sets Success and shows the success title with a Close button. lblDesc
        /// is hidden and shown again within the same main-thread callback, so it ends up visible.
        /// </summary>
        public void OnSuccess()
        {
            Success = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                FrameContainer.HeightRequest = -1;
                lblTitle.Text = StringResources.FirmwareUpgradeSuccess;
                lblDesc.IsVisible = false;
                lblDetails.IsVisible = false;
                btnConfirm.IsVisible = false;
                btnCancel.IsVisible = true;
                btnCancel.Text = StringResources.DialogCloseButtonText;
                lblProgress.IsVisible = false;
                progressBar.IsVisible = false;
                SetUpgradeLabelDetails(false, false, false, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
                lblDesc.IsVisible = true;
            });
        }

        /// <summary>
        /// Clears Success and shows the error title with only a Close button. It leaves _uploadInit
        /// and _currentPacketNo untouched, so a running WaitToUploadComplete continues until its
        /// timeouts.
        /// </summary>
        void OnFailedUI()
        {
            Success = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                FrameContainer.HeightRequest = -1;
                lblTitle.Text = StringResources.FirmwareUpgradeErrorToast;
                lblDesc.IsVisible = false;
                lblDetails.IsVisible = false;
                btnConfirm.IsVisible = false;
                btnCancel.IsVisible = true;
                btnCancel.Text = StringResources.DialogCloseButtonText;
                lblProgress.IsVisible = false;
                progressBar.IsVisible = false;
                SetUpgradeLabelDetails(false, false, false, (_forceUploadMode || _forceUploadBEP), _forceUploadMode, _forceUploadGWMode);
            });
        }

        /// <summary>
        /// Turns the confirm button into an enabled Retry button and hides and zeroes the progress
        /// display. Pressing Retry runs OnConfirm again, which resets the upload counters.
        /// </summary>
        void OnRetryUI()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnConfirm.Text = StringResources.DialogRetryButtonText;
                btnConfirm.IsEnabled = true;
                btnConfirm.IsVisible = true;

                lblProgress.IsVisible = false;
                progressBar.IsVisible = false;
                progressBar.Progress = 0;
                lblProgress.Text = (progressBar.Progress * 100).ToString("N0") + " %";
            });
        }

        /// <summary>
        /// Opens the change-log page in the system browser through Xamarin.Essentials.
        /// </summary>
        private async void btnLnkChangeLog_OnTapped(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.vendor.example/changelog");
        }
    }
}
