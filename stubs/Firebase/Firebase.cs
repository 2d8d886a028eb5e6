// Stand-in for the Firebase SDK (App, Extensions, Analytics, Remote Config, Instance ID): plain, prints events, reads remote values from a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            // Always reports Available at once in this stub, whereas the real check inspects and
            // can repair the platform's dependencies (such as Google Play services on Android)
            // before completing.
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        // The continuation runs on the frame loop, Unity's main thread.
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            return task.ContinueWith(continuation, UnityEngine.Engine.scheduler);
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Name;
        internal readonly string Value;

        public Parameter(string parameterName, long parameterValue)
        {
            Name = parameterName;
            Value = parameterValue.ToString(CultureInfo.InvariantCulture);
        }

        public Parameter(string parameterName, double parameterValue)
        {
            Name = parameterName;
            Value = parameterValue.ToString(CultureInfo.InvariantCulture);
        }

        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }
    }

    public static class FirebaseAnalytics
    {
        public const string ParameterLevel = "level";
        public const string ParameterValue = "value";

        private static volatile bool collectionEnabled = true;

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            collectionEnabled = enabled;
        }

        /// <summary>
        /// Does nothing in this stub, whereas the real call clears the app instance's analytics
        /// data and resets its instance ID.
        /// </summary>
        public static void ResetAnalyticsData() { }

        public static void LogEvent(string name)
        {
            LogEvent(name, new Parameter[0]);
        }

        public static void LogEvent(string name, string parameterName, int parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, double parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        // Printed as `analytics: NAME key=value ...` unless collection is disabled.
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            if (!collectionEnabled)
            {
                return;
            }
            var line = new StringBuilder("analytics: ").Append(name);
            foreach (var parameter in parameters ?? new Parameter[0])
            {
                line.Append(' ').Append(parameter.Name).Append('=').Append(parameter.Value);
            }
            Console.WriteLine(line.ToString());
        }
    }
}

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        private readonly string text;

        internal ConfigValue(string text)
        {
            this.text = text;
        }

        public string StringValue
        {
            get { return text ?? string.Empty; }
        }

        public long LongValue
        {
            get { return long.TryParse(StringValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : 0; }
        }

        public double DoubleValue
        {
            get { return double.TryParse(StringValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0; }
        }

        // The service's true forms; anything else (its false forms included) reads as false.
        public bool BooleanValue
        {
            get
            {
                switch (StringValue.Trim().ToLowerInvariant())
                {
                    case "1": case "true": case "t": case "yes": case "y": case "on":
                        return true;
                    default:
                        return false;
                }
            }
        }
    }

    // The server is the JSON object in the file named by REMOTE_CONFIG_FILE, read at each fetch.
    public static class FirebaseRemoteConfig
    {
        private static readonly object gate = new object();
        private static Dictionary<string, string> defaults = new Dictionary<string, string>();
        private static Dictionary<string, string> active = new Dictionary<string, string>();
        private static Dictionary<string, string> fetched;

        public static TimeSpan DefaultCacheExpiration
        {
            get { return TimeSpan.FromHours(12); }
        }

        private static string Text(object value)
        {
            switch (value)
            {
                case null: return string.Empty;
                case bool flag: return flag ? "true" : "false";
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            var texts = new Dictionary<string, string>();
            if (defaults != null)
            {
                foreach (var pair in defaults)
                {
                    texts[pair.Key] = Text(pair.Value);
                }
            }
            lock (gate)
            {
                FirebaseRemoteConfig.defaults = texts;
            }
        }

        // The cache age is not kept: every fetch asks the server. A malformed file fails the fetch.
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            // The file is read synchronously, so the returned task has already finished or failed,
            // unlike the real fetch, which completes later after a network request.
            var values = new Dictionary<string, string>();
            string file = Environment.GetEnvironmentVariable("REMOTE_CONFIG_FILE");
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                try
                {
                    using (var document = JsonDocument.Parse(File.ReadAllText(file)))
                    {
                        if (document.RootElement.ValueKind != JsonValueKind.Object)
                        {
                            throw new FormatException("remote config file is not a JSON object: " + file);
                        }
                        foreach (var property in document.RootElement.EnumerateObject())
                        {
                            switch (property.Value.ValueKind)
                            {
                                case JsonValueKind.Null: break;
                                case JsonValueKind.String: values[property.Name] = property.Value.GetString(); break;
                                default: values[property.Name] = property.Value.GetRawText(); break;
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is IOException)
                {
                    return Task.FromException(ex);
                }
            }
            lock (gate)
            {
                fetched = values;
            }
            return Task.CompletedTask;
        }

        // Makes the last fetched values current; false when nothing new was fetched.
        public static bool ActivateFetched()
        {
            lock (gate)
            {
                if (fetched == null)
                {
                    return false;
                }
                active = fetched;
                fetched = null;
                return true;
            }
        }

        public static ConfigValue GetValue(string key)
        {
            lock (gate)
            {
                if (active.TryGetValue(key, out string value) || defaults.TryGetValue(key, out value))
                {
                    return new ConfigValue(value);
                }
                return new ConfigValue(string.Empty);
            }
        }
    }
}

namespace Firebase.InstanceId
{
    public sealed class FirebaseInstanceId
    {
        private static readonly string token = Guid.NewGuid().ToString("N");

        private FirebaseInstanceId() { }

        public static FirebaseInstanceId DefaultInstance { get; } = new FirebaseInstanceId();

        // A token made once per run.
        public Task<string> GetTokenAsync()
        {
            return Task.FromResult(token);
        }
    }
}
