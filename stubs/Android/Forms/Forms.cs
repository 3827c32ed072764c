// Stand-in for Xamarin.Forms.Platform.Android's Forms class: Init installs the headless platform (Headless) instead
// of binding Forms to Android views.
using System;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Headless.Install();
            IsInitialized = true;
        }
    }
}
