/*
 * Runs GET and POST requests as coroutines on a supplied ICoroutine runner and reports each
 * outcome through a pair of callbacks. Each coroutine yields on a WWW object until the download
 * ends. It then calls the error handler with code 0 or the response handler with code 200.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LanvoRix.QuanoTro
{
	[Obsolete("Use HttpRequest with IXBERO scheduler.")]
	public class HttpController : IHttpController
	{
		ICoroutine _coroutineRunner;

		public HttpController(ICoroutine runner)
		{
			_coroutineRunner = runner;
		}

		public void Get(string call, Action<int, string> responseHandler, Action<int, string> errorHandler)
		{
			_coroutineRunner.Run(doGet(call, responseHandler, errorHandler));
		}

		public void Post(string call, byte[] body, Dictionary<string,string> headers, Action<int, string> responseHandler, Action<int, string> errorHandler)
		{
			_coroutineRunner.Run(doPost(call, body, headers, responseHandler, errorHandler) );
		}

		IEnumerator doGet(string call, Action<int, string> responseHandler, Action<int, string> errorHandler)
		{
			var request = new WWW(call);
			yield return request;
			if (request.error != null)
			{
				if (errorHandler != null) { errorHandler(0, request.error); }
				else
				{
					Debug.LogError(string.Format("Calling: {0}", call));
					Debug.LogError(string.Format("Http error: {0}", request.error));
				}
			} else
			{
				// 200 is passed for every reply without an error; the real HTTP status is not
				// read.
				if (responseHandler != null) { responseHandler(200, request.text); }
			}
		}

		IEnumerator doPost(string call, byte[] body, Dictionary<string,string> headers, Action<int, string> responseHandler, Action<int, string> errorHandler)
		{
			var request = new WWW(call, body, headers);
			yield return request;
			// Unlike doGet, an empty error string also counts as success here.
			if (!string.IsNullOrEmpty(request.error))
			{
				if (errorHandler != null) { errorHandler(0, request.error); }
				else
				{
					// With no error handler, the request body is decoded as UTF-8 for the log.
					Debug.LogError(string.Format("Calling: {0}\nSending: {1}\nHttp error: {2}", call, Encoding.UTF8.GetString(body, 0, body.Length), request.error));
				}
			}
			else
			{
				if (responseHandler != null) { responseHandler(200, request.text); }
			}
		}
	}
}
