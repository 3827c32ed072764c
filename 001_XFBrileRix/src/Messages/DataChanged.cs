/*
 * Empty message with no payload; only its type is distinguished.
 */
namespace XF_BrileRix.Messages
{
    public class DataChanged
    {
        public DataChanged()
        {
        }
    }
}
