/*
 * Shows the users from DataController.Users in a popup. Tapping one hides the cancel and close
 * controls and raises UserSelected. If the authentication item is a Finger, it first pushes a
 * FingerDetail page and then closes all popups. Background taps never dismiss it.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    public partial class UserSelectPopup : PopupPage
    {
        /// <summary>
        /// Read only on a tap, to decide whether the finger detail page is opened.
        /// </summary>
        AuthenticationItem _authItem;

        public event EventHandler UserSelected;

        public UserSelectPopup(AuthenticationItem authItem)
        {
            _authItem = authItem;

            InitializeComponent();
            BindingContext = DataController.Users;

            IsAnimationEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();
        }

        protected override bool OnBackgroundClicked()
        {
            // With Rg.Plugins.Popup, returning false keeps the popup open when its background is
            // tapped.
            return false;
        }

		private async void LvUserList_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
            btnCancel.IsVisible = false;
            CloseImage.IsVisible = false;

            var user = (BrilerixUser) e.Item;

            // The chosen user is passed as the sender with empty args, so handlers must cast
            // sender to BrilerixUser.
            UserSelected?.Invoke(user, new EventArgs());

            if (_authItem is Finger finger)
            {
                await Navigation.PushAsync(new FingerDetail(user, finger), false);
            }

             // Runs on every tap, whether or not a page was pushed.
             Rutine.CloseAllPopups();
		}
	}
}
