/*
 * Four hex-string fields holding one timer's encoded start, end, days, type.
 */
namespace XF_BrileRix
{
    public class C_Timer
    {
        public string DATA_TSTART = "";
        public string DATA_TEND = "";
        public string DATA_MDAY = "";
        public string DATA_TYPE = "";
    }
}
