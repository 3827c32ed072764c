/*
 * Shows a popup that asks the connected door reader for an administration login and, once the
 * reader accepts it, marks the device as permitted and stores it in the local device list.
 * OnAppearing subscribes to parsed-response, Bluetooth and admin-mode-disabled messages and makes
 * a first attempt through RetryLogin. Later attempts start only when Bluetooth reports a
 * connection or admin mode is disabled. Each attempt either requests a BLE connection to
 * _selectedDevice or sends the login request. ProcessResponse turns the reader's SET_RLOGIN_TASK
 * error code into a device update or a status change. OnDisappearing removes all three
 * subscriptions.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using XF_BrileRix.Resources;
using Evbevio;
using XF_BrileRix;
using Microsoft.AppCenter.Crashes;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitAdminModePopup : PopupPage
    {
        private bool _connecting = false;
        /// <summary>
        /// Starts as the reader's connected device and is replaced when a list item is tapped;
        /// reconnects, disconnects and the success flags all target it.
        /// </summary>
        private BrilerixDoorDevice _selectedDevice { get; set; }

        private bool _closing = false;
        /// <summary>
        /// Set to true only in OnCancel, which both the cancel and close buttons reach.
        /// </summary>
        public bool Canceled { get; set; }

        private Xamarin.Forms.ContentPage _parent;


        public WaitAdminModePopup()
        {
            InitializeComponent();

            // The page binds to the shared device list, so the list view shows the same collection
            // that AddNewDevice later extends.
            BindingContext = DataController.ReaderConnection.BrilerixDoorDevices;
            _selectedDevice = DataController.ReaderConnection.ConnectedDoorDevice;

            btnCancel.IsVisible = true;
            lblStatus.IsVisible = true;

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString(), ProcessResponse);
            // the login is asked again until the reader grants it (the admin finger at the reader), also after a reconnect
            MessagingCenter.Subscribe<BTEvent>(this, MessageCenterMsgs.BTEvent.ToString(), result => { if (result.State == BTState.BTConnected) RetryLogin(); });
            MessagingCenter.Subscribe<InitDataLoad>(this, MessageCenterMsgs.AdminModeDisabled.ToString(), message => RetryLogin());
            RetryLogin();
        }

        private void RetryLogin()
        {
            // Returning false makes the timer fire once, so each call makes a single attempt one
            // second later, not a loop.
            Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
            {
                // Without a connection only a connect is requested; the BTConnected subscription
                // then calls RetryLogin again, and that attempt sends the login.
                if (DataController.ReaderConnection.ConnectedDoorDevice == null)
                {
                    MessagingCenter.Send<BrilerixDoorDevice>(_selectedDevice, MessageCenterMsgs.ConnectToBleDevice.ToString());
                }
                else
                {
                    DataController.sendMessages_GetRLogin(BLE_RTASK.ADMINISTRATION);
                }
                return false;
            });
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // All three keys are dropped so a hidden popup no longer retries or reacts to reader
            // replies.
            MessagingCenter.Unsubscribe<BTEvent>(this, MessageCenterMsgs.BTEvent.ToString());
            MessagingCenter.Unsubscribe<InitDataLoad>(this, MessageCenterMsgs.AdminModeDisabled.ToString());
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        private void ProcessResponse(EvbevioProtokolMsgResponse evbevioMsgReponse)
        {
            try
            {
                // Only SET_RLOGIN_TASK replies change anything; GET_RLOGIN_ACCESS and any other
                // type fall through.
                switch (evbevioMsgReponse.msgType)
                {

                    case MSG_TYPE.GET_RLOGIN_ACCESS:
                        break;

                    case MSG_TYPE.SET_RLOGIN_TASK:
                        var ack = (C_MsgsManager.C_SetRLoginTask_Response)evbevioMsgReponse.parsedResponse;
                        // data_err is read as hexadecimal, for example "17" gives 23 and "FF"
                        // gives 255; a blank string gives 0 and counts as success.
                        var result = ConvertToIntFromHexString(ack.data_err);

                        switch (result)
                        {
                            // On success the BLE link is dropped, the device gets door-open and
                            // always-on flags, and the list is saved only when AddNewDevice
                            // reports the device as added.
                            case 0:
                                MessagingCenter.Send<BrilerixDoorDevice>(_selectedDevice, MessageCenterMsgs.DisconnectBleDevice.ToString());
                                _selectedDevice.DoorOpenPermission = true;
                                _selectedDevice.BluetoothAlwaysOn = true;

                                if (DataController.ReaderConnection.BrilerixDoorDevices.AddNewDevice(_selectedDevice))
                                    DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    btnCancel.IsVisible = true;
                                    btnCancel.Text = StringResources.DialogCloseButtonText;
                                });
                                break;

                            // Code 23 takes exactly the same path as success.
                            case 23:
                                MessagingCenter.Send<BrilerixDoorDevice>(_selectedDevice, MessageCenterMsgs.DisconnectBleDevice.ToString());
                                _selectedDevice.DoorOpenPermission = true;
                                _selectedDevice.BluetoothAlwaysOn = true;

                                if (DataController.ReaderConnection.BrilerixDoorDevices.AddNewDevice(_selectedDevice))
                                    DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    btnCancel.IsVisible = true;
                                    btnCancel.Text = StringResources.DialogCloseButtonText;
                                });
                                break;

                            // The reader is not in enrolling state; the cancel button is hidden so
                            // the page waits for a later reply.
                            case 0xff:
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lblStatus.Text = StringResources.EnrollPhoneNotInEnrollingStateErrorTitle;
                                    btnCancel.IsVisible = false;
                                });
                                break;

                            default:
                                if (result != 0)
                                {
                                    // Any other code is shown raw, for example "Error: 0x0A", and
                                    // the button becomes an OK button.
                                    Rutine.LongToast("Error: 0x" + ack.data_err);
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        btnCancel.IsVisible = true;
                                        btnCancel.Text = StringResources.DialogButtonOKText;
                                    });
                                }
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // A non-hex data_err (Convert throws) or a reply of an unexpected class (the cast
                // throws) ends here and is reported by toast and to App Center.
                Rutine.LongToast(StringResources.ErrorTextLabel + ex.Message);
                Crashes.TrackError(ex);
            }
        }

        void OnCancel(System.Object sender, System.EventArgs e)
        {
            // Canceled is set before the pop is queued, so it is already true while the popup
            // closes.
            Canceled = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                // close this page
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    // Pops only when a popup is on the stack; the returned task is not awaited.
                    PopupNavigation.Instance.PopAsync(true);
                }
            });
        }

        void lvDeviceList_ItemTapped(System.Object sender, ItemTappedEventArgs e)
        {
            _selectedDevice = (BrilerixDoorDevice)e.Item;
            // The tapped device's admin access is cleared before connecting to it.
            _selectedDevice.AdminAccess = false;
            ConnectToDevice(_selectedDevice);
        }

        private void ConnectToDevice(BrilerixDoorDevice device, bool showUI = true)
        {

            // Set before the null check, so it stays true even when no device was selected.
            _closing = true;

            if (device == null)
            {
                Rutine.ShortToast(StringResources.ErrorTextLabel + StringResources.NoDeviceSelectedErrorText);
                return;
            }

            // The device becomes the shared connected device and pinging is turned off before the
            // connect message is sent.
            DataController.ReaderConnection.ConnectedDoorDevice = device;
            DataController.ReaderConnection.PingEnabled = false;
            MessagingCenter.Send<BrilerixDoorDevice>(device, MessageCenterMsgs.ConnectToBleDevice.ToString());

            _connecting = true;

            if (showUI)
            {
                // showUI defaults to true, so a tap always updates the status text.
                StartConnecting(device);
            }
        }

        private void StartConnecting(BrilerixDoorDevice device)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnCancel.IsVisible = true;
                // The status shows the connecting text with the device name on a new line.
                lblStatus.Text = StringResources.ConnectingToDeviceText + Environment.NewLine + device.Name;
                lblStatus.IsVisible = true;
                btnCancel.IsVisible = true;
            });
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            // Shares the cancel logic, so closing after success also sets Canceled.
            OnCancel(sender, e);
        }

        private static int ConvertToIntFromHexString(string value)
        {
            // Blank input yields 0, the same value the reader uses for success.
            if (string.IsNullOrWhiteSpace(value))
                return 0;
            else
                return Convert.ToInt32(value, 16);
        }

        void OnRetry(System.Object sender, System.EventArgs e)
        {
            // Sends a LEARN_NEW_DEVICE login at once, without the delay or the connection check
            // that RetryLogin uses.
            DataController.sendMessages_GetRLogin(BLE_RTASK.LEARN_NEW_DEVICE);
        }
    }
}
