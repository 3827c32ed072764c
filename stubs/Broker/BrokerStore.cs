// Stand-in for the broker's built-in user database and ACL rule table (what its admin HTTP API writes and the
// MQTT side reads on connect, publish and subscribe). Kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Broker
{
    public class AclRule
    {
        public string action { get; set; }      // publish | subscribe | all
        public string permission { get; set; }  // allow | deny
        public string topic { get; set; }       // topic filter, MQTT wildcards allowed
    }

    public class BrokerStore
    {
        class User
        {
            public string Password;
            public bool IsSuperuser;
        }

        readonly object _lock = new object();
        readonly Dictionary<string, User> _users = new Dictionary<string, User>();
        readonly Dictionary<string, List<AclRule>> _rules = new Dictionary<string, List<AclRule>>();

        public bool UserExists(string userId)
        {
            lock (_lock) return _users.ContainsKey(userId);
        }

        public bool? IsSuperuser(string userId)
        {
            lock (_lock) return _users.TryGetValue(userId, out var u) ? u.IsSuperuser : (bool?)null;
        }

        /// <summary>False when the user already exists.</summary>
        public bool AddUser(string userId, string password, bool isSuperuser = false)
        {
            lock (_lock)
            {
                if (_users.ContainsKey(userId))
                    return false;
                _users[userId] = new User { Password = password, IsSuperuser = isSuperuser };
                return true;
            }
        }

        public bool DeleteUser(string userId)
        {
            lock (_lock) return _users.Remove(userId);
        }

        public bool Authenticate(string userId, string password)
        {
            if (userId == null)
                return false;
            lock (_lock) return _users.TryGetValue(userId, out var u) && u.Password == password;
        }

        /// <summary>Replaces the user's rules when replace is set; otherwise false when the user already has rules.</summary>
        public bool SetRules(string username, IEnumerable<AclRule> rules, bool replace)
        {
            lock (_lock)
            {
                if (!replace && _rules.ContainsKey(username))
                    return false;
                _rules[username] = rules.ToList();
                return true;
            }
        }

        public List<AclRule> GetRules(string username)
        {
            lock (_lock) return _rules.TryGetValue(username, out var r) ? r.ToList() : null;
        }

        public bool DeleteRules(string username)
        {
            lock (_lock) return _rules.Remove(username);
        }

        /// <summary>
        /// Superusers may do anything. Otherwise the user's rules are tried in order and the first whose action and
        /// topic filter match decides; with no matching rule the answer is no.
        /// For subscribe the topic is the requested filter: a rule matches when its filter covers it.
        /// </summary>
        public bool IsAllowed(string username, string action, string topic)
        {
            lock (_lock)
            {
                if (username == null || !_users.TryGetValue(username, out var u))
                    return false;
                if (u.IsSuperuser)
                    return true;
                if (!_rules.TryGetValue(username, out var rules))
                    return false;
                foreach (var rule in rules)
                {
                    if (rule.action != "all" && rule.action != action)
                        continue;
                    if (TopicMatches(topic, rule.topic))
                        return rule.permission == "allow";
                }
                return false;
            }
        }

        /// <summary>True when the rule filter covers the topic (or filter): '+' one level, '#' the rest, and
        /// no wildcard at the first level matches a topic starting with '$'.</summary>
        public static bool TopicMatches(string topic, string filter)
        {
            var t = topic.Split('/');
            var f = filter.Split('/');
            if (t[0].StartsWith("$") && (f[0] == "+" || f[0] == "#"))
                return false;
            for (int i = 0; i < f.Length; i++)
            {
                if (f[i] == "#")
                    return true;
                if (i >= t.Length)
                    return false;
                if (f[i] != "+" && f[i] != t[i])
                    return false;
            }
            return t.Length == f.Length;
        }
    }
}
