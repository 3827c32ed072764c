/*
 * Response shape holding a code, message and user id as strings, plus a superuser flag.
 */
namespace XF_BrileRix.Model.MqttBrokerApi
{
    public class MqttBrokerApiResponse
    {
        public string code { get; set; }
        public string message { get; set; }
        public string user_id { get; set; }
        public bool is_superuser { get; set; }


    }
}
