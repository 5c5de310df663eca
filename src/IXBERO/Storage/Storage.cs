using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace IXBERO.Storage
{
    /// <summary>
    /// Saved dictionaries, one file a key under the persistent data folder, as JSON.
    /// </summary>
    public static class Storage
    {
        // ERROR_HANDLE_DISK_FULL and ERROR_DISK_FULL on Windows, ENOSPC on Linux and macOS.
        private const int HandleDiskFull = 39;
        private const int DiskFull = 112;
        private const int NoSpaceLeftOnDevice = 28;

        /// <summary>
        /// Returns true when the error says that the disk is full.
        /// </summary>
        public static bool ExceptionMeansFullDisk(IOException e)
        {
            int code = e.HResult & 0xFFFF;
            return code == HandleDiskFull || code == DiskFull || code == NoSpaceLeftOnDevice;
        }

        /// <summary>
        /// The dictionary saved under the key: empty when there is none. Numbers come back as long
        /// or double, lists as lists.
        /// </summary>
        public static Dictionary<string, object> Load(string key)
        {
            string path = PathOf(key);
            if (!File.Exists(path))
            {
                return new Dictionary<string, object>();
            }
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                return (Dictionary<string, object>)ToObject(document.RootElement);
            }
        }

        public static void Save(string key, Dictionary<string, object> values)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(PathOf(key), JsonSerializer.Serialize(values));
        }

        private static string PathOf(string key)
        {
            return Path.Combine(Application.persistentDataPath, key + ".json");
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var values = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        values[property.Name] = ToObject(property.Value);
                    }
                    return values;
                case JsonValueKind.Array:
                    var items = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        items.Add(ToObject(item));
                    }
                    return items;
                case JsonValueKind.Number:
                    long number;
                    return element.TryGetInt64(out number) ? (object)number : element.GetDouble();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return null;
            }
        }
    }
}
