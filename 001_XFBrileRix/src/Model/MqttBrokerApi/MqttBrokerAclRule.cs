/*
 * One ACL rule: action, permission and topic, each kept as a string.
 */
namespace XF_BrileRix.Model.MqttBrokerApi
{
    public class MqttBrokerAclRule
    {
        public string action { get; set; }
        public string permission { get; set; }
        public string topic { get; set; }
    }
}
