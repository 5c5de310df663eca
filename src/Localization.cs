using System.Collections.Generic;
using System.IO;

/// <summary>
/// The interface's texts, by key, from the strings file (Data/Localization.txt: one "key = text"
/// a line). A missing key gives the key itself.
/// </summary>
public static class Localization
{
	private static readonly Dictionary<string, string> _texts = Load();

	public static string Get(string key)
	{
		string text;
		return _texts.TryGetValue(key, out text) ? text : key;
	}

	/// <summary>
	/// The text with its {0}, {1} ... replaced by the arguments.
	/// </summary>
	public static string Format(string key, params object[] args)
	{
		return string.Format(Get(key), args);
	}

	private static Dictionary<string, string> Load()
	{
		Dictionary<string, string> texts = new Dictionary<string, string>();
		using (StreamReader reader = new StreamReader(typeof(Localization).Assembly.GetManifestResourceStream("Localization.txt")))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				int separator = line.IndexOf('=');
				if (separator > 0)
				{
					texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
				}
			}
		}
		return texts;
	}
}
