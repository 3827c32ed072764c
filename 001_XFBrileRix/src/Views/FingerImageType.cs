/*
 * How a finger is drawn on the hand picture: plain, selected, or holding saved fingerprints.
 */
namespace XF_BrileRix.Views
{
    public enum FingerImageType
    {
        normal,
        selected,
        exist
    }
}
