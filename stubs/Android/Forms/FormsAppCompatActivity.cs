// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: LoadApplication makes the app current and shows
// its MainPage; the activity's lifecycle drives the app's (OnStart, OnSleep, OnResume) as the real one does.
using System;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        enum State { Create, Start, Resume, Pause, Stop, Restart, Destroy }

        Application application;
        State previous = State.Create, current = State.Create;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>The status bar colour last set (nothing draws it).</summary>
        public global::Android.Graphics.Color StatusBarColor { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Change(State.Create);
        }

        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            this.application = application;
            Application.SetCurrentApplication(application);
            Headless.Show(application);
        }

        public void SetStatusBarColor(global::Android.Graphics.Color color) => StatusBarColor = color;

        protected override void OnStart()
        {
            base.OnStart();
            Change(State.Start);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            Change(State.Restart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Change(State.Resume);
            // The content view is attached: the page shows.
            application?.MainPage?.SendAppearing();
        }

        protected override void OnPause()
        {
            base.OnPause();
            Change(State.Pause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Change(State.Stop);
        }

        protected override void OnDestroy()
        {
            application?.MainPage?.SendDisappearing();
            base.OnDestroy();
            Change(State.Destroy);
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage != null && application.MainPage.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        void Change(State state)
        {
            previous = current;
            current = state;
            if (application == null)
                return;
            if (previous == State.Create && current == State.Start)
                application.SendStart();
            else if (previous == State.Restart && current == State.Start)
                application.SendResume();
            else if (previous == State.Pause && current == State.Stop)
                application.SendSleep();
        }
    }
}
