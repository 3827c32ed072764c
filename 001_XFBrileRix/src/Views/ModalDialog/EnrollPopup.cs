/*
 * The popup a user detail page shows while the reader enrols a keypad code or an NFC phone for the user: what to do at
 * the reader, then whether the admin confirmed and whether the enrolment succeeded or failed. A keypad code can also be
 * typed here: checked for its length and repeated digits, handed to the page (NewKeycodeAdding) and sent to the reader.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views.ModalDialog
{
    public class EnrollPopup : PopupPage
    {
        private readonly AuthItemType _type;
        private readonly BrilerixUser _user;
        private readonly Label lblTitle;
        private readonly Label lblHelp;
        private readonly Entry txtKeycode;
        private readonly Button btnConfirm;
        private readonly Button btnClose;

        // UserDetail takes a code typed on the phone from this (e.Id = the code) before the reader's reply.
        public event EventHandler<ResponseEventArgs> NewKeycodeAdding;

        public EnrollPopup(BrilerixUser user, AuthItemType type, AuthenticationItem item)
        {
            _type = type;
            _user = user;
            IsAnimationEnabled = false;
            CloseWhenBackgroundIsClicked = false;

            lblTitle = new Label { FontSize = 22, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            lblHelp = new Label { FontSize = 18, TextColor = Color.FromHex("#D0D0D0"), HorizontalTextAlignment = TextAlignment.Center };
            btnClose = new Button { Text = StringResources.DialogCancelButtonText };
            btnClose.Clicked += (s, e) => Rutine.CloseAllPopups();

            lblTitle.Text = type == AuthItemType.KeyCode ? StringResources.EnrollKeycodeInProgressTitle : StringResources.EnrollNfcInProgressTitle;
            ShowInProgress();

            var layout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#303030"),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20),
                Padding = new Thickness(20),
                Spacing = 15,
                Children = { lblTitle, lblHelp }
            };
            if (type == AuthItemType.KeyCode)
            {
                int length = DataController.SystemSettings.KeyCodeLength;
                txtKeycode = new Entry { Keyboard = Keyboard.Numeric, MaxLength = length, Placeholder = $"{StringResources.KeycodeLengthLabel}: {length}" };
                btnConfirm = new Button { Text = StringResources.DialogConfirmButtonText };
                btnConfirm.Clicked += BtnConfirm_Clicked;
                layout.Children.Add(txtKeycode);
                layout.Children.Add(btnConfirm);
            }
            layout.Children.Add(btnClose);
            Content = layout;
        }

        private void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            string code = (txtKeycode.Text ?? "").Trim();
            int length = DataController.SystemSettings.KeyCodeLength;
            if (code.Length != length || !code.All(char.IsDigit))
            {
                lblHelp.Text = $"{StringResources.KeycodeLengthLabel}: {length}";
                return;
            }
            // no digit may fill more than half of the code
            if (code.GroupBy(c => c).Max(g => g.Count()) > length / 2)
            {
                lblHelp.Text = StringResources.KeyCodeRepetitionsError;
                return;
            }
            btnConfirm.IsEnabled = false;
            NewKeycodeAdding?.Invoke(this, new ResponseEventArgs(long.Parse(code)));
            DataController.callAddKeyCode(code, _user.Id, _user.TimerId);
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
