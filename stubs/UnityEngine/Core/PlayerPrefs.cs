// Stand-in for UnityEngine: PlayerPrefs kept in memory and saved to a file in persistentDataPath.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.txt";
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        static PlayerPrefs()
        {
            EngineLoop.Resetting += () => values.Clear();
        }

        internal static void ReadFrom(string folder)
        {
            values.Clear();
            string path = Path.Combine(folder ?? "", FileName);
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
        }

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) =>
            values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;

        public static void SetInt(string key, int value) => values[key] = value.ToString();

        public static float GetFloat(string key, float defaultValue = 0f) =>
            values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public static void SetFloat(string key, float value) => values[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);

        public static string GetString(string key, string defaultValue = "") =>
            values.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetString(string key, string value) => values[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            var lines = new List<string>();
            foreach (var pair in values) lines.Add(pair.Key + "\t" + pair.Value);
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, FileName), lines);
        }
    }
}
