/*
 * Shows a popup for choosing the key code length, with picker positions offset by 4 from the
 * stored length. On confirm, an unchanged choice just closes the popup. A changed choice first
 * asks for confirmation; if accepted, it saves the new length and removes every key code from
 * every user. The popup closes either way.
 */
using System;
using System.Collections.Generic;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeycodeLengthChangePopup : PopupPage
    {
        #region Fields

        private bool _saving;
        private int _originalSelectedIndex;
        #endregion

        #region Constructor

        public KeycodeLengthChangePopup()
        {
            InitializeComponent();

            IsAnimationEnabled = true;

            // The picker index is the stored length minus 4, so a stored length of 6 selects index
            // 2.
            pickerCodeLength.SelectedIndex = DataController.SystemSettings.KeyCodeLength - 4;
            // Kept so OnConfirm can tell whether the user actually changed the selection.
            _originalSelectedIndex = pickerCodeLength.SelectedIndex;
        }

        #endregion

        #region State Management
        /// <summary>
        /// Override of <see cref="Page.OnAppearing"/>
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing(); 
            
        }

        /// <summary>
        /// Override of <see cref="Page.OnDisappearing"/>
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Handles a protocol response message.
        /// </summary>
        /// <param name="evbevioMsgReponse">The parsed protocol response.</param>
        private void ShowResponse(EvbevioProtokolMsgResponse evbevioMsgReponse)
        {
            try
            {
                // Only SET_USER_NAME responses are acted on; any other message type passes through
                // with no effect.
                if (evbevioMsgReponse.msgType == Evbevio.MSG_TYPE.SET_USER_NAME)
                {
                    _saving = false;
                    var message = "";
                    Rutine.CloseAllPopups();
                    Rutine.LongToast(message);
                }
            }
            catch (Exception ex)
            {
                Rutine.ShortToast($"{StringResources.ErrorTextLabel}{ex.Message}");
                Crashes.TrackError(ex);
            }
        }

        #endregion

        #region Events
        private void OnConfirm(object sender, EventArgs e)
        {
            btnConfirm.IsEnabled = false;
            // With no change there is nothing to save and no key codes are cleared.
            if (_originalSelectedIndex != pickerCodeLength.SelectedIndex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(StringResources.DialogWarningTitle, 
                        StringResources.EnterNewNumcodeLengthWarning, 
                        StringResources.DialogConfirmButtonText, 
                        StringResources.DialogCancelButtonText))
                    {

                        // The new length is parsed from the selected item's text rather than
                        // derived from the index, so an item reading "6" stores 6.
                        DataController.SystemSettings.KeyCodeLength = Convert.ToInt32(pickerCodeLength.SelectedItem.ToString());
                        foreach (var user in DataController.Users.UserList)
                        {
                            // Removal runs over a copy, so the list being enumerated is not
                            // modified by RemoveKeycode.
                            var kcList = new List<KeyCode>(user.KeyCodeList);
                            kcList.ForEach(k => user.RemoveKeycode(k));
                        }
                    }

                    // Runs whether the warning was confirmed or cancelled.
                    Rutine.CloseAllPopups();
                });
            }
            else
            {
                Rutine.CloseAllPopups();
            }
            // This runs as soon as the dialog is queued, not after the user answers it.
            btnConfirm.IsEnabled = true;
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the area outside it is tapped, so it
            // closes only through its own buttons.
            return false;
        }
        #endregion
    }
}
