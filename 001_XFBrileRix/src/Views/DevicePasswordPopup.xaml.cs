/*
 * Changes a door device's password from a popup. The typed text is filtered to letters and digits
 * and validated, then sent through DataController, and the page waits for a parsed SET_SYSTEM_INFO
 * reply on MessagingCenter. That subscription exists only between OnAppearing and OnDisappearing.
 * OnConfirm saves the current password in _previousPassword before overwriting it, and
 * RestoreAfterFailure puts it back when the device answers UNKNOWN or REJECT. _isProgress marks a
 * change in flight and decides whether closing also pops the navigation page.
 */
using System;

using Evbevio;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using System.Text.RegularExpressions;
using Microsoft.AppCenter.Crashes;

namespace XF_BrileRix.Views
{
    public partial class DevicePasswordPopup : PopupPage
    {
        /// <summary>
        /// Device shown by the popup; its Password is overwritten before the device confirms, and
        /// reverted on failure.
        /// </summary>
        private BrilerixDoorDevice _selectedDevice;
        private bool _isProgress;
        /// <summary>
        /// Password in effect before the latest confirm; it is set only in OnConfirm, so
        /// RestoreAfterFailure depends on OnConfirm having run first.
        /// </summary>
        private string _previousPassword;

        public DevicePasswordPopup(BrilerixDoorDevice device)
        {
            InitializeComponent();

            IsAnimationEnabled = true;
            BindingContext = device;
            _selectedDevice = device;

            // Initial state shows only Cancel; Confirm appears once txtPassword_TextChanged runs.
            progressBar.IsRunning = false;
            progressBar.IsVisible = false;
            btnCancel.IsVisible = true;
            btnConfirm.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Replies whose parsedResponse is null are ignored; UI changes inside the handler are
            // marshalled to the main thread.
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString(), (evbevioMsgReponse) =>
            {
                if (evbevioMsgReponse.parsedResponse == null)
                    return;

                try
                {
                    string msg = "";
                    switch (evbevioMsgReponse.msgType)
                    {
                        case MSG_TYPE.SET_SYSTEM_INFO:

                            // data_cmd is converted to Int16 and cast to DATA_CMD; a value
                            // matching none of the three cases leaves the page in its progress
                            // state.
                            DATA_CMD status = (DATA_CMD)Convert.ToInt16(((C_MsgsManager.C_SetSystemInfo_Response)evbevioMsgReponse.parsedResponse).data_cmd);

                            switch (status)
                            {
                                case DATA_CMD.UNKNOWN:
                                    Rutine.LongToast(StringResources.DevicePasswordChangedErrorToast);
                                    RestoreAfterFailure();
                                    break;

                                case DATA_CMD.CONFIRMED:
                                    // The device list, which already holds the new password, is
                                    // persisted locally only on confirmation.
                                    DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // Uses the same 13000 busy value as OnConfirm.
                                        _selectedDevice.SetBusy(13000);
                                        lblStatus.Text = StringResources.DevicePasswordChangedSuccess;
                                        lblStatus.IsVisible = true;
                                        lblDeviceName.IsVisible = false;
                                        progressBar.IsVisible = false;
                                        btnCancel.Text = StringResources.DialogCloseButtonText;
                                        // Clearing the flag means a later close does not pop the
                                        // navigation page.
                                        _isProgress = false;
                                    });
                                    break;

                                case DATA_CMD.REJECT:
                                    Rutine.LongToast(StringResources.DevicePasswordChangedErrorToast);
                                    RestoreAfterFailure();
                                    break;
                            }
                            break;
                    }

                    if (!string.IsNullOrWhiteSpace(msg)) Rutine.LongToast(msg);
                }
                catch (Exception ex)
                {
                    // The message is shown to the user and the exception is reported to App Center
                    // Crashes.
                    Rutine.LongToast(StringResources.ErrorTextLabel + ex.Message);
                    Crashes.TrackError(ex);
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        private void OnSave(object sender, System.EventArgs e)
        {
        }

        private void RestoreAfterFailure()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Reverting keeps the rejected password out of the device list and re-shows the
                // entry so the user can retry.
                _selectedDevice.Password = _previousPassword;
                progressBar.IsVisible = false;
                lblStatus.IsVisible = false;
                txtPassword.IsVisible = true;
                txtPassword.IsEnabled = true;
                btnConfirm.IsVisible = true;
                btnConfirm.IsEnabled = true;
                _isProgress = false;
            });
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAll();
        }

        protected override bool OnBackgroundClicked()
        {
            // In Rg.Plugins.Popup, returning false keeps the popup open when the background is
            // tapped.
            return false;
        }

        private void CloseAll()
        {
            // All popups close first; if a change is still pending, the underlying navigation page
            // is popped as well.
            Rutine.CloseAllPopups();

            if (_isProgress)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }
        }
        private void OnCancel(object sender, EventArgs e)
        {
            CloseAll();
        }
        private void OnConfirm(object sender, EventArgs e)
        {
            // Two checks run in order, length against MaxLength and then ValidatePasswordExist;
            // each failure alerts, re-enables Confirm, refocuses the entry and returns before
            // anything is sent.
            if (!Rutine.ValidatePasswordLength(txtPassword.Text, txtPassword.MaxLength))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(StringResources.DialogWarningTitle, StringResources.WarningPasswordLengthText,
                        StringResources.DialogButtonOKText);
                    btnConfirm.IsEnabled = true;
                    txtPassword.Focus();
                });
                return;
            }

            if (!Rutine.ValidatePasswordExist(txtPassword.Text))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(StringResources.DevicePasswordChangedErrorToast, StringResources.DevicePasswordChangedErrorToast,
                        StringResources.DialogButtonOKText);
                    btnConfirm.IsEnabled = true;
                    txtPassword.Focus();
                });
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                btnConfirm.IsEnabled = false;
                btnConfirm.IsVisible = false;
                txtPassword.IsEnabled = false;
                progressBar.IsVisible = true;
                lblStatus.Text = StringResources.DevicePasswordChangeInprogress;
                lblStatus.IsVisible = true;
                txtPassword.IsVisible = false;
                _isProgress = true;

                // The old password must be captured before it is overwritten, or
                // RestoreAfterFailure would restore the new one.
                _previousPassword = _selectedDevice.Password;
                _selectedDevice.Password = txtPassword.Text;
                _selectedDevice.SetBusy(13000);

                // The reply arrives asynchronously through the MessagingCenter handler registered
                // in OnAppearing.
                DataController.sendMessages_SaveSystemSettingsRename(_selectedDevice.SSID, _selectedDevice.Password, "", false);
            });
        }

        private void txtPassword_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Removes everything that is not an ASCII letter or digit, so "ab c!12" becomes
            // "abc12".
            Regex rgx = new Regex("[^a-zA-Z0-9]");
            txtPassword.Text = rgx.Replace(e.NewTextValue, "");
            btnConfirm.IsVisible = true;
            // Confirm is enabled only for lengths from 8 up to MaxLength; with MaxLength 16, 7
            // characters leave it disabled and 8 enable it.
            btnConfirm.IsEnabled = (txtPassword.Text.Length >= 8) && !(txtPassword.Text.Length > txtPassword.MaxLength); 

        }
    }
}
