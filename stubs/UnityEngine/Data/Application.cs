// Stand-in for UnityEngine's Application, SystemInfo, Screen and SleepTimeout: device facts come from the settings
// (GAME_DATA, GAME_LANGUAGE, GAME_VERSION, GAME_GYRO), read when first needed and again after ReloadSettings().
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Reads device facts lazily from environment variables instead of the operating system,
    /// caching them until ReloadSettings clears the cache.
    /// </summary>
    public static class Application
    {
        private static string dataFolder;
        private static SystemLanguage? language;
        private static string appVersion;
        private static bool? gyro;

        // Drops the cached settings so the next use reads the environment again (EngineLoop.Reset calls this).
        public static void ReloadSettings()
        {
            dataFolder = null;
            language = null;
            appVersion = null;
            gyro = null;
        }

        public static string persistentDataPath
        {
            get
            {
                if (dataFolder == null)
                {
                    string folder = Environment.GetEnvironmentVariable("GAME_DATA");
                    if (string.IsNullOrEmpty(folder))
                        folder = "data";
                    dataFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
                Directory.CreateDirectory(dataFolder);
                return dataFolder;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                if (language == null)
                    language = ParseLanguage(Environment.GetEnvironmentVariable("GAME_LANGUAGE"));
                return language.Value;
            }
        }

        private static SystemLanguage ParseLanguage(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return SystemLanguage.English;
            value = value.Trim();
            switch (value.ToLowerInvariant())
            {
                case "ru": case "rus": return SystemLanguage.Russian;
                case "en": case "eng": return SystemLanguage.English;
                case "zh": case "cn": case "chn": return SystemLanguage.Chinese;
            }
            SystemLanguage parsed;
            if (!int.TryParse(value, out _) && Enum.TryParse(value, true, out parsed))
                return parsed;
            return SystemLanguage.Unknown;
        }

        public static string version
        {
            get
            {
                if (appVersion == null)
                {
                    string v = Environment.GetEnvironmentVariable("GAME_VERSION");
                    appVersion = string.IsNullOrEmpty(v) ? "1.0" : v;
                }
                return appVersion;
            }
        }

        internal static bool SupportsGyroscope
        {
            get
            {
                if (gyro == null)
                    gyro = Environment.GetEnvironmentVariable("GAME_GYRO") == "1";
                return gyro.Value;
            }
        }

        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        /// <summary>
        /// Only prints the address to the console; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("[OpenURL] " + url);
        }

        public static void Quit()
        {
            EngineLoop.RequestQuit();
        }
    }

    public sealed class SystemInfo
    {
        public static bool supportsGyroscope { get { return Application.SupportsGyroscope; } }
        public static string deviceName { get { return Environment.MachineName; } }

        // Stable per data folder, so two players on one machine differ.
    }

    public sealed class Screen
    {
        /// <summary>
        /// Fixed at 1280x720 in this stub, unlike Unity, which reports the current screen size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
