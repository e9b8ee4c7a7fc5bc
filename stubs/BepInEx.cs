// Stand-in for BepInEx, the host that loads the plugin: only what OutsidersPlugin calls. Its
// config file does the real work, in BepInEx's plain file format.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and Version are dropped here, unlike BepInEx, which keeps both as properties of the
        /// attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;

        public string GUID { get; }
    }

    public static class Paths
    {
        /// <summary>Read by the plugin's static initializer, so a host sets it before touching the plugin.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin() =>
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>()!.GUID + ".cfg"));

        public ConfigFile Config { get; }
    }

    /// <summary>There is no Unity main thread here, so every call runs at once on the caller's thread.</summary>
    public static class ThreadingHelper
    {
        public static ISynchronizeInvoke SynchronizingObject { get; } = new AtOnce();

        private sealed class AtOnce : ISynchronizeInvoke
        {
            public bool InvokeRequired => false;
            public IAsyncResult BeginInvoke(Delegate method, object?[]? args) => Task.FromResult(Invoke(method, args));
            public object? EndInvoke(IAsyncResult result) => ((Task<object?>)result).Result;
            public object? Invoke(Delegate method, object?[]? args) => method.DynamicInvoke(args);
        }
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }

    public sealed class ManualLogSource(string sourceName)
    {
        public void LogDebug(object data) => Log("Debug", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase;

    public sealed class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
    {
        public string Description { get; } = description;
        public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
        public object[] Tags { get; } = tags;
    }

    public abstract class ConfigEntryBase(string section, string key, ConfigDescription description)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
        public ConfigDescription Description { get; } = description;
        /// <summary>The value as the file holds it: invariant culture, enums by name.</summary>
        internal abstract string Text { get; set; }
    }

    public sealed class ConfigEntry<T>(string section, string key, T value, ConfigDescription description)
        : ConfigEntryBase(section, key, description)
    {
        private T _value = value;
        public event EventHandler? SettingChanged;

        public T Value
        {
            get => _value;
            // Setting Value here neither clamps to AcceptableValues nor saves the file, unlike
            // BepInEx, whose ConfigFile saves on each change by default; here the file is written
            // only by Bind and Save.
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text
        {
            get => Convert.ToString(_value, CultureInfo.InvariantCulture)!;
            set => Value = typeof(T).IsEnum
                ? (T)Enum.Parse(typeof(T), value)
                : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly List<ConfigEntryBase> _entries = [];
        private Dictionary<(string Section, string Key), string> _inFile = [];

        public ConfigFile(string path)
        {
            _path = path;
            Reload();
        }

        /// <summary>A value already in the file wins over the default; the file is then written.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription = null)
        {
            // Binding the same section and key twice adds a second entry here, where BepInEx hands
            // back the entry already bound.
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            if (_inFile.TryGetValue((section, key), out var text)) entry.Text = text;
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Sets each bound entry from the file; a value that does not parse throws.</summary>
        public void Reload()
        {
            _inFile = [];
            var section = "";
            foreach (var raw in File.Exists(_path) ? File.ReadAllLines(_path) : [])
            {
                var line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and var at)
                    _inFile[(section, line[..at].Trim())] = line[(at + 1)..].Trim();
            }
            // A value that fails to parse throws out of Reload here, unlike BepInEx, which logs a
            // warning and leaves that entry as it was.
            foreach (var entry in _entries)
                if (_inFile.TryGetValue((entry.Section, entry.Key), out var text)) entry.Text = text;
        }

        public void Save()
        {
            var file = new StringBuilder();
            foreach (var section in _entries.GroupBy(entry => entry.Section))
            {
                file.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var entry in section)
                    file.AppendLine($"## {entry.Description.Description}").AppendLine($"{entry.Key} = {entry.Text}").AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, file.ToString());
        }
    }
}
