/*
 * Wraps an HttpRequest as a coroutine task whose result is a parsed ApiResponse. The static Get
 * and Post builders shape the URL, and the private constructors create the request. Callers wait
 * on IsDone or YieldUntilDone before reading Response, which turns the raw body into JSON data or
 * into an error code and message.
 */
using Boomlagoon.JSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LanvoRix.QuanoTro
{
    [Obsolete]
    public class ApiRequest : ICoroutineTask, ICoroutineTask<ApiRequest.ApiResponse>
    {
        public class ApiResponse
        {
            public JSONValue Data { get; set; }
            public int Code { get; set; }
            public string Error { get; set; }
            public int ErrorCode { get; set; }
        }

        private HttpRequest _request;

        private ApiRequest(string call)
        {
            // The unity parameter is always added last; the versioned Get("scores", "5", "abc")
            // yields "scores?v=5&app=abc&unity=1".
            call += call.Contains("?") ? "&unity=1" : "?unity=1";

            var headers = new Dictionary<string, string>();

            _request = HttpRequest.Get(call, headers);
        }

        private ApiRequest(string call, JSONValue json)
        {
            call += call.Contains("?") ? "&unity=1" : "?unity=1";

            var headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            var encoding = new UTF8Encoding();
            // The JSON text is sent as UTF-8 bytes, matching the Content-Type header above.
            var body = encoding.GetBytes(json.ToString());

            _request = HttpRequest.Post(call, body, headers);
        }

        public static ApiRequest Post(string call, JSONValue json)
        {
            return new ApiRequest(call, json);
        }

        public static ApiRequest Post(string call, JSONValue json, string v, string app)
        {
            // Checks for an existing query string so the first parameter gets ? and later ones get
            // &.
            call += (call.Contains("?") ? "&" : "?") + "v=" + v + "&app=" + app;

            return new ApiRequest(call, json);
        }

        public static ApiRequest Get(string call)
        {
            return new ApiRequest(call);
        }

        public static ApiRequest Get(string call, string v, string app)
        {
            call += (call.Contains("?") ? "&" : "?") + "v=" + v + "&app=" + app;

            return new ApiRequest(call);
        }

        public void Stop()
        {
            // The underlying request is not cancelled; this only logs a warning and the request
            // keeps running.
            Debug.LogWarning("Cannot stop a Api request task!");
        }

        public void CheckForException()
        {
        }

        public object YieldUntilDone()
        {
            return _request.YieldUntilDone();
        }

        public bool IsDone
        {
            get
            {
                return _request.IsDone;
            }
        }

        public bool Running
        {
            get
            {
                return _request.Running;
            }
        }

        public ApiResponse Value
        {
            get
            {
                return Response;
            }
        }

        public ApiResponse Response
        {
            get
            {
                // Only a result of 200 is parsed. HttpRequest reports 200 for any reply without an
                // error and 0 otherwise, so the else branch receives code 0 and the error text.
                if (_request.Response.Code == 200)
                {
                    // Every read parses anew and builds a new ApiResponse. Because HttpRequest
                    // caches its response on first read, reading this before IsDone fixes an
                    // unfinished result.
                    var response = _request.Response.Data;
                    if (response.Trim().StartsWith("{") || response.Trim().StartsWith("["))
                    {
                        JSONValue json;
                        if (response.Trim().StartsWith("{"))
                        {
                            var obj = JSONObject.Parse(response);
                            if (obj == null) { return new ApiResponse { Code = 0, Error = "Unable to parse server json.", ErrorCode = 0 }; }
                            json = new JSONValue(obj);
                        }
                        else
                        {
                            // An array reply is wrapped under a data key for the object parser and
                            // then taken back out.
                            var obj = JSONObject.Parse("{\"data\":" + response + "}");
                            if (obj == null) { return new ApiResponse { Code = 0, Error = "Unable to parse server json.", ErrorCode = 0 }; }
                            json = obj.GetValue("data");
                        }

                        if (json.Type == JSONValueType.Object && json.Obj.ContainsKey("code") && json.Obj.ContainsKey("message"))
                        {
                            // A server error object yields its code, message and error fields,
                            // with 0 and a fixed message passed as defaults; Data stays null.
                            return new ApiResponse { Code = JSONParse.IntField(json.Obj, "code", 0), Error = JSONParse.StringField(json.Obj, "message", "No message in server response!"), ErrorCode = JSONParse.IntField(json.Obj, "error", 0) };
                        }
                        else
                        {
                            return new ApiResponse { Code = 200, Data = json };
                        }
                    }
                    else
                    {
                        // A 200 reply that is not JSON is still reported as a failure with code 0.
                        return new ApiResponse { Code = 0, Error = "no internet :" + response };
                    }
                }
                else
                {
                    return new ApiResponse { Code = _request.Response.Code, Error = "no internet :" + _request.Response.Data };
                }
            }
        }

        [Obsolete("Use ApiRequest.IsDone", false)]
        public bool isDone()
        {
            return _request.IsDone;
        }

        [Obsolete("Use ApiRequest.YieldUntilDone", false)]
        public IEnumerator Wait()
        {
            // Yields one frame at a time until the request finishes.
            while (!IsDone)
            {
                yield return null;
            }
        }
    }
}
