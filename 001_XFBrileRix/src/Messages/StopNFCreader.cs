/*
 * Message class with no fields; its type alone is the signal.
 */
namespace XF_BrileRix.Messages
{
    public class StopNFCreader
    {
        public StopNFCreader()
        {
        }
    }
}
