/*
 * Short on-screen notices, shown by the platform (Android: ToastMessage).
 */
namespace XF_BrileRix.Common
{
    public interface IToastMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
