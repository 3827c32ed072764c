/*
 * Message type without data, made only through its default constructor.
 */
namespace XF_BrileRix.Messages
{
    public class InitDataLoad
    {
        public InitDataLoad()
        {
        }
    }
}
