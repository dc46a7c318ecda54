// Stand-in for the Unity engine: the application, this machine as the device, player prefs, the log
// and the plain components and values that the scripts use. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        LinuxPlayer,
        LinuxEditor,
    }

    /// <summary>
    /// Application.platform can be set here so the host or a test can choose the build's platform;
    /// Unity's Application.platform is read-only.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// This machine's player platform until the host sets the one a build is for.
        /// </summary>
        public static RuntimePlatform platform { get; set; } =
            Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer
            : Directory.Exists("/System/Library") ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Always false, even with platform set to an editor value; Unity gives true when running
        /// in the Editor.
        /// </summary>
        public static bool isEditor => false;

        public static string persistentDataPath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PersistentData");

        public static string streamingAssetsPath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop,
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always Desktop, even with platform set to Android or IPhonePlayer; Unity reports the
        /// device it runs on.
        /// </summary>
        public static DeviceType deviceType => DeviceType.Desktop;

        /// <summary>
        /// A hash of this machine's id, the same on every run.
        /// </summary>
        public static string deviceUniqueIdentifier { get; } = string.Concat(
            SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName))
                .Select(b => b.ToString("x2")));
    }

    /// <summary>
    /// Kept in a file under persistentDataPath; Save writes it, so it lasts from one run to the next.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static Dictionary<string, string> prefs;

        static Dictionary<string, string> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = new Dictionary<string, string>();
                    if (File.Exists(file))
                    {
                        foreach (string[] pair in File.ReadAllLines(file).Select(line => line.Split('\t')))
                            prefs[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair[1]);
                    }
                }
                return prefs;
            }
        }

        public static string GetString(string key) => Prefs.TryGetValue(key, out string value) ? value : string.Empty;

        public static void SetString(string key, string value) => Prefs[key] = value;

        public static void SetInt(string key, int value) => Prefs[key] = value.ToString();

        public static bool HasKey(string key) => Prefs.ContainsKey(key);

        public static void DeleteKey(string key) => Prefs.Remove(key);

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(file, Prefs.Select(pair => Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(pair.Value)));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public struct LayerMask
    {
        // Unity's built-in layers, by number; 3 has no name.
        static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>
        /// Only the built-in layer names are known, so a layer added in a project's settings gives
        /// -1 here, where Unity gives its number.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(builtInLayers, layerName);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        public override string ToString() => string.Format("({0}, {1}, {2}, {3})", x, y, z, w);
    }

    public class ExecuteInEditModeAttribute : Attribute { }

    public class Renderer : Component
    {
        public int lightmapIndex = -1;
        public Vector4 lightmapScaleOffset = new Vector4(1, 1, 0, 0);
    }

    public class Camera : Component { }

    public class Canvas : Component
    {
        public Camera worldCamera;
        public int sortingOrder;
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public float fillAmount = 1;
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Text : MonoBehaviour
    {
        public string text;
    }
}
