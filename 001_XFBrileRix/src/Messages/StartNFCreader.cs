/*
 * Empty message type with nothing but a default constructor.
 */
namespace XF_BrileRix.Messages
{
    public class StartNFCreader
    {
        public StartNFCreader()
        {
        }
    }
}
