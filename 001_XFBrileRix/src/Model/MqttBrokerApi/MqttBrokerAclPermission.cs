/*
 * Binds a username to a list of ACL rules, shaped for JSON serialization.
 */
using System.Collections.Generic;

namespace XF_BrileRix.Model.MqttBrokerApi
{
    public class MqttBrokerAclPermission
    {
        public List<MqttBrokerAclRule> rules { get; set; }
        public string username { get; set; }
    }
}
