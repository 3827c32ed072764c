/*
 * Handles the slide gestures of a popup bound to one door device. Each completed slide first
 * checks that the device is idle and still listed in DataController.ReaderConnection. If the
 * device is not Available but is set up for MQTT, the handler marks it busy, asks for an MQTT
 * connection unless that device is already connected over MQTT, and raises the matching event. In
 * every other case on that path, the two not-in-range toasts are shown. Every slide ends by
 * closing all popups, so subscribers must act on the event rather than on this popup.
 */
using Evbevio;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SliderPopup
    {
        private bool _connecting;
        private bool _closing;
        private ContentPage _parent;
        /// <summary>
        /// Raised with this popup as sender and the slide's own EventArgs once a main-door request
        /// has been started; the two relay events below work the same way for their sliders.
        /// </summary>
        public event EventHandler OpeningInProgress;
        public event EventHandler OpeningInProgressGWRelay1;
        public event EventHandler OpeningInProgressGWRelay2;

        private BrilerixDoorDevice _selectedDevice { get; set; }


        private bool _stopTimer { get; set; }

        private bool _retry { get; set; }

        /// <summary>
        /// The device is both the binding context, which feeds the relay names and visibility in
        /// the XAML, and the target that every slide handler checks and acts on.
        /// </summary>
        public SliderPopup(BrilerixDoorDevice device)
        {
            InitializeComponent();
            BindingContext = device;
            _selectedDevice = device;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void OnCancel(object sender, EventArgs e)
        {
            Common.Rutine.CloseAllPopups();
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            OnCancel(sender, e);
        }

        /// <summary>
        /// The two relay handlers below repeat these steps exactly and differ only in the event
        /// they raise.
        /// </summary>
        private void SliderCompleteOpenMainDoor(object sender, EventArgs e)
        {
            // A device that is busy, unlocking, already unlocked or no longer in
            // BrilerixBleDoorDeviceList is ignored: no toast appears and the popup just closes.
            if (!_selectedDevice.Busy && !_selectedDevice.Unlocking && !_selectedDevice.Unlocked && DataController.ReaderConnection.BrilerixBleDoorDeviceList.Contains(_selectedDevice))
            {
                if (DataController.ReaderConnection.WifiConnectionState != WifiState.WifiConnecting && DataController.ReaderConnection.WifiConnectionState != WifiState.WifiConnected)
                {
                    // Only the MQTT path can open from here. If any of the three conditions fails,
                    // for example when Available is true, the user gets the not-in-range toasts.
                    if (!_selectedDevice.Available && _selectedDevice.MqttInfoAvailable && _selectedDevice.UseMqttConnection)
                    {
                        // Marks the device busy before any connection request, and the guard at
                        // the top of each handler refuses a device whose Busy is set.
                        _selectedDevice.SetBusy(15000);
                        // Reconnecting is skipped only when this same device is already
                        // ConnectedDoorDevice, still has MQTT info and the reader's
                        // CommunicationType is MQTT. The same device on another communication type
                        // still goes through ConnectMqtt.
                        if (!(DataController.ReaderConnection.ConnectedDoorDevice == _selectedDevice && _selectedDevice.MqttInfoAvailable == true && DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.MQTT))
                        {
                            ConnectMqtt(_selectedDevice);
                        }

                        // Raised as soon as ConnectMqtt returns, because nothing here waits for
                        // the connection to be established.
                        OpeningInProgress?.Invoke(this, e);
                    }
                    else
                    {
                        Common.Rutine.ShortToast(XF_BrileRix.Resources.StringResources.BleDeviceNotInRangeText1);
                        Common.Rutine.ShortToast(XF_BrileRix.Resources.StringResources.BleDeviceNotInRangeText2);
                    }
                }
            }
            // Runs on every path, including the ignored and not-in-range ones.
            Common.Rutine.CloseAllPopups();
        }

        /// <summary>
        /// Same checks and MQTT steps as the main-door handler, but it raises
        /// OpeningInProgressGWRelay1.
        /// </summary>
        private void SliderCompleteOpenGWRelay1(object sender, EventArgs e)
        {
            if (!_selectedDevice.Busy && !_selectedDevice.Unlocking && !_selectedDevice.Unlocked && DataController.ReaderConnection.BrilerixBleDoorDeviceList.Contains(_selectedDevice))
            {
                if (DataController.ReaderConnection.WifiConnectionState != WifiState.WifiConnecting && DataController.ReaderConnection.WifiConnectionState != WifiState.WifiConnected)
                {
                    if (!_selectedDevice.Available && _selectedDevice.MqttInfoAvailable && _selectedDevice.UseMqttConnection)
                    {
                        _selectedDevice.SetBusy(15000);
                        if (!(DataController.ReaderConnection.ConnectedDoorDevice == _selectedDevice && _selectedDevice.MqttInfoAvailable == true && DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.MQTT))
                        {
                            ConnectMqtt(_selectedDevice);
                        }

                        OpeningInProgressGWRelay1?.Invoke(this, e);
                    }
                    else
                    {
                        Common.Rutine.ShortToast(XF_BrileRix.Resources.StringResources.BleDeviceNotInRangeText1);
                        Common.Rutine.ShortToast(XF_BrileRix.Resources.StringResources.BleDeviceNotInRangeText2);
                    }
                }
            }
            Common.Rutine.CloseAllPopups();
        }

        /// <summary>
        /// Same checks and MQTT steps as the main-door handler, but it raises
        /// OpeningInProgressGWRelay2.
        /// </summary>
        private void SliderCompleteOpenGWRelay2(object sender, EventArgs e)
        {
            if (!_selectedDevice.Busy && !_selectedDevice.Unlocking && !_selectedDevice.Unlocked && DataController.ReaderConnection.BrilerixBleDoorDeviceList.Contains(_selectedDevice))
            {
                if (DataController.ReaderConnection.WifiConnectionState != WifiState.WifiConnecting && DataController.ReaderConnection.WifiConnectionState != WifiState.WifiConnected)
                {
                    if (!_selectedDevice.Available && _selectedDevice.MqttInfoAvailable && _selectedDevice.UseMqttConnection)
                    {
                        _selectedDevice.SetBusy(15000);
                        if (!(DataController.ReaderConnection.ConnectedDoorDevice == _selectedDevice && _selectedDevice.MqttInfoAvailable == true && DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.MQTT))
                        {
                            ConnectMqtt(_selectedDevice);
                        }

                        OpeningInProgressGWRelay2?.Invoke(this, e);
                    }
                    else
                    {
                        Common.Rutine.ShortToast(XF_BrileRix.Resources.StringResources.BleDeviceNotInRangeText1);
                        Common.Rutine.ShortToast(XF_BrileRix.Resources.StringResources.BleDeviceNotInRangeText2);
                    }
                }
            }
            Common.Rutine.CloseAllPopups();
        }

        /// <summary>
        /// Publishes the device through MessagingCenter under the ConnectMqttDevice message name,
        /// so the subscribers to that message do the connecting. It then records the device as
        /// ConnectedDoorDevice at once, before any result is known, and this record is what the
        /// skip test in the slide handlers compares against.
        /// </summary>
        private void ConnectMqtt(BrilerixDoorDevice device)
        {
            MessagingCenter.Send(device, MessageCenterMsgs.ConnectMqttDevice.ToString());
            DataController.ReaderConnection.ConnectedDoorDevice = device;
        }
    }
}
