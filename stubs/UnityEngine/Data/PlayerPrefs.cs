// Stand-in for UnityEngine's PlayerPrefs: typed key/value pairs kept in a plain text file "playerprefs.txt" in
// Application.persistentDataPath (one "type<TAB>key<TAB>value" line each), loaded lazily, written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public const string FileName = "playerprefs.txt";

        private static readonly object gate = new object();
        private static Dictionary<string, object> values;
        private static string filePath;

        // Forgets the loaded values (and the file location); the next call loads the file again.
        public static void ResetCache()
        {
            lock (gate)
            {
                values = null;
                filePath = null;
            }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    // The file sits under Application.persistentDataPath, unlike Unity, which
                    // keeps PlayerPrefs in a platform store such as the Windows registry or a
                    // macOS plist.
                    filePath = Path.Combine(Application.persistentDataPath, FileName);
                    values = new Dictionary<string, object>();
                    if (File.Exists(filePath))
                    {
                        foreach (string line in File.ReadAllLines(filePath, Encoding.UTF8))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length != 3)
                                continue;
                            string key = Unescape(parts[1]);
                            string raw = Unescape(parts[2]);
                            if (parts[0] == "i" && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                                values[key] = i;
                            else if (parts[0] == "f" && float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                                values[key] = f;
                            else if (parts[0] == "s")
                                values[key] = raw;
                        }
                    }
                }
                return values;
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0)
                return s;
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private static void Write()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in Values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string raw = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(raw)).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            string temp = filePath + ".tmp";
            File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
            File.Move(temp, filePath, true);
        }

        private static void Set(string key, object value)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                Values[key] = value;
                // Each change reaches the disk at once here, unlike Unity, which by default writes
                // preferences only on application quit or when Save is called.
                Write();
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                return key != null && Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
            }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }

        public static bool HasKey(string key)
        {
            lock (gate)
                return key != null && Values.ContainsKey(key);
        }

        public static void Save()
        {
            lock (gate)
            {
                Dictionary<string, object> unused = Values;
                Write();
            }
        }
    }
}
