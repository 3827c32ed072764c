// Stand-in for what Xamarin.Forms.Platform.Android's renderers do for the app besides drawing: pages are
// "attached" (platform-enabled, OnAppearing/OnDisappearing as they come and go), alerts and action sheets wait for
// the user's answer, opened URIs are kept. What the phone stand-in needs to see the screen and press buttons is here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Headless
    {
        static bool installed;

        /// <summary>The UI thread's loop.</summary>
        public static MainLoop Loop { get; } = new MainLoop();

        /// <summary>Alerts shown and not yet answered, oldest first (answer with Answer).</summary>
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        /// <summary>Action sheets shown and not yet answered (answer with AnswerSheet).</summary>
        public static List<ActionSheetArguments> ActionSheets { get; } = new List<ActionSheetArguments>();

        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        /// <summary>Forms' own warnings (binding errors and the like).</summary>
        public static List<string> FormsLog { get; } = new List<string>();

        /// <summary>"Type.Property" of attached views changed off the UI thread (a renderer would throw on the phone).</summary>
        public static List<string> OffThreadChanges { get; } = new List<string>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>What Forms.Init sets up: the platform services on the calling thread's loop.</summary>
        internal static void Install()
        {
            Loop.Attach();
            ListenForAlerts();
            if (installed)
                return;
            installed = true;
            Device.PlatformServices = new PlatformServices(Loop);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Log.Listeners.Add(new DelegateLogListener((category, message) => FormsLog.Add(category + ": " + message)));
        }

        /// <summary>Alerts and action sheets come to the screen (again in a new process of the app).</summary>
        static void ListenForAlerts()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Loop, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Loop, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Loop, Page.AlertSignalName, (page, alert) => Alerts.Add(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Loop, Page.ActionSheetSignalName, (page, sheet) => ActionSheets.Add(sheet));
        }

        /// <summary>Answers the oldest alert (true = accept button).</summary>
        public static void Answer(bool accept)
        {
            var alert = Alerts[0];
            Alerts.RemoveAt(0);
            alert.SetResult(accept);
        }

        /// <summary>Answers the oldest action sheet with one of its buttons' text.</summary>
        public static void AnswerSheet(string button)
        {
            var sheet = ActionSheets[0];
            ActionSheets.RemoveAt(0);
            sheet.SetResult(button);
        }

        /// <summary>Shows the application's pages as the activity's content (FormsAppCompatActivity.LoadApplication).</summary>
        internal static void Show(Application application)
        {
            application.DescendantAdded += (s, e) => AttachTree(e.Element);
            application.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    application.MainPage?.SendDisappearing();
            };
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && application.MainPage != null)
                {
                    AttachTree(application.MainPage);
                    application.MainPage.SendAppearing();
                }
            };
            if (application.MainPage != null)
                AttachTree(application.MainPage);
        }

        /// <summary>Attaches an element and everything under it (what creating its renderers does).</summary>
        public static void AttachTree(Element element)
        {
            Attach(element);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                AttachTree(child);
        }

        static readonly ConditionalWeakTable<Element, object> attached = new ConditionalWeakTable<Element, object>();

        static void Attach(Element element)
        {
            if (attached.TryGetValue(element, out _))
                return;
            attached.Add(element, null);
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                visual.PropertyChanged += (s, e) =>
                {
                    if (!Loop.IsMainThread)
                        OffThreadChanges.Add(s.GetType().Name + "." + e.PropertyName);
                };
            }
            if (element is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    AttachTree(e.Page);
                    e.Page.SendAppearing();
                };
                navigation.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    navigation.CurrentPage?.SendAppearing();
                };
                navigation.PoppedToRoot += (s, e) =>
                {
                    foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
                        page.SendDisappearing();
                    navigation.CurrentPage?.SendAppearing();
                };
            }
            if (element is TabbedPage tabbed)
            {
                Page shown = tabbed.CurrentPage;
                tabbed.CurrentPageChanged += (s, e) =>
                {
                    shown?.SendDisappearing();
                    shown = tabbed.CurrentPage;
                    shown?.SendAppearing();
                };
            }
        }

        /// <summary>Drops the previous run's queued work, timers, alerts and records (one process, several app starts).</summary>
        public static void Reset()
        {
            Loop.Clear();
            Alerts.Clear();
            ActionSheets.Clear();
            OpenedUris.Clear();
            FormsLog.Clear();
            OffThreadChanges.Clear();
            QuitRequested = false;
        }

        sealed class DelegateLogListener : LogListener
        {
            readonly Action<string, string> write;

            public DelegateLogListener(Action<string, string> write) => this.write = write;

            public override void Warning(string category, string message) => write(category, message);
        }
    }
}
