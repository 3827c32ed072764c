/*
 * Popup page for configuring one authentication item, either an NfcDevice or a KeyCode. The
 * constructor picks the title and details text by item type, colours the relay label, then makes
 * the item the binding context. Each relay toggle sends the item's IO configuration through
 * DataController. It then recomputes Enabled from the four relay flags and makes a separate enable
 * call only when that value changed. Delete asks for confirmation before calling the type-specific
 * delete, and the _init flag keeps toggles during construction from reaching DataController.
 */
using MQTTnet.Protocol;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;

using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class AuthItemConfigPopup : PopupPage
    {
        AuthenticationItem _authItem;
        /// <summary>
        /// True until the constructor ends, so Sw_Toggled ignores any Toggled events raised while
        /// the page is built and bound.
        /// </summary>
        bool _init = true;
        public AuthItemConfigPopup(AuthenticationItem authItem)
        {
            _authItem = authItem;
           
            InitializeComponent();

            // An item of any other type leaves lblTitle and lblDetails unchanged.
            if (_authItem is NfcDevice)
            {
                lblTitle.Text = string.Format(StringResources.SetActionsNfcTitle, _authItem.DisplayName);
                lblDetails.Text = (authItem as NfcDevice).PhoneTypeDisplayName;
                lblDetails.IsVisible = true;
            }
            else if (_authItem is KeyCode)
            {
                lblTitle.Text = string.Format(StringResources.SetActionsKeycodeTitle, _authItem.DisplayName);
                lblDetails.IsVisible = false;
            }

            IsAnimationEnabled = true;

            UpdateSwitches();

            // Set before _init is cleared, so toggles caused by binding are still ignored.
            BindingContext = _authItem;

            _init = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // Closes every open popup, not only this one.
            Rutine.CloseAllPopups();
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();
        }

        void btnConfirm_Clicked(object sender, EventArgs e)
        {

        }

        private async void btnDelete_Tapped(object sender, EventArgs e)
        {
            if (_authItem is NfcDevice)
            {
                bool answer = await DisplayAlert(StringResources.DialogWarningTitle, StringResources.DeleteNfcConfirmText, StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText);
                if (answer)
                {
                    // Only a confirmed answer deletes; this handler does not close the popup
                    // afterwards.
                    DataController.callDeleteNfcDevice(_authItem as NfcDevice);
                }                
            }
            else if (_authItem is KeyCode)
            {
                bool answer = await DisplayAlert(StringResources.DialogWarningTitle, StringResources.DeleteKeycodeConfirmText, StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText);
                if (answer)
                {
                    DataController.callDeleteKeycode(_authItem as KeyCode);
                }
            }
        }

        private void Sw_Toggled(object sender, ToggledEventArgs e)
        {
            if (!_init)
            {
                if (_authItem is NfcDevice)
                {
                    DataController.CallNfcDeviceConfigureIO(_authItem as NfcDevice);
                }
                else if (_authItem is KeyCode)
                {
                    DataController.CallKeycodeConfigureIO(_authItem as KeyCode);
                }

                bool previousVal = _authItem.Enabled;
                // An item counts as enabled when at least one relay is on. For example, turning
                // off the last active relay changes Enabled from true to false.
                _authItem.Enabled = _authItem.MainDoorRelay || _authItem.UserRelay || _authItem.GatewayRelay1 || _authItem.GatewayRelay2;

                // Toggling a second relay while another is already on leaves Enabled unchanged, so
                // only the IO configuration call is made.
                if (_authItem.Enabled != previousVal)
                {
                    if (_authItem is NfcDevice)
                    {
                        DataController.CallNfcDeviceEnable(_authItem as NfcDevice);
                    }                    
                    else if (_authItem is KeyCode)
                    {
                        DataController.CallKeycodeEnable(_authItem as KeyCode);
                    }
                }

                UpdateSwitches();
            }
        }

        private void UpdateSwitches()
        {
            // The label stays grey unless both Enabled and MainDoorRelay are true.
            lblMainDoorRelay.TextColor = Color.FromHex(_authItem.Enabled && _authItem.MainDoorRelay ? "#050505" : "#A0A0A0");
        }
    }
}
