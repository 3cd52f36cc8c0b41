// Stand-in for Unity's engine (UnityEngine): Debug, Color, Screen, SystemInfo, Resources, PlayerPrefs
// and the like, for a plain player running the launcher's scripts under Mono; not Unity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => PlayerConsole.WriteLine(Convert.ToString(message));

        public static void LogError(object message) => PlayerConsole.WriteLine("Error: " + message);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => value < 0 ? 0 : value > 1 ? 1 : value;
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static readonly Resolution[] resolutions = { new Resolution { width = 1920, height = 1080 } };
    }

    // Read from this machine where it can tell; the player draws nothing, so it has no GPU.
    public static class SystemInfo
    {
        public static readonly string deviceModel = Field("/sys/devices/virtual/dmi/id/product_name", null) ?? "PC";
        public static readonly string deviceUniqueIdentifier = Field("/etc/machine-id", null) ?? Environment.MachineName;
        public static readonly string operatingSystem = (Field("/etc/os-release", "PRETTY_NAME") ?? Environment.OSVersion.ToString()) + (Environment.Is64BitOperatingSystem ? " 64bit" : " 32bit");
        public static readonly string graphicsDeviceName = "None (text-only stand-in player, no GPU)";
        public static readonly string graphicsDeviceVersion = "None";
        public static readonly int graphicsMemorySize = 0;
        public static readonly string processorType = Field("/proc/cpuinfo", "model name") ?? RuntimeInformation.ProcessArchitecture + " processor";
        public static readonly int processorFrequency = (int)(Number("/proc/cpuinfo", "cpu MHz") ?? 0);
        public static readonly int processorCount = Environment.ProcessorCount;
        public static readonly int systemMemorySize = (int)((Number("/proc/meminfo", "MemTotal") ?? 0) / 1024);

        // The value on the line "field: value" or "field=value" (the first line for a null field).
        private static string Field(string path, string field)
        {
            return (File.Exists(path) ? File.ReadAllLines(path) : new string[0])
                .Where(line => field == null || line.Split(':', '=')[0].Trim() == field)
                .Select(line => (field == null ? line : line.Substring(line.IndexOfAny(new[] { ':', '=' }) + 1)).Trim().Trim('"'))
                .FirstOrDefault();
        }

        private static double? Number(string path, string field)
        {
            double value;
            string text = Field(path, field);
            return double.TryParse(text?.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        // The file under dataPath/Resources named path (without extension): a Sprite or a TextAsset.
        public static Object Load(string path, Type type)
        {
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string folder = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0])
            {
                if (Path.GetFileNameWithoutExtension(file) == name)
                {
                    Object asset = type == typeof(Sprite) ? new Sprite() : (Object)new TextAsset { text = File.ReadAllText(file) };
                    asset.name = name;
                    return type.IsInstanceOfType(asset) ? asset : null;
                }
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }

    // Kept in dataPath/PlayerPrefs.txt, one "key=value" a line (both URI-escaped), written on each set.
    public static class PlayerPrefs
    {
        private static readonly string file = Path.Combine(Application.dataPath, "PlayerPrefs.txt");
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private static bool loaded;

        public static string GetString(string key, string defaultValue)
        {
            lock (values)
            {
                string value;
                return Values().TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (values)
            {
                Values()[key] = value ?? string.Empty;
                try
                {
                    Directory.CreateDirectory(Application.dataPath);
                    File.WriteAllLines(file, values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
                }
                catch (Exception e)
                {
                    Debug.LogError("PlayerPrefs could not be saved to " + file + ": " + e.Message);
                }
            }
        }

        private static Dictionary<string, string> Values()
        {
            foreach (string line in !loaded && File.Exists(file) ? File.ReadAllLines(file) : new string[0])
            {
                string[] pair = line.Split('=');
                if (pair.Length == 2)
                {
                    values[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair[1]);
                }
            }
            loaded = true;
            return values;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public readonly float height;

        public SpaceAttribute(float height)
        {
            this.height = height;
        }
    }
}
