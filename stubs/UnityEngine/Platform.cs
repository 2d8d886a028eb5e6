// Stand-in for UnityEngine's platform services (PlayerPrefs, Resources, JsonUtility, Application, SystemInfo, Screen, RenderSettings, Debug, inspector attributes): plain.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // The JSON file (key -> int) the prefs live in; null keeps them in memory only. Set it before first use.
        public static string FilePath = Environment.GetEnvironmentVariable("PLAYER_PREFS_FILE") ?? "playerprefs.json";

        private static readonly object gate = new object();
        private static readonly Dictionary<string, int> values = new Dictionary<string, int>();
        private static bool loaded;

        private static void Load()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            if (FilePath == null || !File.Exists(FilePath))
            {
                return;
            }
            try
            {
                var read = JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FilePath));
                if (read != null)
                {
                    foreach (var pair in read)
                    {
                        values[pair.Key] = pair.Value;
                    }
                }
            }
            catch (JsonException)
            {
                // An unreadable file counts as empty prefs.
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate)
            {
                Load();
                return values.TryGetValue(key, out int value) ? value : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (gate)
            {
                Load();
                values[key] = value;
            }
        }

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                Load();
                return values.ContainsKey(key);
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                values.Clear();
                loaded = true;
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                Load();
                if (FilePath != null)
                {
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                }
            }
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Resources
    {
        // Only text resources exist: Resources/PATH.txt beside the program.
        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (!File.Exists(file))
            {
                return null;
            }
            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T;
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            // This reads public properties as well as public fields, and it skips private fields
            // marked SerializeField; Unity's JsonUtility reads public fields and SerializeField
            // fields and ignores properties.
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        private const string AdvertisingIdKey = "ADVERTISING_ID";

        public static bool isPlaying
        {
            get { return true; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            // This only prints the address and opens nothing, unlike Unity, which passes it to the
            // system.
            Console.WriteLine("open url: " + url);
        }

        // Answers at once with an id made once per install: a random seed kept in PlayerPrefs, shown as a guid.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            int seed = PlayerPrefs.GetInt(AdvertisingIdKey, 0);
            if (seed <= 0)
            {
                seed = System.Random.Shared.Next(1, int.MaxValue);
                PlayerPrefs.SetInt(AdvertisingIdKey, seed);
                PlayerPrefs.Save();
            }
            var bytes = new byte[16];
            new System.Random(seed).NextBytes(bytes);
            if (delegateMethod != null)
            {
                delegateMethod(new Guid(bytes).ToString(), true, null);
            }
            return true;
        }
    }

    public static class SystemInfo
    {
        private static string deviceId;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (deviceId == null)
                {
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                    deviceId = Convert.ToHexStringLower(hash);
                }
                return deviceId;
            }
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen flag is ignored and the size changes at once, while Unity applies a
            // new resolution when the current frame ends.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static Material skybox { get; set; }
    }

    public static class Debug
    {
        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message)
        {
            Console.WriteLine("log: " + Text(message));
        }

        public static void Log(object message, Object context)
        {
            // The context object is ignored here, while in Unity it links the message to that
            // object in the editor.
            Log(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("error: " + Text(message));
        }

        // One line: the exception's type name and message (a reflection call's wrapper is unwrapped).
        public static void LogException(Exception exception)
        {
            while (exception is TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            Console.WriteLine("exception: " + exception.GetType().Name + ": " + exception.Message);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;

        public SpaceAttribute() : this(8f) { }

        public SpaceAttribute(float height)
        {
            this.height = height;
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    // The core reads Type0 and adds that component when it is missing.
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type Type0 { get; }

        public RequireComponent(Type requiredComponent)
        {
            Type0 = requiredComponent;
        }
    }
}
