/*
 * Wraps one flag telling whether the UI is up, so it can be passed as an object.
 */
namespace XF_BrileRix
{
    public class UIEvent
    {
        public bool IsUIUp { get; set; }
    }
}
