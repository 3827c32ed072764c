/*
 * Edits the device's free-entrance setting (on/off, a duration in minutes and a relay bitmask) in
 * a popup. The constructor decodes DataController.DeviceTimers into a bindable state object.
 * OnConfirm encodes that state back and calls CallSetFreeEntrance. Turning the feature on while
 * the device reports it off switches the popup to an admin fingerprint step, which AdminConfirmed
 * or AdminRefused then resolve. Closing without admin confirmation turns the feature off again.
 */
using System;
using System.ComponentModel;
using Rg.Plugins.Popup.Pages;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rutine = XF_BrileRix.Common.Rutine;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreeEntrancePopup : PopupPage
    {
        /// <summary>
        /// Bindable copy of the popup's choices, edited through the XAML bindings and written to
        /// DeviceTimers only on confirm.
        /// </summary>
        public class FreeEntranceTempState : BaseViewModel
        {
            bool _enabled;

            public bool Enabled
            {
                get { return _enabled; }
                set
                {
                    _enabled = value;
                    OnPropertyChanged("Enabled");

                    // Enabling resets the relays to main door only and clamps Length into 1..480,
                    // so 0 or 500 becomes 60. Disabling leaves every other value untouched.
                    if (_enabled)
                    {
                        if(Length <= 0 || Length > 480)
                            Length = 60;
                        MainDoorRelay = true;
                        UserRelay = false;
                        OnPropertyChanged("MainDoorRelay");
                        OnPropertyChanged("UserRelay");
                        OnPropertyChanged("Length");
                    }
                }
            }



            /// <summary>
            /// These are plain auto-properties with no change notification of their own. Only the
            /// Enabled setter raises notifications for MainDoorRelay, UserRelay and Length.
            /// </summary>
            public bool MainDoorRelay { get; set; } = true;
            public bool UserRelay { get; set; }
            public bool GatewayRelay1 { get; set; }
            public bool GatewayRelay2 { get; set; }
            public int Length { get; set; } = 60;
        }

        FreeEntranceTempState _state;

        public FreeEntrancePopup()
        {
            // Initializers run in order, so Enabled's reset of the relays and Length is
            // overwritten by the decoded device values that follow. For example, FreeEntranceIO 17
            // gives MainDoorRelay and GatewayRelay1 set, and UserRelay and GatewayRelay2 clear.
            _state = new FreeEntranceTempState
            {
                Enabled = DataController.DeviceTimers.FreeEntrance,
                MainDoorRelay = (DataController.DeviceTimers.FreeEntranceIO & 1) == 1,
                UserRelay = (DataController.DeviceTimers.FreeEntranceIO & 4) == 4,
                GatewayRelay1 = (DataController.DeviceTimers.FreeEntranceIO & 16) == 16,
                GatewayRelay2 = (DataController.DeviceTimers.FreeEntranceIO & 32) == 32,
                Length = DataController.DeviceTimers.FreeEntranceLength
            };

            InitializeComponent();
            // The status section and close button stay hidden until one of the admin methods
            // reveals them.
            statusIconSection.IsVisible = false;
            UpdateSwitches();
            BindingContext = _state;
            btnClose.IsVisible = false;
            // The subscription is made once, here, and removed in OnDisappearing. An instance
            // shown again after disappearing therefore no longer hears these changes.
            DataController.DeviceTimers.PropertyChanged += DeviceTimers_PropertyChanged;
        }

        void DeviceTimers_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only when the device reports free entrance switched off while this popup
            // still has it enabled. It then drops the local flag, closes the popups and reloads
            // the info.
            if(e.PropertyName == "FreeEntrance" && !DataController.DeviceTimers.FreeEntrance)
            {
                if(_state.Enabled)
                {
                    _state.Enabled = false;
                    Rutine.CloseAllPopups();
                    DataController.LoadFreeEntranceInfo();
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DataController.DeviceTimers.PropertyChanged -= DeviceTimers_PropertyChanged;
        }

        void OnCancel(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();
        }

        void UpdateSwitches()
        {
            
        }

        void txtLengthMinutes_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Length is validated only while enabled. A disabled state always allows confirming,
            // because OnConfirm then sends length 0.
            if(_state.Enabled)
            {
                int size = 0;
                if(Int32.TryParse(txtLengthMinutes.Text, out size))
                {
                    // "500" shows the warning and blocks confirm, leaving the previous Length.
                    // "90" stores 90. Non-numeric text blocks confirm without a message.
                    if (size <= 0 || size > 480)
                    {
                        DisplayAlert(StringResources.DialogWarningTitle, StringResources.FreeEntranceValidationWarning, StringResources.DialogButtonOKText);
                        btnConfirm.IsEnabled = false;
                        return;
                    }
                    _state.Length = size;
                    btnConfirm.IsEnabled = true;
                }
                else
                    btnConfirm.IsEnabled = false;
            }
            else
                btnConfirm.IsEnabled = true;
        }

        void OnConfirm(object sender, EventArgs e)
        {
            // Only a transition from off to on needs the admin fingerprint step. Any other confirm
            // closes at once with a toast.
            if(_state.Enabled && !DataController.DeviceTimers.FreeEntrance)
                AdminRequested();
            else
            {
                Rutine.CloseAllPopups();
                if(_state.Enabled)
                    Rutine.LongToast(StringResources.ToastFreeEntranceEnabled);
                else
                    Rutine.LongToast(StringResources.ToastFreeEntranceDisabled);
            }

            // Runs on both branches, so the settings are sent even while the admin step is
            // pending.
            DataController.DeviceTimers.FreeEntranceLength = _state.Enabled ? _state.Length : 0;
            // Rebuilds the mask from zero using the same bits the constructor decodes. Main door
            // plus gateway 1 gives 1 + 16 = 17.
            DataController.DeviceTimers.FreeEntranceIO = 0;
            if (_state.MainDoorRelay)
                DataController.DeviceTimers.FreeEntranceIO += 1;
            if (_state.UserRelay)
                DataController.DeviceTimers.FreeEntranceIO += 4;
            if (_state.GatewayRelay1)
                DataController.DeviceTimers.FreeEntranceIO += 16;
            if (_state.GatewayRelay2)
                DataController.DeviceTimers.FreeEntranceIO += 32;
            DataController.CallSetFreeEntrance();
        }

        public void AdminRequested()
        {
            // The UI changes are marshalled onto the main thread. They hide the editing sections
            // and swap the confirm button for close.
            Device.BeginInvokeOnMainThread(() =>
            {
                lblDetails.Text = StringResources.EnrollAdminFPText;
                statusIconSection.IsVisible = true;
                imgFingerprint.IsVisible = true;
                imgStatus.IsVisible = false;
                btnConfirm.IsVisible = false;
                btnClose.IsVisible = true;
                SectionDetails.IsVisible = false;
                SectionEnable.IsVisible = false;
            });   
        }

        bool _adminConfirmed;
        public void AdminConfirmed()
        {
            // Set before the UI update so that OnClose sees the confirmation and keeps the feature
            // on.
            _adminConfirmed = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                lblDetails.Text = StringResources.ToastFreeEntranceEnabled;
                statusIconSection.IsVisible = true;
                imgFingerprint.IsVisible = false;
                imgStatus.IsVisible = true;
                btnConfirm.IsVisible = false;
                btnClose.IsVisible = true;
                SectionDetails.IsVisible = false;
                SectionEnable.IsVisible = false;
            });
        }

        public void AdminRefused()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A refusal clears the device flag locally. OnClose later sends it, because
                // _adminConfirmed stays false.
                DataController.DeviceTimers.FreeEntrance = false;
                lblDetails.Text = StringResources.EventUnsuccesfullText;
                imgStatus.Source = "cancel_big_red";
                statusIconSection.IsVisible = true;
                imgFingerprint.IsVisible = false;
                imgStatus.IsVisible = true;
                btnConfirm.IsVisible = false;
                btnClose.IsVisible = true;
                SectionDetails.IsVisible = false;
                SectionEnable.IsVisible = false;
            });
        }

        void OnClose(object sender, EventArgs e)
        {
            // Covers both refusal and closing during the fingerprint prompt. In each case free
            // entrance is turned off and sent to the device.
            if(!_adminConfirmed)
            {
                DataController.DeviceTimers.FreeEntrance = false;
                DataController.CallSetFreeEntrance();
            }
            Rutine.CloseAllPopups();
        }
    }
}
