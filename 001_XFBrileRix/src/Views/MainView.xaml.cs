/*
 * The first page (App sets it as the root of the NavigationPage). It lists the saved BLE readers this phone may open
 * (ConnectionViewModel.BrilerixBleOpenPermissionDeviceList), each with its door button. A tap opens the door: over
 * BLE when the reader is in range (connect, then the remote login with the open task), else through the slide popup
 * over the reader's gateway (MQTT); with Bluetooth off and no gateway it says so. The reader's answer to SET_RLOGIN_TASK marks the door unlocked or failed. The NFC
 * helper shows while no reader can be opened this way; the toolbar menu and the new-reader hint lead to the reader
 * list (AdminDeviceList).
 */
using System;
using Evbevio;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : ContentPage
    {
        /// <summary>The reader a door-open request is running for (null: none) and the task it asks for.</summary>
        private BrilerixDoorDevice _openingDevice;
        private BLE_RTASK _openingTask;

        public MainView()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            BindingContext = DataController.ReaderConnection;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The login is asked for once the connection stands; DataController answers its challenge.
            MessagingCenter.Subscribe<BTEvent>(this, MessageCenterMsgs.BTEvent.ToString(), result =>
            {
                if (_openingDevice == null) return;
                if (result.State == BTState.BTConnected)
                    DataController.sendMessages_GetRLogin(_openingTask);
                else if (result.State == BTState.BTUnreachable || result.State == BTState.BTDeviceNotFound || result.State == BTState.BTGeneralException
                    || result.State == BTState.BTParingFailed)
                    OpeningFinished(false);
            });
            MessagingCenter.Subscribe<MqttEvent>(this, MessageCenterMsgs.MqttEvent.ToString(), result =>
            {
                if (_openingDevice == null) return;
                if (result.State == MqttState.Connected)
                    DataController.sendMessages_GetRLogin(_openingTask);
                else if (result.State == MqttState.Unreachable || result.State == MqttState.GeneralException)
                    OpeningFinished(false);
            });
            MessagingCenter.Subscribe<InitDataLoad>(this, MessageCenterMsgs.AdminModeDisabled.ToString(), message =>
            {
                if (_openingDevice != null) OpeningFinished(false);
            });
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString(), response =>
            {
                if (_openingDevice == null || response.parsedResponse == null || response.msgType != MSG_TYPE.SET_RLOGIN_TASK) return;
                var ack = (C_MsgsManager.C_SetRLoginTask_Response)response.parsedResponse;
                OpeningFinished(string.IsNullOrWhiteSpace(ack.data_err) || Convert.ToInt32(ack.data_err, 16) == 0);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<BTEvent>(this, MessageCenterMsgs.BTEvent.ToString());
            MessagingCenter.Unsubscribe<MqttEvent>(this, MessageCenterMsgs.MqttEvent.ToString());
            MessagingCenter.Unsubscribe<InitDataLoad>(this, MessageCenterMsgs.AdminModeDisabled.ToString());
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        void OnDoorTapped(object sender, ItemTappedEventArgs e)
        {
            lvDoors.SelectedItem = null;
            var device = (BrilerixDoorDevice)e.Item;
            if (device.Busy || device.Unlocking || device.Unlocked || _openingDevice != null)
                return;

            if (device.Available)
            {
                Open(device, BLE_RTASK.MAIN_KEYLOCK_OPEN);
                if (DataController.ReaderConnection.ConnectedDoorDevice == device && DataController.ReaderConnection.BTConnectionState == BTState.BTConnected)
                {
                    DataController.sendMessages_GetRLogin(_openingTask);
                }
                else
                {
                    DataController.ReaderConnection.ConnectedDoorDevice = device;
                    MessagingCenter.Send(device, MessageCenterMsgs.ConnectToBleDevice.ToString());
                }
            }
            else if (device.BleNotAvailableButMqttInfo)
            {
                // The popup connects over MQTT and tells which relay the user slid open.
                var slider = new SliderPopup(device);
                slider.OpeningInProgress += (s, a) => OpenOverMqtt(device, BLE_RTASK.MAIN_KEYLOCK_OPEN);
                slider.OpeningInProgressGWRelay1 += (s, a) => OpenOverMqtt(device, BLE_RTASK.GW_RELAY1_OPEN);
                slider.OpeningInProgressGWRelay2 += (s, a) => OpenOverMqtt(device, BLE_RTASK.GW_RELAY2_OPEN);
                PopupNavigation.Instance.PushAsync(slider);
            }
            else if (!DataController.BLEStatus.IsBLEEnabled)
            {
                PopupNavigation.Instance.PushAsync(new BleErrorPopup(StringResources.LogBtOFF));
            }
            else
            {
                Rutine.ShortToast(StringResources.BleDeviceNotInRangeText1);
            }
        }

        private void Open(BrilerixDoorDevice device, BLE_RTASK task)
        {
            _openingDevice = device;
            _openingTask = task;
            device.Unlocking = true;
        }

        private void OpenOverMqtt(BrilerixDoorDevice device, BLE_RTASK task)
        {
            Open(device, task);
            if (DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.MQTT && DataController.ReaderConnection.MqttConnectionState == MqttState.Connected)
                DataController.sendMessages_GetRLogin(task);
        }

        private void OpeningFinished(bool opened)
        {
            var device = _openingDevice;
            _openingDevice = null;
            if (device.CommunicationType == ReaderCommunicationType.BLE && DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.BLE)
                MessagingCenter.Send(device, MessageCenterMsgs.DisconnectBleDevice.ToString());

            if (opened)
                device.SetUnlocked();
            else
                device.SetUnlockError();
        }

        void OnMenuTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AdminDeviceList());
        }
    }
}
