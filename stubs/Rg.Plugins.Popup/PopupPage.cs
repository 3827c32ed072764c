// Stand-in for Rg.Plugins.Popup's PopupPage (not served here): a ContentPage shown over the app's
// pages. Headless there is nothing to draw or animate; a tap on the background is
// SendBackgroundClick, which the phone stand-in calls where Android's renderer would.
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty IsAnimationEnabledProperty =
            BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public event EventHandler BackgroundClicked;

        public bool IsAnimationEnabled
        {
            get => (bool)GetValue(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        // Set while a removal is under way, so a second removal of the same page waits for it.
        internal System.Threading.Tasks.Task DisappearingTransactionTask { get; set; }

        // Back closes the popup unless the page overrides this to return true.
        protected override bool OnBackButtonPressed() => false;

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        // A tap outside the popup's content: the event first, then the override decides whether
        // the popup closes (as Android's popup renderer does).
        public bool SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            var close = OnBackgroundClicked();
            if (close)
                PopupNavigation.Instance.RemovePageAsync(this);
            return close;
        }
    }
}
