/*
 * The link the connected reader is used over right now; None while no reader is connected, MQTT
 * when it is reached through its gateway and the broker.
 */
namespace XF_BrileRix
{
    public enum CurrentCommunicationType
    {
        None,
        Wifi,
        BLE,
        MQTT
    }
}
