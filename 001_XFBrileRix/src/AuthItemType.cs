/*
 * The kind of authentication item a user detail page enrolls next on the reader.
 */
namespace XF_BrileRix
{
    public enum AuthItemType
    {
        NfcDevice,
        KeyCode
    }
}
