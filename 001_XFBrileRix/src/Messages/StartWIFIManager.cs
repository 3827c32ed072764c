/*
 * Empty message type: it carries no data, so only its type matters.
 */
namespace XF_BrileRix.Messages
{
    public class StartWIFIManager
    {
        public StartWIFIManager()
        {
        }
    }
}
