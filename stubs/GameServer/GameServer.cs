// Stand-in for the game's web server: a plain HTTP server on loopback that keeps its users (each
// user's key is its friend code), their properties, and the gift codes with their rewards, expiry
// and use. The host (the example, the tests) starts it and sets it up.
//   GET  /pull?user_key=KEY      makes a user when the key is unknown or empty, and answers
//                                "user_key=KEY" and the user's properties, "name=value" a line.
//   POST /redeem                 form user_key and code: answers a refusal word or the reward,
//                                "1 Gold=500 Cash=2" (a version, then currency=amount pairs).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Server
{
    public sealed class GameServer : IDisposable
    {
        private class GiftCode
        {
            public string Reward;
            public DateTime Expiry;
            public HashSet<string> UsedBy = new HashSet<string>();
        }

        private readonly object _lock = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Dictionary<string, string>> _users = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, string> _defaultProperties = new Dictionary<string, string>();
        private readonly Dictionary<string, GiftCode> _giftCodes = new Dictionary<string, GiftCode>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, HashSet<string>> _friendCodeUsers = new Dictionary<string, HashSet<string>>();
        private readonly System.Random _random = new System.Random();
        private readonly Thread _thread;

        /// <summary>
        /// The reward of a friend code, to the player who redeems it.
        /// </summary>
        public string FriendCodeReward = "1 Gold=50";

        /// <summary>
        /// How many players may redeem one friend code.
        /// </summary>
        public int FriendCodeLimit = 3;

        public GameServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public string Url { get; private set; }

        public string AddUser()
        {
            lock (_lock)
            {
                string key;
                do
                {
                    key = "";
                    for (int i = 0; i < 6; i++)
                        key += "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[_random.Next(32)];
                } while (_users.ContainsKey(key));
                _users[key] = new Dictionary<string, string>();
                return key;
            }
        }

        /// <summary>
        /// Sets a property for every user (userKey null) or for one.
        /// </summary>
        public void SetProperty(string userKey, string name, string value)
        {
            lock (_lock)
                (userKey == null ? _defaultProperties : _users[userKey])[name] = value;
        }

        public void AddGiftCode(string code, string reward, DateTime expiry)
        {
            lock (_lock)
                _giftCodes[code] = new GiftCode { Reward = reward, Expiry = expiry };
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string answer;
                int status = 200;
                lock (_lock)
                {
                    Dictionary<string, string> form = Parse(context.Request.Url.Query.TrimStart('?'));
                    if (context.Request.HasEntityBody)
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(context.Request.InputStream))
                            foreach (KeyValuePair<string, string> pair in Parse(reader.ReadToEnd()))
                                form[pair.Key] = pair.Value;
                    }
                    string userKey;
                    form.TryGetValue("user_key", out userKey);
                    if (context.Request.Url.AbsolutePath == "/pull")
                    {
                        answer = Pull(userKey);
                    }
                    else if (context.Request.Url.AbsolutePath == "/redeem" && userKey != null && _users.ContainsKey(userKey) && form.ContainsKey("code"))
                    {
                        answer = Redeem(userKey, form["code"].Trim());
                    }
                    else
                    {
                        status = 400;
                        answer = "BAD_REQUEST";
                    }
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private string Pull(string userKey)
        {
            if (string.IsNullOrEmpty(userKey) || !_users.ContainsKey(userKey))
                userKey = AddUser();
            Dictionary<string, string> properties = new Dictionary<string, string>(_defaultProperties);
            foreach (KeyValuePair<string, string> property in _users[userKey])
                properties[property.Key] = property.Value;
            StringBuilder answer = new StringBuilder("user_key=" + userKey + "\n");
            foreach (KeyValuePair<string, string> property in properties)
                answer.Append(property.Key).Append('=').Append(property.Value).Append('\n');
            return answer.ToString();
        }

        private string Redeem(string userKey, string code)
        {
            GiftCode gift;
            if (_giftCodes.TryGetValue(code, out gift))
            {
                if (DateTime.UtcNow >= gift.Expiry)
                    return "GIFTCODE_EXPIRED";
                if (!gift.UsedBy.Add(userKey))
                    return "GIFTCODE_ALREADY_USED";
                return gift.Reward;
            }
            string friendCode = code.ToUpperInvariant();
            if (friendCode == userKey || !_users.ContainsKey(friendCode))
                return "UNKNOWN_CODE";
            HashSet<string> users;
            if (!_friendCodeUsers.TryGetValue(friendCode, out users))
                _friendCodeUsers[friendCode] = users = new HashSet<string>();
            if (users.Contains(userKey))
                return "FRIENDCODE_ALREADY_USED";
            if (users.Count >= FriendCodeLimit)
                return "FRIENDCODE_LIMIT_REACHED";
            users.Add(userKey);
            return FriendCodeReward;
        }

        private static Dictionary<string, string> Parse(string form)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in form.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.IndexOf('=');
                if (separator > 0)
                    values[WebUtility.UrlDecode(pair.Substring(0, separator))] = WebUtility.UrlDecode(pair.Substring(separator + 1));
            }
            return values;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
