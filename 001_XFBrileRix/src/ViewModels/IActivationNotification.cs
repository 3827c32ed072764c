/*
 * A view model told when its page appears (Activate) and disappears (Deactivate).
 */
namespace XF_BrileRix.ViewModels
{
    public interface IActivationNotification
    {
        void Activate();
        void Deactivate();
    }
}
