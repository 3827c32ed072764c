// Stand-in for Android.App (Activity, Application, Service, dialogs, notifications, the activity manager) and the
// registration attributes Xamarin.Android turns into the manifest. The lifecycle is driven by Android.StandIn.Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        Window window;

        public Intent Intent { get; set; }

        public Window Window => window ??= new Window();

        public bool IsResumed { get; private set; }

        public bool IsStopped { get; private set; }

        public bool IsFinishing { get; private set; }

        /// <summary>[Activity(NoHistory = true)]: the activity leaves the stack once another one starts.</summary>
        public bool NoHistory => GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;

        /// <summary>
        /// Empty, and no base call is checked here. Android throws SuperNotCalledException when an
        /// override of OnCreate, OnStart, OnResume, OnPause, OnStop or OnDestroy does not call the
        /// base method.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>Android calls this overload only for activities with persistableMode set.</summary>
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);

        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Phone.Finished(this);
        }

        /// <summary>The permission dialog: the user answers as Phone.GrantOnRequest says.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.PermissionRequests.Add(permissions);
            if (Phone.GrantOnRequest)
                Phone.GrantedPermissions.UnionWith(permissions);
            // Here the result is delivered at once, inside RequestPermissions, with no dialog.
            // Android returns from RequestPermissions first and calls OnRequestPermissionsResult
            // later, once the user has answered.
            OnRequestPermissionsResult(requestCode, permissions, permissions.Select(CheckSelfPermission).ToArray());
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() { IsStopped = false; OnStart(); }
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() { IsResumed = true; OnResume(); }
        internal void PerformPause() { IsResumed = false; OnPause(); }
        internal void PerformStop() { IsStopped = true; OnStop(); }
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Application : ContextWrapper
    {
        static Application context;

        /// <summary>The application context.</summary>
        public static Context Context => context ??= new Application();
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { None = 0, Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy() { }

        public abstract IBinder OnBind(Intent intent);

        /// <summary>StartForeground was called: a service started with StartForegroundService must call it in time.</summary>
        internal bool IsForeground { get; private set; }

        public void StartForeground(int id, Notification notification)
        {
            // Android takes no notification without an icon, nor one on a channel the app has not made (API 26+):
            // the app's main thread gets the crash next.
            if (notification.SmallIcon == 0 || (Phone.SdkInt >= 26 && !NotificationManager.Channels.Contains(notification.ChannelId)))
            {
                Xamarin.Forms.Platform.Android.Headless.Loop.Post(_ => Phone.Crash("RemoteServiceException: Bad notification for startForeground"), null);
                return;
            }
            IsForeground = true;
            Phone.Notifications.Add(notification);
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; }
        public string Title { get; private set; }
        public int SmallIcon { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification;

            public Builder(Context context, string channelId) => notification = new Notification { ChannelId = channelId };

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Notification Build() => notification;
        }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, [GeneratedEnum] NotificationImportance importance) => Id = id;

        public string Id { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>The ids of the channels the app has made (the system keeps them while the app is installed).</summary>
        internal static HashSet<string> Channels { get; } = new HashSet<string>();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels.Add(channel.Id);
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000, Mutable = 0x02000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }
        public PendingIntentFlags Flags { get; private set; }

        /// <summary>
        /// Any flags are accepted here. For apps targeting API 31 or higher, Android throws
        /// IllegalArgumentException when neither Immutable nor Mutable is set.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent, Flags = flags };
    }

    public class AlertDialog : Java.Lang.Object
    {
        readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool Showing { get; private set; }

        /// <summary>Dialogs on screen.</summary>
        public static List<AlertDialog> Shown { get; } = new List<AlertDialog>();

        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => buttons.Add((text, handler));

        public void Show()
        {
            Showing = true;
            Shown.Add(this);
        }

        /// <summary>The user taps a button.</summary>
        public void Click(int index)
        {
            Showing = false;
            Shown.Remove(this);
            buttons[index].Handler?.Invoke(this, new DialogClickEventArgs(-1 - index));
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            public AlertDialog Create() => new AlertDialog();
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public IList<RunningServiceInfo> GetRunningServices(int maxNum) =>
            Phone.Services.Keys.Take(maxNum).Select(t => new RunningServiceInfo { Service = new ComponentName(t) }).ToList();

        public class RunningServiceInfo : Java.Lang.Object
        {
            public ComponentName Service { get; set; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public int Priority { get; set; }
    }
}
