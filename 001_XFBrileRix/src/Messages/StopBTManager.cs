/*
 * Payload-free message; its type is the only information it carries.
 */
namespace XF_BrileRix.Messages
{
    public class StopBTManager
    {
        public StopBTManager()
        {
        }
    }
}
