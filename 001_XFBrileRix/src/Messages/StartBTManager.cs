/*
 * Message type with no payload, only a default constructor.
 */
namespace XF_BrileRix.Messages
{
    public class StartBTManager
    {
        public StartBTManager()
        {
        }
    }
}
