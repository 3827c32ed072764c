/*
 * Wraps one MQTT connection state code so it can be passed as a single object.
 */
namespace XF_BrileRix
{
    public class MqttEvent
    {
        public Evbevio.MqttState State { get; set; }
    }
}
