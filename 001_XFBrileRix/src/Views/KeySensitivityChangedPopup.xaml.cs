using System;
using Rg.Plugins.Popup.Services;
using XF_BrileRix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
    /// <summary>
    /// Defines the <see cref="KeySensitivityChangedPopup" />
    /// </summary>
    public partial class KeySensitivityChangedPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Defines the _authItem
        /// </summary>
        private AuthenticationItem _authItem;

        /// <summary>
        /// Defines the Result
        /// </summary>
        public ResultType Result = ResultType.None;

        /// <summary>
        /// Defines the UserSelected
        /// </summary>
        public event EventHandler UserSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeySensitivityChangedPopup"/> class.
        /// </summary>
        public KeySensitivityChangedPopup()
        {
            InitializeComponent();
            IsAnimationEnabled = false;
        }

        /// <summary>
        /// The OnAppearing
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// The OnBackgroundClicked
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        /// <summary>
        /// The OnCancel
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void OnCancel(object sender, EventArgs e)
        {
            Result = ResultType.Canceled;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync();
                    GC.Collect();
                }
            });
        }

        /// <summary>
        /// The OnConfirm
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void OnConfirm(object sender, EventArgs e)
        {
            Result = ResultType.OK;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync();
                    GC.Collect();
                }
            });
        }

        /// <summary>
        /// Defines the <see cref="ResultType" />
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// Defines the None
            /// </summary>
            None = 0,

            /// <summary>
            /// Defines the Canceled
            /// </summary>
            Canceled = 1,

            /// <summary>
            /// Defines the OK
            /// </summary>
            OK = 2
        }
    }
}
