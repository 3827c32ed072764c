/*
 * Where a FirmwareFile is read from: the files embedded in the app, or the phone's downloads.
 */
namespace XF_BrileRix
{
    public enum FirmwareFolder
    {
        Resources,
        Downloads
    }
}
