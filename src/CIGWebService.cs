using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using CIG;
using IXBERO.Core;
using IXBERO.Storage;
using UnityEngine;

/// <summary>
/// The game's web service: pulls the player's user key (its friend code) and the server's
/// properties, and redeems codes. The server's address is the setting WEB_SERVICE_URL. The user
/// key is saved, so the next launch pulls as the same player.
/// </summary>
public sealed class CIGWebService : SingletonMonobehaviour<CIGWebService>
{
	public class WWWResponse
	{
		public string Error;
		public string Text;
	}

	public delegate void PullRequestCompletedEventHandler();

	public event PullRequestCompletedEventHandler PullRequestCompleted;

	private const string StorageKey = "CIGWebService";
	private const string UserKeyKey = "UserKey";

	public string UserKey { get; private set; }
	public bool HasPulled { get; private set; }
	/// <summary>
	/// The server's properties, by name; CIG.Extensions reads them.
	/// </summary>
	public Dictionary<string, string> Properties { get; private set; } = new Dictionary<string, string>();

	private static string ServerUrl
	{
		get { return Environment.GetEnvironmentVariable("WEB_SERVICE_URL") ?? ""; }
	}

	private void Start()
	{
		UserKey = new StorageDictionary(Storage.Load(StorageKey)).Get<string>(UserKeyKey, null);
		ForcePullRequest();
	}

	public void ForcePullRequest()
	{
		StartCoroutine(WWWWithoutTimeout(() => new WWW(ServerUrl + "pull?user_key=" + Uri.EscapeDataString(UserKey ?? "")), OnPulled));
	}

	public WWW RedeemCode(string code)
	{
		string form = "user_key=" + Uri.EscapeDataString(UserKey ?? "") + "&code=" + Uri.EscapeDataString(code);
		return new WWW(ServerUrl + "redeem", Encoding.UTF8.GetBytes(form), new Dictionary<string, string>());
	}

	/// <summary>
	/// A routine: waits for the request, however long it takes, then hands on its response.
	/// </summary>
	public IEnumerator WWWWithoutTimeout(Func<WWW> request, Action<WWWResponse> callback)
	{
		WWW www = request();
		yield return www;
		callback(new WWWResponse { Error = www.error, Text = www.text });
	}

	/// <summary>
	/// Reads a reward, "1 Gold=500 Cash=2": its version, then currency=amount pairs. What cannot be
	/// read is left out.
	/// </summary>
	public static Currencies ParseCurrencies(string text, out int version)
	{
		version = 0;
		Currencies currencies = new Currencies();
		foreach (string part in text.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int separator = part.IndexOf('=');
			decimal amount;
			if (separator < 0)
			{
				int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out version);
			}
			else if (decimal.TryParse(part.Substring(separator + 1), NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
			{
				currencies.SetValue(part.Substring(0, separator), amount);
			}
		}
		return currencies;
	}

	private void OnPulled(WWWResponse response)
	{
		if (!string.IsNullOrEmpty(response.Error))
		{
			Debug.LogError("Pull request error: " + response.Error);
			return;
		}

		Dictionary<string, string> values = new Dictionary<string, string>();
		foreach (string line in response.Text.Split('\n'))
		{
			int separator = line.IndexOf('=');
			if (separator > 0)
			{
				values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
			}
		}
		string userKey;
		if (values.TryGetValue("user_key", out userKey))
		{
			UserKey = userKey;
			Storage.Save(StorageKey, new Dictionary<string, object> { { UserKeyKey, userKey } });
			values.Remove("user_key");
		}
		Properties = values;
		HasPulled = true;
		FirePullRequestCompletedEvent();
	}

	private void FirePullRequestCompletedEvent()
	{
		if (PullRequestCompleted != null)
		{
			PullRequestCompleted();
		}
	}
}
