// Stand-in for Rg.Plugins.Popup's platform entry point (not served here): Init, which the Android
// head calls with its activity, and SendBackPressed, which gives the back button to the top popup
// before the app's own pages.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(object context = null) => IsInitialized = true;

        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var popupNavigation = PopupNavigation.Instance;
            if (popupNavigation.PopupStack.Count > 0)
            {
                var lastPage = popupNavigation.PopupStack.Last();
                if (!lastPage.SendBackButtonPressed())
                    Device.BeginInvokeOnMainThread(async () => await popupNavigation.RemovePageAsync(lastPage));
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
