/*
 * Empty message type with only a default constructor and no data.
 */
namespace XF_BrileRix.Messages
{
    public class LocationListener
    {
        public LocationListener()
        {
        }
    }
}
