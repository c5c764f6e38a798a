// Stand-in for Unity's PlayerPrefs (engine not rebuilt; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    // Kept in a text file of escaped key=value lines: loaded when first used, written by Save.
    public static class PlayerPrefs
    {
        private static string _filePath = Path.Combine(Path.GetTempPath(), "messenger-playerprefs.txt");
        private static Dictionary<string, string> _values;

        // Stand-in only: the file the prefs are kept in; setting it drops what was loaded.
        public static string FilePath
        {
            get => _filePath;
            set
            {
                _filePath = value;
                _values = null;
            }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, string>();
                    if (File.Exists(_filePath))
                    {
                        foreach (string line in File.ReadAllLines(_filePath))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0)
                                _values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
                        }
                    }
                }
                return _values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(_filePath));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(_filePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }
    }
}
