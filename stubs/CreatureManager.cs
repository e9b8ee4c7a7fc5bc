// Replacement for the CreatureManager library. It records on each Creature what the plugin sets, in
// a public list that the host reads; the game's spawn tables are not rebuilt.
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace CreatureManager;

public enum SpawnTime
{
    Night,
    Always
}

public readonly record struct Range(float Min, float Max);

public sealed class Drop
{
    public Range Amount = new(1, 1);
    /// <summary>A percentage.</summary>
    public float DropChance = 100;
}

public sealed class DropList : Dictionary<string, Drop>
{
    /// <summary>Makes the entry on first use.</summary>
    public new Drop this[string prefabName] => TryGetValue(prefabName, out var drop) ? drop : base[prefabName] = new Drop();
}

public sealed class Creature
{
    public static readonly List<Creature> Creatures = [];
    public readonly GameObject Prefab;
    public Heightmap.Biome Biome;
    public bool CanSpawn;
    public bool CanHaveStars;
    public bool CanBeTamed;
    public bool SpawnsTamed;
    public float SpawnChance;
    public int CheckSpawnInterval;
    public SpawnTime SpecificSpawnTime;
    public Range GroupSize = new(1, 1);
    public int Maximum;
    public readonly DropList Drops = [];
    private readonly ItemManager.LocalizeKey _name = new();

    public Creature(AssetBundle bundle, string prefabName)
    {
        Prefab = bundle.LoadAsset<GameObject>(prefabName);
        Creatures.Add(this);
    }

    public ItemManager.LocalizeKey Localize() => _name;
}

public static class PrefabManager
{
    private static readonly Dictionary<string, AssetBundle> Bundles = [];

    /// <summary>Loads the embedded resource "[calling assembly].[folderName].[fileName]" once.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static AssetBundle RegisterAssetBundle(string assetBundleFileName, string folderName)
    {
        var assembly = Assembly.GetCallingAssembly();
        var resource = $"{assembly.GetName().Name}.{folderName}.{assetBundleFileName}";
        if (!Bundles.TryGetValue(resource, out var bundle))
            Bundles[resource] = bundle = AssetBundle.LoadFromStream(assembly.GetManifestResourceStream(resource)!);
        return bundle;
    }
}
