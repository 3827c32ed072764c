/*
 * Message carrying a BrilerixDoorDevice, which is null until Device is assigned.
 */
namespace XF_BrileRix.Messages
{
    public class ConnectBLE
    {
        public BrilerixDoorDevice Device { get; set; }
        public ConnectBLE()
        {
        }
    }
}
