/*
 * How a saved reader is reached: over its Wi-Fi access point or over Bluetooth LE.
 */
namespace XF_BrileRix
{
    public enum ReaderCommunicationType
    {
        Wifi,
        BLE
    }
}
