// The host's part, as BepInEx and the game would do it: starts the plugin, prints what it handed to
// the game, waits for Enter while the plugin watches its config file, prints again, and destroys
// the plugin so that it saves its config.
using System;
using System.Linq;
using CreatureManager;
using ItemManager;
using Outsiders;
using UnityEngine;

var plugin = new GameObject("BepInEx_Manager").AddComponent<OutsidersPlugin>();
Print();
Console.WriteLine("Edit BepInEx/config/SydaRel.Outsiders.cfg if you like, then press Enter.");
Console.ReadLine();
Print();
UnityEngine.Object.Destroy(plugin);

static void Print()
{
    foreach (var creature in Creature.Creatures)
    {
        var humanoid = creature.Prefab.GetComponent<Humanoid>();
        Console.WriteLine($"{creature.Prefab.name} \"{creature.Localize().Text}\": biome {creature.Biome}, " +
            $"spawns {creature.CanSpawn} at {creature.SpecificSpawnTime}, {creature.SpawnChance}% every {creature.CheckSpawnInterval} s, " +
            $"group {creature.GroupSize.Min}-{creature.GroupSize.Max}, at most {creature.Maximum}; " +
            $"walk {humanoid.m_walkSpeed}, run {humanoid.m_runSpeed}, health {humanoid.m_health}");
        foreach (var (name, drop) in creature.Drops)
            Console.WriteLine($"  drops {drop.Amount.Min}-{drop.Amount.Max} {name} at {drop.DropChance}%");
    }
    foreach (var item in Item.Items)
    {
        var shared = item.Prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        Console.WriteLine($"{item.Prefab.name} \"{item.Name.Text}\": stack {shared.m_maxStackSize}, AI attack interval {shared.m_aiAttackInterval}");
        foreach (var (table, level) in item.Crafting)
            Console.WriteLine($"  \"{item.Description.Text}\" {item.CraftAmount} at {table} level {level} from " +
                string.Join(", ", item.RequiredItems.Select(required => $"{required.Amount} {required.Item}")));
    }
    Console.WriteLine($"{ItemManager.PrefabManager.Prefabs.Count - Item.Items.Count} other prefabs registered");
}
