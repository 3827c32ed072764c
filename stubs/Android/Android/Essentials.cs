// Stand-in for the Android-only part of Xamarin.Essentials (Platform): it lives with the Android stand-in because it
// needs Android's Activity. CurrentActivity is the activity in front, as Essentials tracks it through the activity
// lifecycle callbacks. The other Essentials members are in stubs/Xamarin.Essentials.
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity => Phone.Activities.LastOrDefault(a => !a.IsFinishing);

        public static void Init(Activity activity, Bundle bundle)
        {
        }

        /// <summary>The activity hands on the permission dialog's answer; Phone.GrantedPermissions already holds it.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
