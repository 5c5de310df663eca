using System.Collections.Generic;
using CIG;
using IXBERO.Storage;

/// <summary>
/// The build that the player first installed, kept from the first run.
/// </summary>
public static class InstallVersion
{
	public const int CurrentBuild = 20250;

	private const string StorageKey = "InstallVersion";
	private const string InstallBuildKey = "InstallBuild";

	public static int InstallBuild
	{
		get
		{
			Dictionary<string, object> values = Storage.Load(StorageKey);
			StorageDictionary stored = new StorageDictionary(values);
			if (!values.ContainsKey(InstallBuildKey))
			{
				stored.Set(InstallBuildKey, CurrentBuild);
				Storage.Save(StorageKey, values);
			}
			return stored.Get(InstallBuildKey, CurrentBuild);
		}
	}
}
