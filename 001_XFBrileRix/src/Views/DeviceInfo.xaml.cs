using System;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

using Essentials = Xamarin.Essentials;

using Evbevio;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using XF_BrileRix.Messages;
using Rg.Plugins.Popup.Services;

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

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo"/> class.
        /// </summary>
        public DeviceInfo()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = DataController.SystemSettings;

            InitializeComponent();

            if (Essentials.DeviceDisplay.MainDisplayInfo.Height <= 1280)
            {
                this.BrilerixFooter.IsVisible = false;
            }

            this.ErrorAtLastFPC += DeviceInfo_ErrorAtLastFPC;
            this.DeviceReset += AdminMenu_DeviceReset;

            if (DataController.ReaderConnection.ConnectedDoorDevice != null)
            {
                lblGatewayFWVersion.Text = DataController.ReaderConnection.ConnectedDoorDevice.Gateway_FirmwareVersion;
                lblGatewayInternetCon.Text = DataController.ReaderConnection.ConnectedDoorDevice.Gateway_ConnectionStatus.ToString();
                lblGatewayBrokerCon.Text = DataController.ReaderConnection.ConnectedDoorDevice.MqttConnectionStatus.ToString();
                lblGatewayBrokerTopicSubscription.Text = DataController.ReaderConnection.ConnectedDoorDevice.MqttSubscriptionSuccessful ? "SUCCESSFUL" : "FAILED";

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
            btnShare.IsEnabled = false;

            DataController.DeviceLogEvents.DataSync = true;
            DataController.DeviceLogEvents.PrepareResultsUI();

            Device.BeginInvokeOnMainThread(() =>
            {
                btnShare.IsVisible = false;
                progressbarShare.IsVisible = true;
            });
            await Task.Delay(100);

            MessagingCenter.Subscribe<DataChanged>(this, MessageCenterMsgs.LogDataChanged.ToString(), (data) =>
            {
                MessagingCenter.Unsubscribe<DataChanged>(this, MessageCenterMsgs.LogDataChanged.ToString());

                ShareReaderInfo();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(500);
                    progressbarShare.IsVisible = false;
                    btnShare.IsVisible = true;
                    btnShare.IsEnabled = true;
                });
            });

            DataController.DeviceLogEvents.Clear();
            GC.Collect();

            DataController.CallGetLogData(LOG_EVENT_TYPE.ALL, 0);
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
            if (this.CheckFirmwareVersion())
            {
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
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.NoNewFirmwareText, StringResources.DialogButtonOKText);
            }
        }

        //Check door device firmware version
        private bool CheckFirmwareVersion()
        {
            if (DataController.SystemSettings.DataSync)
            {
                return false;
            }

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

            if (Rutine.CompareFirmwareVersion(DataController.ReaderConnection.ConnectedDoorDevice.Gateway_FirmwareVersion, Rutine.GetLatestFirmwareVersion(null, null, null, true)) > 0)
            {
                return true;
            }

            return false;
        }

        private void _fwUpdateDialog_UpdateStarted(object sender, EventArgs e)
        {
            _inFirmwareUpdate = true;
        }

        private void _fwUpdateDialog_UpdateFinished(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsync();
            });

            Rutine.CloseAllPopups();

            DataController.ResetData(true);
            _inFirmwareUpdate = false;
            DataController.ReaderConnection.PingEnabled = true;
        }

        private void _fwUpdateDialog_Disappearing(object sender, EventArgs e)
        {
            _fwUpdateDialog = null;
        }

        /// <summary>
        /// The AdminMenu_DeviceReset.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="ResponseEventArgs"/>.</param>
        private void AdminMenu_DeviceReset(object sender, ResponseEventArgs e)
        {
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
