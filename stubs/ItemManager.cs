// Replacement for the ItemManager library. It records on each Item what the plugin sets, in public
// lists that the host reads; its own per-item config entries and the game's recipe tables are not
// rebuilt.
using UnityEngine;

namespace ItemManager;

public enum CraftingTable
{
    Workbench
}

public enum Configurability
{
    Disabled,
    Stats,
    Trader,
    Full
}

public sealed class LocalizeKey
{
    public string? Text { get; private set; }

    public LocalizeKey English(string text)
    {
        Text = text;
        return this;
    }
}

public sealed class CraftingStationList : List<(CraftingTable Table, int Level)>
{
    public void Add(CraftingTable table, int level) => Add((table, level));
}

public sealed class RequiredResourceList : List<(string Item, int Amount)>
{
    public void Add(string item, int amount) => Add((item, amount));
}

public sealed class Item
{
    public static readonly List<Item> Items = [];
    public readonly GameObject Prefab;
    public readonly LocalizeKey Name = new();
    public readonly LocalizeKey Description = new();
    public readonly CraftingStationList Crafting = [];
    public readonly RequiredResourceList RequiredItems = [];
    public int CraftAmount = 1;
    public Configurability Configurable = Configurability.Full;

    public Item(AssetBundle bundle, string prefabName)
    {
        Prefab = PrefabManager.RegisterPrefab(bundle, prefabName);
        Items.Add(this);
    }

    public static void ApplyToAllInstances(GameObject prefab, Action<ItemDrop.ItemData> callback) =>
        callback(prefab.GetComponent<ItemDrop>().m_itemData);
}

public static class PrefabManager
{
    /// <summary>What the game gets: every item prefab and every prefab registered by name.</summary>
    public static readonly List<GameObject> Prefabs = [];

    public static GameObject RegisterPrefab(AssetBundle assets, string prefabName)
    {
        var prefab = assets.LoadAsset<GameObject>(prefabName);
        Prefabs.Add(prefab);
        return prefab;
    }
}
