/*
 * Lets the user enter and save a new user name in a popup. On confirm, the trimmed name is checked
 * against existing names through DataController and only added if none match. The confirm button
 * stays disabled while a save is in progress and is re-enabled on each rejection. ShowResponse
 * closes all popups and shows a success toast when given a SET_USER_NAME response. Typing
 * capitalizes the first letter.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    public partial class UserAddPopup : PopupPage
    {
        private bool _saving;

        public UserAddPopup()
        {
            InitializeComponent();
            IsAnimationEnabled = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            txtUserName.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void ShowResponse(EvbevioProtokolMsgResponse evbevioMsgReponse)
        {
            try
            {
                if (evbevioMsgReponse.msgType == Evbevio.MSG_TYPE.SET_USER_NAME)
                {
                    _saving = false;
                    var responseText = StringResources.ToastUserAddedSuccess;
                    Rutine.CloseAllPopups();
                    Rutine.LongToast(responseText);
                }
            }
            catch (Exception ex)
            {
                Rutine.ShortToast(StringResources.ErrorTextLabel + ex.Message);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void OnConfirm(object sender, EventArgs e)
        {
            // Disabled first so repeated taps cannot submit twice; only the rejection paths below
            // turn it back on.
            btnConfirm.IsEnabled = false;
            if (txtUserName.Text != null && txtUserName.Text.Trim().Length > 0)
            {
                // Only a result of 0 lets the add proceed; any other value is treated as a taken
                // name.
                if (DataController.CallUserByNameExists(txtUserName.Text.Trim()) == 0)
                {
                    _saving = true;
                    DataController.CallAddUser(txtUserName.Text.Trim());
                }
                else
                {
                    Rutine.LongToast(StringResources.UsernameExistsErrorText);
                    btnConfirm.IsEnabled = true;
                    return;
                }
            }
            else
            {
                Rutine.LongToast(StringResources.EnterUsernameText);
                btnConfirm.IsEnabled = true;
                return;
            }
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open on a background tap.
            return false;
        }

        private void Username_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The case-insensitive check stops the rewrite below from looping: typing "anna" sets
            // "Anna", and the next event sees "anna" versus "Anna" as equal and stops.
            if (e.OldTextValue == null || e.OldTextValue.ToLower() != e.NewTextValue.ToLower())
            {
                string name = "";
                if (txtUserName.Text.Length > 0)
                {
                    name = e.NewTextValue.Substring(0, 1).ToUpper();
                }
                if (txtUserName.Text.Length > 1)
                {
                    name += e.NewTextValue.Substring(1, e.NewTextValue.Length - 1);
                }
                txtUserName.Text = name;
            }
        }
    }
}
