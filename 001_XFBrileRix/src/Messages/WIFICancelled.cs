/*
 * Empty message with no fields; receivers can only tell its type.
 */
namespace XF_BrileRix.Messages
{
    public class WIFICancelled
    {
        public WIFICancelled()
        {
        }
    }
}
