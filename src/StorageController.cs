/*
 * Starts cloud storage once: Initialize authenticates, and on success pulls the cloud save unless
 * forever storage holds a flag marking an earlier load. Initialized turns true when the pull
 * reports back, or at once otherwise. The flag is set when a conflict resolves.
 */
using System.Collections.Generic;
using IXBERO.Core;
using IXBERO.Storage;

public static class StorageController
{
	private const string HasLoadedCloudSaveKey = "HasLoadedCloudSave";
	
	private static bool _initializing;
	public static bool Initialized { get; private set; }
	 
	public static CloudStorage CloudStorage { get; private set; }

	public static void Initialize()
	{
		// Also stops a second call while authentication is still pending.
		if (_initializing || Initialized)
		{
			return;
		}
		_initializing = true;

		CloudStorage = new CloudStorage();
		CloudStorage.Authenticate(OnCloudStorageAuthenticated);
	}

	public static void SaveAll()
	{
		CloudStorage.Push();
		Storage.SaveAll(false);
	}

	public static void ReplaceGameDictionary(Dictionary<string, object> replacement)
	{
		var storage = Storage.Get(StorageLifecycle.Game);
		// Clearing first means keys missing from the replacement do not survive.
		storage.Root.Clear();
		foreach (var key in replacement)
		{
			storage.Root.Add(key.Key, key.Value);			
		}
	}

	private static void OnCloudStorageAuthenticated(bool success)
	{
		if (success && Storage.Get(StorageLifecycle.Forever).Root.GetBoolean(HasLoadedCloudSaveKey, false) == false)
		{
			CloudStorage.ConflictResolved += OnConflictResolved;
			CloudStorage.Pull(OnCloudStorageLoaded);
		}
		else
		{
			_initializing = false;
			Initialized = true;
		}
	}

	private static void OnCloudStorageLoaded(bool success)
	{
		// Set whether or not the pull succeeded.
		_initializing = false;
		Initialized = true;
	}

	private static void OnConflictResolved()
	{
		CloudStorage.ConflictResolved -= OnConflictResolved;
		
		var foreverStorage = Storage.Get(StorageLifecycle.Forever);
		foreverStorage.Root[HasLoadedCloudSaveKey] = true;
	}
}
