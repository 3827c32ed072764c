/*
 * Settings page for a reader's keyboard parameters. It binds its view to the shared
 * DataController.SystemSettings and sends key configuration and factory reset through
 * DataController. It also opens a keycode length popup. The Init flag on those shared settings is
 * raised in the constructor and lowered in OnDisappearing and Dispose. While the page is shown, it
 * listens for parsed protocol responses, matches each one to its pending request by session ID,
 * and shows a toast for the outcome.
 */
using System;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using Xamarin.Forms;
using static XF_BrileRix.Common.Rutine;

namespace XF_BrileRix.Views
{
    public partial class SettingsKey : ContentPage, IDisposable
    {
        /// <summary>
        /// Holds the open popup so that repeated taps do not push another one; it is cleared when
        /// the popup disappears.
        /// </summary>
        private KeycodeLengthChangePopup _keycodeLengthPopup;

        public SettingsKey()
        {
             // Raised before the bindings are created; OnDisappearing and Dispose set it back to
             // false.
             DataController.SystemSettings.Init = true;

            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = DataController.SystemSettings;
            InitializeComponent();
            
        }

        void ShowResposne(EvbevioProtokolMsgResponse evbevioMsgReponse)
        {

        }

        private void AutoTest_OnClicked(object sender, EventArgs e)
        {

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();



            // The null source means responses from any sender are accepted; the subscription lasts
            // only until OnDisappearing removes it.
            MessagingCenter.Subscribe(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(), (Action<EvbevioProtokolMsgResponse>)((evbevioMsgResponse) =>
            {

                if (evbevioMsgResponse.parsedResponse == null)
                {
                    
                    return;
                }
                
                try
                {
                    // If no pending request carries this session ID, TCPmsg is null.
                    BrilerixTcpMessage TCPmsg = DataController.RequestList.FirstOrDefault(x => x.Header?.SessionID == evbevioMsgResponse.SessionID);

                    if (evbevioMsgResponse.msgType == Evbevio.MSG_TYPE.SET_UI_INFO)
                    {
                            // A data_cmd value outside the three handled cases matches no branch
                            // and shows no toast.
                            var data_cmd = (Evbevio.DATA_CMD)Convert.ToInt16(((C_MsgsManager.C_SetUiInfo_Response)evbevioMsgResponse.parsedResponse).data_cmd);

                            switch (data_cmd)
                            {
                                case Evbevio.DATA_CMD.UNKNOWN:
                                {
                                    LongToast("Error saving setting");
                                    break;
                                }
                                case Evbevio.DATA_CMD.CONFIRMED:
                                {
                                    // data_mask is read as a hex string, for example "100" gives
                                    // 256, "160" gives 352 and "200" gives 512. Masks 256 and 352
                                    // start a keyboard recalibration, 512 only reports
                                    // calibration, and any other mask shows nothing.
                                    int mask = Convert.ToInt32(((C_MsgsManager.C_SetUiInfo_Request)TCPmsg).data_mask, 16); // heksa
                                    if (mask == 256 || mask == 352)
                                    {
                                        LongToast("Changes have been saved to reader");
                                        DataController.callKeyboardRecalibration();
                                    }
                                    else if (mask == 512)
                                    {
                                        LongToast("Calibration in progress ...");
                                        
                                    }

                                    break;
                                }
                                case Evbevio.DATA_CMD.REJECT:
                                {
                                    LongToast("Saving rejected");
                                    break;
                                }
                            }
                    }
                }
                catch (Exception e)
                {
                    // Any exception in the handler, such as a failed cast or an invalid hex mask,
                    // is shown to the user and reported to App Center Crashes.
                    LongToast(StringResources.ErrorTextLabel + e.Message);
                    Crashes.TrackError(e);
                }
            }), null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Must use the same type argument and message string as the Subscribe call, or the
            // handler stays registered.
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
            DataController.SystemSettings.Init = false;
        }

        void btnAboutDevice_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new DeviceInfo(), false);
        }

        private void btnSetKeycodeLength_OnClicked(object sender, EventArgs e)
        {
            if (_keycodeLengthPopup == null)
            {
                // The popup is created and pushed on the main thread; the Disappearing handler
                // resets the field so the button can open it again.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _keycodeLengthPopup = new KeycodeLengthChangePopup();
                    _keycodeLengthPopup.Disappearing += _keycodeLengthPopup_Disappearing;
                    PopupNavigation.Instance.PushAsync(_keycodeLengthPopup);
                });
            }
        }

        private void _keycodeLengthPopup_Disappearing(object sender, EventArgs e)
        {
            _keycodeLengthPopup = null;
        }

        private void BtnSaveKeyboardSettings_OnClicked(object sender, EventArgs e)
        {
            // Sends all eleven current keyboard values from the shared settings, as edited through
            // the page's bindings, in one call.
            DataController.callSetKeyConfig(DataController.SystemSettings.LP_MODE, DataController.SystemSettings.TTD, DataController.SystemSettings.ATD, DataController.SystemSettings.DI,
                DataController.SystemSettings.TRD, DataController.SystemSettings.DHT, DataController.SystemSettings.CHARGE_TIME, DataController.SystemSettings.PULSE_SCALE, 
                DataController.SystemSettings.KEY_PRESS_TIME, DataController.SystemSettings.NumpadThresholdlevel, DataController.SystemSettings.BellThresholdlevel);
                      
     
        }

        private void Slider_1_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            var slider = (Slider)sender;

            var newValue = e.NewValue;
            var step = 1.0;
            // Snaps the slider to whole numbers; Math.Round uses banker's rounding, so 2.5 becomes
            // 2, 3.5 becomes 4 and 2.6 becomes 3. Setting Value again raises ValueChanged, but a
            // whole number rounds to itself, so it settles.
            var newStep = Math.Round(newValue / step);
            
            slider.Value = newStep * step;
        }

        private void BtnResetKeyboardSettings_OnClicked(object sender, EventArgs e)
        {
            DataController.callKeyboardFactoryDefault();
        }

        public void Dispose()
        {
            // Only resets Init; it does not remove the message subscription.
            DataController.SystemSettings.Init = false;
        }
    }
}
