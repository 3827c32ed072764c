/*
 * Data-free message class whose type alone is the signal.
 */
namespace XF_BrileRix.Messages
{
    public class StopWIFIManager
    {
        public StopWIFIManager()
        {
        }
    }
}
