/*
 * Sends JSON API calls over an IHttpController and sorts each reply into a success or an error
 * callback. Both calls add unity, app and version query parameters. A body that starts with { or [
 * is then treated as JSON, and anything else as a connection failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Boomlagoon.JSON;

namespace LanvoRix.QuanoTro
{
	[Obsolete("Use ApiRequest with IXBERO scheduler.")]
	public class ApiController
	{
		IHttpController _http;
		string _gameUuid;
		int _gameBuild;

		public ApiController(IHttpController http, string gameUuid, int gameBuild)
		{
			_http = http;
			_gameUuid = gameUuid;
			_gameBuild = gameBuild;
		}

		public void ApiPost(string call, JSONValue json, Action<JSONValue> responseHandler, Action<int, string> errorHandler)
		{
			// Add unity=1 parameter to API calls (fixes server side Javascript issues)
			call += call.Contains("?") ? "&unity=1" : "?unity=1";
			// The query string always exists after the line above, so these are joined with &; for
			// example "scores" becomes "scores?unity=1&app=<uuid>&v=<build>".
			call += "&app=" + _gameUuid + "&v=" + _gameBuild;

			var encoding = new UTF8Encoding();
			var headers = new Dictionary<string, string>();
			headers.Add("Content-Type", "application/json");
			// The status code passed to the callback is not read; only the body text decides
			// between responseHandler and errorHandler. Transport failures go straight to
			// errorHandler.
			_http.Post(call, encoding.GetBytes(json.ToString()), headers, (code, response) =>
				{
					if (response.Trim().StartsWith("{") || response.Trim().StartsWith("["))
					{
						JSONValue newJson;
						if (response.Trim().StartsWith("{"))
						{
							var obj = JSONObject.Parse(response);
							if (obj == null) { errorHandler(0, "Unable to parse server json."); return; }
							newJson = new JSONValue(obj);
						}
						else
						{
							// A top-level array is wrapped as the data field of an object so the
							// object parser can read it, then unwrapped again.
							var obj = JSONObject.Parse("{\"data\":" + response + "}");
							if (obj == null) { errorHandler(0, "Unable to parse server json."); return; }
							newJson = obj.GetValue("data");
						}

						// Any object reply carrying both code and message is taken as a server
						// error, even if it holds other data.
						if (newJson.Type == JSONValueType.Object && newJson.Obj.ContainsKey("code") && newJson.Obj.ContainsKey("message"))
						{
							errorHandler((int)newJson.Obj.GetNumber("code"), newJson.Obj.GetString("message"));
						}
						else
						{
							responseHandler(newJson);
						}
					}
					else
					{
						// Non-JSON text is reported with code 0 and the body appended after the
						// fixed prefix.
						errorHandler(0, "no internet :" + response);
					}
				}, errorHandler );
		}

		public void ApiGet(string call, Action<JSONValue> responseHandler, Action<int, string> errorHandler)
		{
			// Add unity=1 parameter to API calls (fixes server side Javascript issues)
			call += call.Contains("?") ? "&unity=1" : "?unity=1";
			call += "&app=" + _gameUuid + "&v=" + _gameBuild;
			_http.Get(call, (code, response) => 
				{
					// Can't parse directly to a JsonObject as we may be receiving an highscore array payload from API.
					if (response.Trim().StartsWith("{") || response.Trim().StartsWith("["))
					{
						JSONValue json;
						if (response.Trim().StartsWith("{"))
						{
							var obj = JSONObject.Parse(response);
							if (obj == null) { errorHandler(0, "Unable to parse server json."); return; }
							json = new JSONValue(obj);
						}
						else
						{
							var obj = JSONObject.Parse("{\"data\":" + response + "}");
							if (obj == null) { errorHandler(0, "Unable to parse server json."); return; }
							json = obj.GetValue("data");
						}

						if (json.Type == JSONValueType.Object && json.Obj.ContainsKey("code") && json.Obj.ContainsKey("message"))
						{
							errorHandler((int)json.Obj.GetNumber("code"), json.Obj.GetString("message"));
						}
						else
						{
							responseHandler(json);
						}
					}
					else
					{
						errorHandler(0, "no internet :" + response);
					}
				}, errorHandler);
		}
	}
}
