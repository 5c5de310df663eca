// Stand-in for the engine's WWW (Unity): a real HTTP request that a coroutine can wait on.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Starts a GET, or a form POST when postData is given, on one shared HttpClient as soon as it
    /// is built; until that task completes, a yielding coroutine keeps waiting and error and text
    /// read null and empty.
    /// </summary>
    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient _client = new HttpClient();

        private readonly Task _request;
        private string _text = "";
        private string _error;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                message.Content = new ByteArrayContent(postData);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            _request = Send(message);
        }

        private async Task Send(HttpRequestMessage message)
        {
            try
            {
                using (HttpResponseMessage response = await _client.SendAsync(message))
                {
                    _text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
        }

        public bool isDone { get { return _request.IsCompleted; } }
        public string error { get { return isDone ? _error : null; } }
        public string text { get { return isDone ? _text : ""; } }
        public override bool keepWaiting { get { return !isDone; } }
    }
}
