using System;
using System.Collections.Generic;
using CIG;
using IXBERO.Storage;

/// <summary>
/// Figures of the player's play, kept across runs.
/// </summary>
public class CIGGameStats : LanvoRix.Singleton<CIGGameStats>
{
	private const string StorageKey = "CIGGameStats";
	private const string FirstDateTimePlayedKey = "FirstDateTimePlayed";

	/// <summary>
	/// When the player first played (UTC), kept from the first run.
	/// </summary>
	public DateTime FirstDateTimePlayed
	{
		get
		{
			Dictionary<string, object> values = Storage.Load(StorageKey);
			StorageDictionary stored = new StorageDictionary(values);
			if (!values.ContainsKey(FirstDateTimePlayedKey))
			{
				stored.Set(FirstDateTimePlayedKey, DateTime.UtcNow);
				Storage.Save(StorageKey, values);
			}
			return stored.GetDateTime(FirstDateTimePlayedKey, DateTime.UtcNow);
		}
	}
}
