// Stand-in for Xamarin.Forms.Maps' Android start-up call (package not served here): the Android
// head calls it with its activity and saved state; headless there is no map service to start.
namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(object activity, object bundle) => IsInitialized = true;
    }
}
