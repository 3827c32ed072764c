/*
 * Implements ILocalize with the phone's language setting (the default Java locale, e.g. "en-GB"),
 * which App hands to Rutine.SetLocale at start.
 */
using XF_BrileRix.Services;

[assembly: Xamarin.Forms.Dependency(typeof(XF_BrileRix.Droid.Localize))]
namespace XF_BrileRix.Droid
{
    public class Localize : ILocalize
    {
        public string GetPreferredLanguage()
        {
            return Java.Util.Locale.Default.ToLanguageTag();
        }
    }
}
