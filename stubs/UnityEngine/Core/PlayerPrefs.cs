// Stand-in for UnityEngine: PlayerPrefs kept in memory, read from a file in persistentDataPath on first use and saved there.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's PlayerPrefs, this class has no DeleteKey or DeleteAll.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.txt";
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private static string readFrom;

        static PlayerPrefs()
        {
            EngineLoop.Resetting += () =>
            {
                values.Clear();
                readFrom = null;
            };
        }

        // The values, read from the file on first use and again once persistentDataPath changes.
        private static Dictionary<string, string> Values
        {
            get
            {
                if (readFrom == Application.persistentDataPath) return values;
                readFrom = Application.persistentDataPath;
                values.Clear();
                string path = Path.Combine(readFrom ?? "", FileName);
                if (!File.Exists(path)) return values;
                foreach (string line in File.ReadAllLines(path))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value.ToString();

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values) lines.Add(pair.Key + "\t" + pair.Value);
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, FileName), lines);
        }
    }
}
