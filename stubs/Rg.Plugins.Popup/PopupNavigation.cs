// Stand-in for Rg.Plugins.Popup's PopupNavigation (not served here). It keeps the popup stack and
// does what the Android platform part does: a pushed page goes on the stack at once, then on the
// main thread it gets Parent = Application.Current.MainPage and appears; a removed page disappears,
// loses its Parent and leaves the stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushing;
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popping;
        event EventHandler<PopupNavigationEventArgs> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        static IPopupNavigation _instance;

        public static IPopupNavigation Instance => _instance ??= new PopupNavigationImpl();

        public static void SetInstance(IPopupNavigation instance) => _instance = instance;
    }

    public class PopupNavigationImpl : IPopupNavigation
    {
        readonly object _locker = new object();
        readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushing;
        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popping;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_locker)
            {
                if (!Popup.IsInitialized)
                    throw new InvalidOperationException("You MUST call Rg.Plugins.Popup.Popup.Init(); prior to using it.");
                if (_popupStack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                Pushing?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                _popupStack.Add(page);
                // The animate flag only reaches the event arguments, and the page appears with no
                // animation, unlike Rg.Plugins.Popup, which plays the page's appearing animation
                // when animate is true.
                return OnMainThread(() =>
                {
                    page.Parent = Application.Current.MainPage;
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                    Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                });
            }
        }

        public Task PopAsync(bool animate = true)
        {
            lock (_locker)
            {
                if (!_popupStack.Any())
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                return RemovePageAsync(_popupStack.Last(), animate);
            }
        }

        public Task PopAllAsync(bool animate = true)
        {
            lock (_locker)
            {
                if (!_popupStack.Any())
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                return Task.WhenAll(_popupStack.ToList().Select(page => RemovePageAsync(page, animate)));
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (_locker)
            {
                if (page == null)
                    throw new InvalidOperationException("Page can not be null");
                if (!_popupStack.Contains(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                if (page.DisappearingTransactionTask != null)
                    return page.DisappearingTransactionTask;
                // No disappearing animation plays here, whatever animate is, unlike
                // Rg.Plugins.Popup, which animates the page out first when animate is true.
                var task = OnMainThread(() =>
                {
                    Popping?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                    page.SendDisappearing();
                    page.Parent = null;
                    lock (_locker)
                    {
                        _popupStack.Remove(page);
                        page.DisappearingTransactionTask = null;
                    }
                    Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                });
                page.DisappearingTransactionTask = task;
                return task;
            }
        }

        static Task OnMainThread(Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(true);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }
    }
}
