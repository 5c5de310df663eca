/*
 * Probes free space by writing a temporary file of random bytes of the requested size under the
 * persistent data path, then tries to delete it.
 */
using System;
using System.IO;
using UnityEngine;
using IXBERO.Storage;

public static class DiskSpaceChecker
{
	public static bool CanSaveFileOfSize(int kilobytes)
	{
		bool ret = true;
		string tempFileName = "checkdiskspacefile.tmp";
		string path = Path.Combine(Application.persistentDataPath, tempFileName);

		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Size is kilobytes * 1024 bytes, e.g. 4 gives 4096.
			byte[] bytes = new byte[kilobytes * 1024];
			System.Random rng = new System.Random();
			rng.NextBytes(bytes);

			File.WriteAllBytes(path, bytes);
		}
		catch (IOException e)
		{
			// IO errors that Storage.ExceptionMeansFullDisk accepts yield false; other IO errors
			// are logged and the result stays true.
			if (Storage.ExceptionMeansFullDisk(e))
			{
				ret = false;
			}
			else
			{
				Debug.LogError(e);
			}
		}
		catch (Exception e)
		{
			Debug.LogError(e);
			ret = false;
		}
		finally
		{
			try
			{
				File.Delete(path);
			}
			catch
			{
			}
		}
		return ret;
	}
}
