/*
 * Runs an admin popup for the door device held in BindingContext, where the user can rename it,
 * open its password in a second popup, or remove it from the locally saved device list. If the
 * device still has a factory SSID, the popup is meant to open in rename mode, and its close button
 * does nothing. Confirming a rename checks the name and sends a rename settings message carrying
 * the device password and an encoded IMEI. It then marks the device busy and saves the list. While
 * that rename is pending, a Wi-Fi connected message from ConnectionViewModel reloads device info;
 * the subscription lives between OnAppearing and OnDisappearing.
 */
using Plugin.BLE.Abstractions.Exceptions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceActionAdminPopup
    {
        bool _saving = false;

        /// <summary>
        /// Set only in the constructor for factory-SSID devices; it picks the layout in
        /// PrepareButtons and makes the close button do nothing.
        /// </summary>
        bool _initialRename = false;

        public string NewDeviceName { get; set; }
        public string _newDevicePassword;

        /// <summary>
        /// Set once a rename passes validation and never cleared here, so every later Wi-Fi
        /// connected message while subscribed reloads device info.
        /// </summary>
        bool _renamingInProcess = false;

        /// <summary>
        /// Holds the open password popup so repeated taps don't push a second one; the Disappearing
        /// handler clears it.
        /// </summary>
        DevicePasswordPopup _devicePopup = null;

        public DeviceActionAdminPopup(BrilerixDoorDevice device)
        {
            InitializeComponent();
            // _initialRename is still false at this point, so this call always gives the normal
            // layout; OnAppearing calls it again after the flag is set.
            PrepareButtons(device);
            IsAnimationEnabled = true;
            BindingContext = device;
            this.txtDeviceName.IsVisible = false;

            if (device.IsFactorySSID())
            {
                _initialRename = true;
            }

            progressBar.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var device = (BrilerixDoorDevice)this.BindingContext;
            // Re-applies the layout now that _initialRename reflects the factory-SSID check.
            PrepareButtons(device);

            // Keyed by the message name string; this subscription is removed in OnDisappearing, so
            // each showing of the popup holds one.
            MessagingCenter.Subscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString(), (message) =>
            {
                var result = message.WifiConnectionState;

                switch (result)
                {
                    case Evbevio.WifiState.WifiConnected:

                        if (_renamingInProcess)
                        {
                            //Device connected, proceed to reconnect for updates
                            DataController.LoadDeviceInfo();
                        }

                        break;
                    default:
                        break;
                }

                return;
            });
        }

        /// <summary>
        /// Rename mode shows the name entry with confirm and cancel and hides the description;
        /// normal mode shows the rename and show-password buttons instead.
        /// </summary>
        void PrepareButtons(BrilerixDoorDevice device)
        {
            if (!_initialRename)
            {
                this.btnConfirm.IsVisible = false;
                this.btnCancel.IsVisible = false;
                this.btnRename.IsVisible = true;
                this.btnShowPassword.IsVisible = true;
            }
            else
            {
                this.btnConfirm.IsVisible = true;
                this.btnCancel.IsVisible = true;
                this.btnRename.IsVisible = false;
                this.btnShowPassword.IsVisible = false;
                this.txtDeviceName.IsVisible = true;
                this.lblTitle.Text = StringResources.DeviceRenameTitleText;
                this.lblDesc.IsVisible = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString());
        }

        void OnSave(object sender, EventArgs e)
        {

        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            if (!_initialRename)
            {
                Rutine.CloseAllPopups();
            }
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the user taps outside it.
            return false;
        }

        /// <summary>
        /// Switches to rename layout in place; unlike factory mode, the rename title goes into
        /// lblDesc and lblTitle is hidden.
        /// </summary>
        void btnRename_Clicked(object sender, System.EventArgs e)
        {
            this.btnConfirm.IsVisible = true;
            this.btnCancel.IsVisible = true;
            this.btnRename.IsVisible = false;
            this.btnShowPassword.IsVisible = false;
            this.txtDeviceName.IsVisible = true;
            this.lblDesc.Text = StringResources.DeviceRenameTitleText;
            this.lblTitle.IsVisible = false;
            this.txtDeviceName.Focus();
        }

        async void btnShowPassword_Clicked(object sender, System.EventArgs e)
        {
            var device = (BrilerixDoorDevice)this.BindingContext;

            // Passwords shorter than 8 characters get an alert naming the device instead of the
            // password popup.
            if (device.Password.Length >= 8 /*valid passkey length*/)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    //close any active popup
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        // Clears the popup stack, this popup included, before pushing the password
                        // popup.
                        PopupNavigation.Instance.PopAllAsync(true);
                    }

                    if (_devicePopup == null)
                    {
                        _devicePopup = new DevicePasswordPopup(device);

                        _devicePopup.Disappearing += _devicePopup_Disappearing;
                        PopupNavigation.Instance.PushAsync(_devicePopup);
                    }
                });
            }
            else
            {
                await DisplayAlert(StringResources.DialogPasskeyTitle, string.Format(StringResources.DevicePasskeyDialogError, device.Name, Environment.NewLine), StringResources.DialogCloseButtonText);
            }

        }

        void _devicePopup_Disappearing(object sender, EventArgs e)
        {
            _devicePopup = null;
        }

        async void btnRemove_Clicked(object sender, System.EventArgs e)
        {
            var device = (BrilerixDoorDevice)this.BindingContext;

            // Cancelling the confirmation returns before any navigation; only a confirmed removal
            // alters and saves the list.
            if (await DisplayAlert(StringResources.DialogWarningTitle, string.Format(StringResources.DeviceRemoveConfirmText, device.Name), StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText))
            {
                //remove selected device

                DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Remove(device);
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
            }
            else
            {
                return;
            }

            // After removal, leaves the page beneath the popup and then closes any popups.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Navigation.PopAsync();
            });

            Rutine.CloseAllPopups();
        }

        void OnCancel(object sender, System.EventArgs e)
        {
            // In factory rename mode, cancelling also leaves the underlying page, since the device
            // would otherwise keep its factory name there.
            if (_initialRename)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Navigation.PopAsync();
                });
            }

            Rutine.CloseAllPopups();
        }

        void OnConfirm_Clicked(object sender, System.EventArgs e)
        {
            // Blocks double submits; it is re-enabled only when validation fails.
            btnConfirm.IsEnabled = false;

            var device = (BrilerixDoorDevice)this.BindingContext;

            if (!Rutine.ValidateUsernameLength(this.txtDeviceName.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.DisplayAlert(StringResources.DialogWarningTitle, StringResources.WarningUsernameLengthText, StringResources.DialogButtonOKText);
                    btnConfirm.IsEnabled = true;
                    this.txtDeviceName.Focus();
                });
                return;
            }

            // Checks the name against a snapshot copy of the device list.
            if (!Rutine.ValidateUsernameExist(this.txtDeviceName.Text, DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.ToList()))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.DisplayAlert(StringResources.DialogWarningTitle, StringResources.WarningUsernameNotAllowed, StringResources.DialogButtonOKText);
                    btnConfirm.IsEnabled = true;
                    this.txtDeviceName.Focus();
                });

                return;
            }

            _renamingInProcess = true;
            NewDeviceName = this.txtDeviceName.Text.ToUpper();
            // The IMEI has "L" replaced by "0" before Convert.ToInt64, which throws if other
            // non-digits remain. The sent name goes through FormatName, while device.Name below
            // keeps the plain uppercase name. The last argument is true for BLE devices.
            DataController.sendMessages_SaveSystemSettingsRename(BrilerixDoorDevice.FormatName(NewDeviceName), device.Password, Rutine.EncyptIMEI4BT(Convert.ToInt64(DataController.cIMEI.Replace("L", "0"))), device.CommunicationType == ReaderCommunicationType.BLE);
            //update name
            device.Name = NewDeviceName;
            device.SetBusy(13000);

            // Swaps the entry for a progress bar and connecting text; hiding confirm prevents a
            // second rename.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.txtDeviceName.IsVisible = false;
                this.progressBar.IsVisible = true;
                this.lblDesc.Text = StringResources.ConnectingToDeviceText + Environment.NewLine + NewDeviceName;
                this.lblDesc.IsVisible = true;
                this.lblTitle.IsVisible = false;
                this.btnConfirm.IsVisible = false;
            });

            //updated device.Name is stored
            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
        }

        void txtDeviceName_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            //limit text input to alphanumeric and some symbols
            Regex regex = new Regex(@"[^a-zA-Z0-9\-]");
            // For example "ab_c-1" becomes "ABC-1". Setting Text raises TextChanged again, but the
            // second pass leaves the text unchanged.
            this.txtDeviceName.Text = regex.Replace(e.NewTextValue, "").ToUpper();
        }
    }
}
