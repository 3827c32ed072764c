/*
 * The popup a user detail page shows while the reader enrols a keypad code or an NFC phone for the user: what to do at
 * the reader, then whether the admin confirmed and whether the enrolment succeeded or failed.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views.ModalDialog
{
    public class EnrollPopup : PopupPage
    {
        private readonly AuthItemType _type;
        private readonly Label lblTitle;
        private readonly Label lblHelp;
        private readonly Button btnClose;

        // UserDetail takes a code typed on the phone from this (e.Id = the code); here the code is entered at the reader.
        public event EventHandler<ResponseEventArgs> NewKeycodeAdding;

        public EnrollPopup(BrilerixUser user, AuthItemType type, AuthenticationItem item)
        {
            _type = type;
            IsAnimationEnabled = false;
            CloseWhenBackgroundIsClicked = false;

            lblTitle = new Label { FontSize = 22, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            lblHelp = new Label { FontSize = 18, TextColor = Color.FromHex("#D0D0D0"), HorizontalTextAlignment = TextAlignment.Center };
            btnClose = new Button { Text = StringResources.DialogCancelButtonText };
            btnClose.Clicked += (s, e) => Rutine.CloseAllPopups();

            lblTitle.Text = type == AuthItemType.KeyCode ? StringResources.EnrollKeycodeInProgressTitle : StringResources.EnrollNfcInProgressTitle;
            ShowInProgress();

            Content = new StackLayout
            {
                BackgroundColor = Color.FromHex("#303030"),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20),
                Padding = new Thickness(20),
                Spacing = 15,
                Children = { lblTitle, lblHelp, btnClose }
            };
        }

        private void ShowInProgress()
        {
            lblHelp.Text = _type == AuthItemType.KeyCode ? StringResources.EnrollKeycodeInProgressHelp : StringResources.EnrollNfcInProgressHelp;
        }

        public void AdminConfirmed()
        {
            Device.BeginInvokeOnMainThread(ShowInProgress);
        }

        public void EnrollSuccess()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lblHelp.Text = _type == AuthItemType.KeyCode ? StringResources.EnrollKeycodeSuccess : StringResources.EnrollNfcSuccess;
                btnClose.Text = StringResources.DialogButtonOKText;
            });
        }

        public void EnrollFailed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lblHelp.Text = _type == AuthItemType.KeyCode ? StringResources.EnrollKeycodeFailed : StringResources.EnrollNfcFailed;
                btnClose.Text = StringResources.DialogButtonOKText;
            });
        }
    }
}
