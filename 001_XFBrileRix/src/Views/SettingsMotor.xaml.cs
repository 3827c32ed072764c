/*
 * Settings page for the motor handle of the connected door device. The constructor binds the page
 * to the device and requests its motor handle info. While the page is visible it listens for
 * parsed responses and re-enables the LED sliders when a SET_MOTOR_HANDLE_INFO reply arrives.
 * Moving a slider sends LED power at most once per 800 ms and locks the sliders until that reply
 * comes. Save sends all motor values to the device and stores the device list locally.
 */
using System;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Picker = Xamarin.Forms.Picker;

namespace XF_BrileRix.Views
{
    public partial class SettingsMotor : ContentPage, IDisposable
    {
        private KeycodeLengthChangePopup _keycodeLengthPopup;

        /// <summary>
        /// Time of the last LED power send. It starts at MinValue, so the first slider change
        /// always passes the 800 ms check.
        /// </summary>
        DateTime _lastUpdateTime = DateTime.MinValue;
        /// <summary>
        /// While true, Slider_OnValueChanged ignores events, so values set while the page builds
        /// and appears do not send commands.
        /// </summary>
        bool _init = true;

        public SettingsMotor()
        {
            _init = true;
            DataController.SystemSettings.Init = true;
            NavigationPage.SetHasNavigationBar(this, false);
            // Sliders and fields bind to the connected device object, so edits change its
            // properties directly. Save and the slider handler read the values back from it.
            BindingContext = DataController.ReaderConnection.ConnectedDoorDevice;
            InitializeComponent();
            DataController.sendMessage_GetMotorHandleInfo();
            btnAdvancedSettings.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            _init = true;
            base.OnAppearing();
            // Unsubscribed in OnDisappearing, so responses are only handled while the page is
            // shown.
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(),
                (evbevioMsgResponse) =>
                {
                    if (evbevioMsgResponse.parsedResponse == null) return;
                    try
                    {
                        var requestMsg = DataController.RequestList.FirstOrDefault(x => x.Header?.SessionID == evbevioMsgResponse.SessionID);
                        switch (evbevioMsgResponse.msgType)
                        {
                            // Re-enables the sliders that Slider_OnValueChanged disabled after
                            // sending LED power.
                            case Evbevio.MSG_TYPE.SET_MOTOR_HANDLE_INFO:
                                MotorHandleLedSlider1.IsEnabled = true;
                                MotorHandleLedSlider2.IsEnabled = true;
                                break;
                            case Evbevio.MSG_TYPE.GET_MOTOR_HANDLE_INFO:
                                break;
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        Rutine.LongToast(StringResources.ErrorTextLabel + ex.Message);
                        Crashes.TrackError(ex);
                    }
                }, null);

            // Unlocks the sliders on every appearance, so sliders still waiting for a reply become
            // usable again.
            MotorHandleLedSlider1.IsEnabled = true;
            MotorHandleLedSlider2.IsEnabled = true;
            _init = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        public void Dispose()
        {
            // Clears the SystemSettings.Init flag that the constructor set.
            DataController.SystemSettings.Init = false;
        }


        private void btnSaveMotorSettings_OnClicked(object sender, EventArgs e)
        {
            var doorDevice = DataController.ReaderConnection.ConnectedDoorDevice;
            if (doorDevice == null)
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                return;
            }
            var motorCloseOffset = doorDevice.MotorHandleCloseOffset;
            // Maps a negative offset into the 0–255 byte range as two's complement, e.g. -3
            // becomes 255 - 3 + 1 = 253.
            if (motorCloseOffset < 0) motorCloseOffset = 255 + motorCloseOffset + 1;
            DataController.sendMessage_SetMotorHandleInfo(doorDevice.MotorHandleLed1, doorDevice.MotorHandleLed2,
            doorDevice.MotorHandleMSteps, motorCloseOffset, doorDevice.MotorHandleCloseDelayMs);

            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();

        }

        private void btnAdvancedSettings_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsMotorAdvanced(), true);
        }

        private void Slider_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (_init) return;
            // Changes within 800 ms of the last send are dropped, not queued, so the final slider
            // position may not be sent until Save.
            if ((DateTime.Now - _lastUpdateTime).TotalMilliseconds > 800)
            {
                _lastUpdateTime = DateTime.Now;
                var doorDevice = DataController.ReaderConnection.ConnectedDoorDevice;
                if (doorDevice == null)
                {
                    DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                    return;
                }
                DataController.sendMessage_SetMotorHandleLedPower(doorDevice.MotorHandleLed1, doorDevice.MotorHandleLed2);
                // The sliders stay locked until a SET_MOTOR_HANDLE_INFO response is parsed or the
                // page appears again.
                MotorHandleLedSlider1.IsEnabled = false;
                MotorHandleLedSlider2.IsEnabled = false;
            }
        }
    }
}
