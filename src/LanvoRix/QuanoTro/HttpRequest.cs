/*
 * Wraps a Unity WWW request as a coroutine task. The download begins when the object is built, and
 * the WWW itself is what YieldUntilDone hands to the coroutine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanvoRix.QuanoTro
{
    [Obsolete]
    public class HttpRequest : ICoroutineTask, ICoroutineTask<HttpRequest.HttpResponse>
    {
        public class HttpResponse
        {
            public string Data { get; set; }
            public int Code { get; set; }
        }

        private WWW _request;
        private HttpResponse _response;

        private HttpRequest(string call)
        {
            _request = new WWW(call);
        }

        private HttpRequest(string call, byte[] body, Dictionary<string, string> headers)
        {
            _request = new WWW(call, body, headers);
        }

        public static HttpRequest Post(string call, byte[] body, Dictionary<string, string> headers)
        {
            return new HttpRequest(call, body, headers);
        }

        public static HttpRequest Get(string call, Dictionary<string, string> headers)
        {
            return new HttpRequest(call, null, headers);
        }

        [Obsolete("Use HttpRequest.IsDone", false)]
        public bool isDone()
        {
            return _request.isDone;
        }

        public bool IsDone
        {
            get
            {
                return _request.isDone;
            }
        }

        public void Stop()
        {
            // The request is not stopped; the call only logs a warning.
            Debug.LogWarning("Cannot stop a Api request task!");
        }

        public void CheckForException()
        {
        }

        public object YieldUntilDone()
        {
            return _request;
        }

        public bool Running
        {
            get
            {
                // Running is simply the inverse of IsDone.
                return !_request.isDone;
            }
        }

        public HttpResponse Value
        {
            get
            {
                return Response;
            }
        }

        public HttpResponse Response
        {
            get
            {
                // Built once on first read and then cached, so read it only after IsDone. Any
                // error maps to code 0 with the error text as Data; everything else maps to code
                // 200 with the body text.
                if (_response == null)
                {
                    if (_request.error != null)
                    {
                        _response = new HttpResponse { Data = _request.error, Code = 0 };
                    }
                    else
                    {
                        _response = new HttpResponse { Data = _request.text, Code = 200 };
                    }
                }

                return _response;
            }
        }
    }
}
