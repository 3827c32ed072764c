/*
 * HTTP client of the MQTT broker's admin API (users and ACL rules of the built-in database), used
 * when a reader's gateway gets its own broker account. The API's base URL, key and secret are
 * settings: BRILERIX_BROKER_API (default http://<broker host>:18083/api/v5, the broker host being
 * BRILERIX_BROKER_HOST or mqtt.broker-host.example), BRILERIX_BROKER_API_KEY and
 * BRILERIX_BROKER_API_SECRET.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace XF_BrileRix.Model.MqttBrokerApi
{
    public enum MQTT_BROKER_RESPONSE_CODE
    {
        UNKNOWN_ERROR,
        ALREADY_EXISTS,
        SAVE_SUCCESS
    }

    public class BrokerApiService
    {
        private const string UsersPath = "/authentication/password_based:built_in_database/users";
        private const string AclRulesPath = "/authorization/sources/built_in_database/rules/users";

        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private readonly string _baseUrl;
        private readonly AuthenticationHeaderValue _authorization;

        public BrokerApiService()
        {
            _baseUrl = (Environment.GetEnvironmentVariable("BRILERIX_BROKER_API")
                ?? "http://" + (Environment.GetEnvironmentVariable("BRILERIX_BROKER_HOST") ?? "mqtt.broker-host.example") + ":18083/api/v5").TrimEnd('/');
            var credentials = (Environment.GetEnvironmentVariable("BRILERIX_BROKER_API_KEY") ?? "") + ":" + (Environment.GetEnvironmentVariable("BRILERIX_BROKER_API_SECRET") ?? "");
            _authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
        }

        /// <summary>
        /// True when the broker knows the user, false when it answers that there is no such user.
        /// Any other answer throws, so the caller does not take an unreachable broker for a free name.
        /// </summary>
        public async Task<bool> CheckIfUserExistAsync(string user)
        {
            using (var response = await SendAsync(HttpMethod.Get, UsersPath + "/" + Uri.EscapeDataString(user), null))
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                    return false;
                response.EnsureSuccessStatusCode();
                return true;
            }
        }

        public async Task<MQTT_BROKER_RESPONSE_CODE> CreateNewUserAsync(MqttBrokerUser user)
        {
            using (var response = await SendAsync(HttpMethod.Post, UsersPath, user))
                return await ResponseCodeAsync(response);
        }

        /// <summary>
        /// Lets the user publish and subscribe to the reader's own topics, BRILERIX/&lt;clientId&gt;/...
        /// </summary>
        public async Task<MQTT_BROKER_RESPONSE_CODE> SetupUserAclPermissionsAsync(MqttBrokerUser user, string clientId)
        {
            var permissions = new List<MqttBrokerAclPermission>
            {
                new MqttBrokerAclPermission
                {
                    username = user.user_id,
                    rules = new List<MqttBrokerAclRule>
                    {
                        new MqttBrokerAclRule { action = "all", permission = "allow", topic = "BRILERIX/" + clientId + "/#" }
                    }
                }
            };
            using (var response = await SendAsync(HttpMethod.Post, AclRulesPath, permissions))
                return await ResponseCodeAsync(response);
        }

        private Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object body)
        {
            var request = new HttpRequestMessage(method, _baseUrl + path);
            request.Headers.Authorization = _authorization;
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return _httpClient.SendAsync(request);
        }

        private static async Task<MQTT_BROKER_RESPONSE_CODE> ResponseCodeAsync(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
                return MQTT_BROKER_RESPONSE_CODE.SAVE_SUCCESS;

            var content = await response.Content.ReadAsStringAsync();
            MqttBrokerApiResponse error = null;
            try
            {
                error = JsonConvert.DeserializeObject<MqttBrokerApiResponse>(content);
            }
            catch (JsonException)
            {
            }

            return error?.code == "ALREADY_EXISTS" ? MQTT_BROKER_RESPONSE_CODE.ALREADY_EXISTS : MQTT_BROKER_RESPONSE_CODE.UNKNOWN_ERROR;
        }
    }
}
