/*
 * Message whose Start flag is set at construction; ErrCode and ErrMsg start as empty strings
 * rather than null.
 */
namespace XF_BrileRix.Messages
{
    public class DoorUnlocked
    {
        public bool Start { get; set; }
        public string ErrCode { get; set; } = "";
        public string ErrMsg { get; set; } = "";
        public DoorUnlocked(bool start)
        {
            this.Start = start;
        }
    }
}
