using System;
using XF_BrileRix.Common;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminFingerDeletePopup : PopupPage
    {
        BrilerixDoorDevice _selectedDevice;

        bool _isProgress = false;
        /// <summary>
        /// Raised by OnConfirm with the confirm control's own sender and event args, after every
        /// popup has been dismissed.
        /// </summary>
        public event EventHandler MoveConfirmed;

        public AdminFingerDeletePopup()
        {
            InitializeComponent();

            IsAnimationEnabled = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAll();
        }

        /// <summary>
        /// Returning false keeps the popup open when the dimmed background is tapped, so it closes
        /// only through cancel, close or confirm.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        void CloseAll()
        {
            Common.Rutine.CloseAllPopups();
            // When the in-progress flag is set, the page beneath is also popped, on the main
            // thread because navigation touches the UI.
            if (_isProgress)
                Device.BeginInvokeOnMainThread(async () =>
                  {
                      await Navigation.PopAsync();
                  });
        }

        void OnCancel(object sender, EventArgs e)
        {
            CloseAll();
        }

        void OnConfirm(object sender, EventArgs e)
        {
            // Popups close before subscribers run.
            Common.Rutine.CloseAllPopups();

            if (MoveConfirmed != null)
                MoveConfirmed(sender, e);
        }
    }
}
