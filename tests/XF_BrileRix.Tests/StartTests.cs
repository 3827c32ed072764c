using Android.OS;
using Android.StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using XF_BrileRix.Views;

namespace XF_BrileRix.Tests
{
    [Collection("App")]
    public class StartTests
    {
        class ShownPage : SettingsPage
        {
            public int Appearances;

            protected override void OnAppearing() => Appearances++;
        }

        class StartedApp : Xamarin.Forms.Application
        {
            public bool Started;

            protected override void OnStart() => Started = true;
        }

        // Starts as MainActivity does: Forms.Init, then LoadApplication with a NavigationPage over a page of 001.
        class LauncherActivity : FormsAppCompatActivity
        {
            public static StartedApp App;

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
                App = new StartedApp { MainPage = new NavigationPage(new ShownPage()) };
                LoadApplication(App);
            }
        }

        [Fact]
        public void LaunchingTheActivityStartsTheAppAndShowsItsFirstPage()
        {
            Headless.Reset();
            var activity = Phone.Launch(typeof(LauncherActivity));
            var page = (ShownPage)((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage;
            bool? answer = null;
            Headless.Loop.Do(async () => answer = await page.DisplayAlert("Title", "Question?", "Yes", "No"));

            Assert.Same(LauncherActivity.App, Xamarin.Forms.Application.Current);
            Assert.True(LauncherActivity.App.Started);
            Assert.Equal(1, page.Appearances);
            Assert.NotNull(page.FindByName<Entry>("LocationEntry"));
            Assert.Equal("Question?", Assert.Single(Headless.Alerts).Message);
            Headless.Loop.Do(() => Headless.Answer(true));
            Assert.True(answer);
            activity.Finish();
        }
    }
}
