// Stand-in for Rg.Plugins.Popup (not served here): the event arguments of PopupNavigation's events,
// and the namespaces the app imports without using a member (Extensions, Enums, Animations.Base),
// each with the library's type of that name so that the imports resolve.
using System;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
    }
}

namespace Rg.Plugins.Popup.Animations.Base
{
    public abstract class BaseAnimation
    {
    }
}
