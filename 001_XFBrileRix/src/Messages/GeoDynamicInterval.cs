/*
 * Message carrying an integer interval that stays 15000 unless assigned.
 */
namespace XF_BrileRix.Messages
{
    public class GeoDynamicInterval
    {
        public int interval { get; set; } = 15000;

    }
}
