/*
 * Wraps one flag telling whether the phone is moving, so it can be passed as an object.
 */
namespace XF_BrileRix
{
    public class MovingStatus
    {
        public bool IsMoving { get; set; }
    }
}
