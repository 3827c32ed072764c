/*
 * Credential pair of user id and password, both plain strings.
 */
namespace XF_BrileRix.Model.MqttBrokerApi
{
    public class MqttBrokerUser
    {
        public string user_id { get; set; }
        public string password { get; set; }
    }
}
