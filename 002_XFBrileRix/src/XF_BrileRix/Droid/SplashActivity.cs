/*
 * Acts as the launcher entry, showing the splash theme while it starts and then opening
 * MainActivity as soon as it resumes. Because the activity keeps no history, it leaves the back
 * stack once MainActivity opens.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;

namespace XF_BrileRix.Droid
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Locale, MainLauncher = true, NoHistory = true, Theme = "@style/MyTheme.Splash", Icon = "@drawable/favicon5", Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : AppCompatActivity
    {
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
            // The base call must come before the window flag is added.
            Window.AddFlags(WindowManagerFlags.TranslucentNavigation);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The base call must come before the window flag is added.
            Window.AddFlags(WindowManagerFlags.TranslucentNavigation);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Starts MainActivity every time this activity resumes, so the splash never waits on a
            // timer.
            StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
        }
    }
}
