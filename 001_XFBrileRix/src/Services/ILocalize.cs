/*
 * The phone's preferred language, given by the platform, as a culture name such as "en-GB";
 * Rutine.SetLocale applies it to the string table.
 */
namespace XF_BrileRix.Services
{
    public interface ILocalize
    {
        string GetPreferredLanguage();
    }
}
