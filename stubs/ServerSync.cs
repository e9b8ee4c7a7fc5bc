// Replacement for ServerSync. The game's server is not here, so nothing is sent: a ConfigSync only
// records its locking entry and the entries added to it, where the host and the tests read them.
using BepInEx.Configuration;

namespace ServerSync;

public sealed class ConfigSync
{
    public static readonly List<ConfigSync> All = [];
    public readonly string Name;
    public string? DisplayName;
    public string? CurrentVersion;
    public string? MinimumRequiredVersion;
    public ConfigEntryBase? LockingEntry;
    public readonly List<OwnConfigEntryBase> Entries = [];

    public ConfigSync(string name)
    {
        Name = name;
        All.Add(this);
    }

    public void AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) => LockingEntry = lockingConfig;

    public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
    {
        var synced = new SyncedConfigEntry<T>(configEntry);
        Entries.Add(synced);
        return synced;
    }
}

public abstract class OwnConfigEntryBase(ConfigEntryBase baseConfig)
{
    public ConfigEntryBase BaseConfig { get; } = baseConfig;
    public bool SynchronizedConfig = true;
}

public sealed class SyncedConfigEntry<T>(ConfigEntry<T> sourceConfig) : OwnConfigEntryBase(sourceConfig);
