/*
 * Message carrying a single integer distance, which is zero unless assigned.
 */
namespace XF_BrileRix.Messages
{
    public class GeoDistances
    {
        public int distance { get; set; }
    }
}
