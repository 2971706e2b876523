// Stand-in for UnityEngine.Application, Screen and SystemInfo: a desktop player whose settings the host sets.
using System;

namespace UnityEngine {
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26,
        Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34,
        Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41,
        Unknown = 42, Hungarian = 18
    }

    public static class Application {
        static string persistentPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "citymerge-data");

        /// <summary>Set by Quit(); the host's loop ends when it sees it.</summary>
        public static bool quitRequested { get; private set; }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get { return false; } }
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.brataren.citymerge";
        public static string productName { get; set; } = "City Merge";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Where PlayerPrefs and the game's files are kept; the host sets it (a saved game survives a restart).</summary>
        public static string persistentDataPath {
            get {
                System.IO.Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            set {
                PlayerPrefs.Unload();
                persistentPath = value;
            }
        }

        /// <summary>Prints the address on standard output (nothing is opened).</summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }

        public static void Quit() { quitRequested = true; }

        internal static void Reset() { quitRequested = false; }
    }

    /// <summary>The screen size the host sets; cameras and canvases read it.</summary>
    public static class Screen {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 326f;
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SystemInfo {
        public static string deviceModel { get { return "Host"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }
}
