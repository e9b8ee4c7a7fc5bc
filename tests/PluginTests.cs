/*
 * Checks what the Outsiders plugin hands the stubbed game after one start: the creatures and items
 * it registers, their spawn rules, drops, stats and recipes, and the config file and ServerSync
 * entries it writes. A shared fixture writes a config file holding two overrides and adds the
 * plugin once, so every test reads the same static lists and the same file on disk. Tests that
 * change settings edit that file and poll until the plugin has applied the edit, and those edits
 * stay in the file for whichever test runs next.
 */
using BepInEx;
using BepInEx.Configuration;
using CreatureManager;
using ItemManager;
using ServerSync;
using UnityEngine;
using Xunit;
using static System.FormattableString;

namespace Outsiders.Tests;

/// <summary>
/// One start of the plugin for all the tests, as the game gives it one: a config file that sets two
/// values is written first, then the plugin is added to a GameObject as the example does.
/// </summary>
public sealed class StartedPlugin
{
    /// <summary>
    /// This must name the file the plugin's ConfigFile opens, which BaseUnityPlugin builds from
    /// Paths.ConfigPath, the plugin's GUID and ".cfg".
    /// </summary>
    public static readonly string ConfigFile = Path.Combine(Paths.ConfigPath, "SydaRel.Outsiders.cfg");
    public readonly OutsidersPlugin Plugin;

    public StartedPlugin()
    {
        // Removing the whole folder first drops a file left by an earlier run, so the plugin finds
        // only the two values written below.
        if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
        Directory.CreateDirectory(Paths.ConfigPath);
        // The file is written before the plugin exists because ConfigFile reads it in its
        // constructor and Bind prefers a value already in the file; Voidling's walk speed of 7.5
        // and the Void Orb's stack size of 20 are what the start tests then expect.
        File.WriteAllText(ConfigFile, "[Voidling]\nWalk Speed = 7.5\n[Void Orb]\nMax Stack Size = 20\n");
        // The stub's AddComponent calls Awake before returning, so the plugin's start-up work is
        // done when the fixture is built.
        Plugin = new GameObject("BepInEx_Manager").AddComponent<OutsidersPlugin>();
    }
}

/// <summary>
/// IClassFixture hands every test in this class the same StartedPlugin, so the plugin starts once
/// and the static lists hold only its registrations.
/// </summary>
public sealed class PluginTests(StartedPlugin started) : IClassFixture<StartedPlugin>
{
    private static List<Creature> Creatures => Creature.Creatures;

    private static Item Item(string prefab) => ItemManager.Item.Items.Single(item => item.Prefab.name == prefab);

    private static ItemDrop.ItemData.SharedData Shared(string prefab) =>
        Item(prefab).Prefab.GetComponent<ItemDrop>().m_itemData.m_shared;

    /// <summary>
    /// Walks the lines top down, remembering the last section header, and returns the first line in
    /// the named section that starts with "key = ". For example, with "[Voidling]" followed by
    /// "Walk Speed = 7.5", it returns 1. It throws KeyNotFoundException when no such line exists.
    /// </summary>
    private static int LineOf(string[] lines, string section, string key)
    {
        var current = "";
        for (var i = 0; i < lines.Length; i++)
            if (lines[i].StartsWith('[')) current = lines[i];
            else if (current == $"[{section}]" && lines[i].StartsWith(key + " = ")) return i;
        throw new KeyNotFoundException($"{section}/{key}");
    }

    private static string InFile(string section, string key)
    {
        var lines = File.ReadAllLines(StartedPlugin.ConfigFile);
        // Skips the key and the three characters of " = ", so "Walk Speed = 7.5" gives "7.5".
        return lines[LineOf(lines, section, key)][(key.Length + 3)..];
    }

    /// <summary>Changes one value in the file, as a user edits it while the game runs.</summary>
    private static void Edit(string section, string key, string value)
    {
        var lines = File.ReadAllLines(StartedPlugin.ConfigFile);
        // Only this line is rewritten, in the form Save writes, so section headers, descriptions
        // and other values keep their text.
        lines[LineOf(lines, section, key)] = $"{key} = {value}";
        File.WriteAllLines(StartedPlugin.ConfigFile, lines);
    }

    /// <summary>
    /// SpinUntil polls for up to 10 000 ms; a change that never lands within ten seconds fails the
    /// test.
    /// </summary>
    private static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 10_000));

    [Fact]
    public void Start_RegistersEveryBundleAssetAndWritesTheConfigFile()
    {
        // The first word of each non-empty line is the asset's name in the stub bundle format.
        var bundle = new StreamReader(typeof(OutsidersPlugin).Assembly.GetManifestResourceStream("Outsiders.assets.outsiders")!)
            .ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split(' ')[0]);
        var registered = Creatures.Select(creature => creature.Prefab.name)
            .Concat(ItemManager.PrefabManager.Prefabs.Select(prefab => prefab.name));

        Assert.Equal((10, 27), (Creatures.Count, ItemManager.Item.Items.Count));
        // Both name lists are sorted before comparing, so registration order does not matter, yet
        // each asset must be registered as often as it appears in the bundle.
        Assert.Equal(bundle.Order(), registered.Order());
        // Sections appear in the order they were first bound, because Save groups the entries by
        // section in the order they were added.
        Assert.Equal(["1 - General", "Void Cultist", "Void Lord", "Unmaker", "Tentacle", "Opulence", "Wendigo", "Birch Elder",
                "Apparition", "Yeti", "Voidling", "Voidlord Trophy", "Void Orb"],
            File.ReadLines(StartedPlugin.ConfigFile).Where(line => line.StartsWith('[')).Select(line => line[1..^1]));
    }

    [Fact]
    public void SpawnRules_AreThePluginsForEachCreature()
    {
        // Biome is a [Flags] enum, so a creature set to several biomes prints their names joined
        // by ", ", and a creature with no biome prints None.
        Assert.Equal([
                "Out_Unmaker None False Always 10% 300s 1-1 max 1",
                "Out_VoidTent None False Always 10% 300s 1-1 max 1",
                "Out_Opulence None False Always 10% 300s 1-1 max 1",
                "Out_Wendigo Meadows, BlackForest True Night 50% 300s 1-2 max 4",
                "Out_BirchElder Meadows, Plains True Always 20% 300s 1-1 max 1",
                "Out_Apparition Meadows, Swamp, BlackForest, Plains True Night 20% 300s 1-1 max 1",
                "Out_Yeti Mountain True Always 40% 280s 1-2 max 2",
                "Out_Voidling BlackForest True Night 30% 240s 2-4 max 6",
                "Out_VoidCultist Plains True Night 30% 280s 1-2 max 2",
                "Out_Voidlord Plains True Night 3% 1000s 1-1 max 1"
            ],
            Creatures.Select(c => $"{c.Prefab.name} {c.Biome} {c.CanSpawn} {c.SpecificSpawnTime} {c.SpawnChance}% " +
                $"{c.CheckSpawnInterval}s {c.GroupSize.Min}-{c.GroupSize.Max} max {c.Maximum}"));
        Assert.DoesNotContain(Creatures, c => c.CanHaveStars || c.CanBeTamed || c.SpawnsTamed);
    }

    [Fact]
    public void SpeedsAndHealth_DefaultToThePrefabAndTakeTheFileAtStart()
    {
        // The section names follow the order of Creatures so that Zip pairs each section with its
        // creature.
        string[] sections = ["Unmaker", "Tentacle", "Opulence", "Wendigo", "Birch Elder", "Apparition", "Yeti", "Voidling", "Void Cultist", "Void Lord"];
        var prefab = new Humanoid();
        foreach (var (section, creature) in sections.Zip(Creatures))
        {
            var humanoid = creature.Prefab.GetComponent<Humanoid>();
            // Only Voidling's walk speed was set in the fixture's file, so 7.5 must reach both the
            // prefab and the file, while every other value keeps its default.
            var walk = section == "Voidling" ? 7.5f : prefab.m_walkSpeed;
            Assert.Equal((walk, prefab.m_runSpeed, prefab.m_health), (humanoid.m_walkSpeed, humanoid.m_runSpeed, humanoid.m_health));
            // Invariant formats the expected numbers the way the file writes them, for example "2
            // 6 100" or "7.5 6 100", whatever the test machine's culture.
            Assert.Equal(Invariant($"{walk} {prefab.m_runSpeed} {prefab.m_health}"),
                $"{InFile(section, "Walk Speed")} {InFile(section, "Run Speed")} {InFile(section, "Health")}");
        }
    }

    [Fact]
    public void Drops_AreThePluginsTables()
    {
        Assert.Equal([
                "Out_Wendigo: 2-4 DeerHide 100%, 1-3 JuteRed 100%, 1-1 TrophyDeer 50%",
                "Out_BirchElder: 16-20 FineWood 100%, 1-3 BirchSeeds 100%, 1-1 AncientSeed 50%",
                "Out_Yeti: 4-6 WolfPelt 100%, 2-2 Crystal 100%, 1-3 WolfClaw 100%",
                "Out_Voidling: 1-2 Entrails 100%, 1-1 Out_VoidOrb 50%",
                "Out_VoidCultist: 50-80 Coins 100%, 1-3 Out_VoidOrb 100%",
                "Out_Voidlord: 8-10 Out_VoidOrb 100%, 1-1 Out_TrophyVoidLord 100%"
            ],
            Creatures.Where(c => c.Drops.Count > 0).Select(c => $"{c.Prefab.name}: " + string.Join(", ",
                c.Drops.Select(drop => $"{drop.Value.Amount.Min}-{drop.Value.Amount.Max} {drop.Key} {drop.Value.DropChance}%"))));
    }

    [Theory]
    [InlineData("Void Cultist", "Disable Cultist Summon Attack", "Out_VoidCultist_summon")]
    [InlineData("Void Lord", "Disable Voidlord Summon Attack", "Out_Voidlord_Summon")]
    public void SummonAttack_IsOffByDefaultAndFollowsTheFileLive(string section, string key, string prefab)
    {
        var shared = Shared(prefab);
        // At start the summon item carries an AI attack interval of 99999, and ItemManager
        // configurability is Disabled for it.
        Assert.Equal((99999f, Configurability.Disabled), (shared.m_aiAttackInterval, Item(prefab).Configurable));

        Edit(section, key, "false");
        WaitFor(() => shared.m_aiAttackInterval == new ItemDrop.ItemData.SharedData().m_aiAttackInterval);
        Edit(section, key, "true");
        // Setting the key back to true restores 99999 and leaves the file as the fixture left it.
        WaitFor(() => shared.m_aiAttackInterval == 99999f);
    }

    [Fact]
    public void StackSizes_TakeTheFileAtStartAndLive()
    {
        // The Void Orb takes 20 from the fixture's file, while the trophy keeps 1 because the
        // fixture left its value unset.
        Assert.Equal((20, 1), (Shared("Out_VoidOrb").m_maxStackSize, Shared("Out_TrophyVoidLord").m_maxStackSize));

        Edit("Voidlord Trophy", "Max Stack Size", "5");
        Edit("Void Orb", "Max Stack Size", "30");
        // Both edits must land, and they stay in the file afterwards.
        WaitFor(() => (Shared("Out_VoidOrb").m_maxStackSize, Shared("Out_TrophyVoidLord").m_maxStackSize) == (30, 5));
    }

    [Fact]
    public void Runes_AreCraftedAtTheWorkbenchFromTheirItems()
    {
        // The tuples in the crafting and resource lists print as "(Workbench, 3)" and "(Stone,
        // 30)", which the expected strings rely on.
        static string Recipe(Item rune) => $"{rune.Name.Text}: {rune.Description.Text} {rune.CraftAmount} at " +
            $"{string.Join(", ", rune.Crafting)} from {string.Join(", ", rune.RequiredItems)}, {rune.Configurable}";

        Assert.Equal("Rune of Hagalaz: Summons forth the ousider of destruction. 1 at (Workbench, 3) from " +
            "(Stone, 30), (Out_VoidOrb, 10), (SurtlingCore, 4), Full", Recipe(Item("Out_Hagalaz")));
        Assert.Equal("Rune of Fehu: Summons forth the ousider of wealth. 1 at (Workbench, 3) from " +
            "(Stone, 30), (Coins, 200), (Ruby, 4), Full", Recipe(Item("Out_Fehu")));
    }

    [Fact]
    public void EnglishNames_OfCreaturesAndItems()
    {
        Assert.Equal(["Unmaker", "Void Tentacle", "Opulence", "Wendigo", "Elder Birch", "Apparition", "Yeti", "Voidling",
            "Void Cultist", "Void Lord"], Creatures.Select(creature => creature.Localize().Text));
        Assert.Equal(["Unmaker Scythe Attack", "Unmaker Cut Attack", "Unmaker Void Ball Attack", "Unmaker Void Summon Attack",
            "Void Tentacle Attack", "Opulence Sword Attack", "Opulence Cut Attack", "Opulence Meteor Attack", "Wendigo Claw Attack",
            "Wendigo Jump Attack", "Elder Birch Stomp Attack", "Elder Birch Attack", "Apparition Claw Attack", "Apparition Jump Attack",
            "Yeti Slam Attack", "Yeti Punch", "Yeti Throw Attack", "Voidling Claw Attack", "VoidCultist Summon Attack",
            "VoidCultist Voidball Attack", "Voidlord Meteor Attack", "Voidlord Stomp Attack", "Voidlord Summon Attack",
            "Voidlord Trophy", "Void Orb", "Rune of Hagalaz", "Rune of Fehu"], ItemManager.Item.Items.Select(item => item.Name.Text));
    }

    [Fact]
    public void MalformedValue_IsReportedAndThePluginKeepsWatching()
    {
        var console = Console.Out;
        var output = new StringWriter();
        // The stub's log source writes to Console, so redirecting it captures the plugin's error
        // message.
        Console.SetOut(output);
        try
        {
            // "strong" cannot convert to a float, so the stub's Reload throws, and the plugin is
            // expected to catch the exception and log it.
            Edit("Yeti", "Health", "strong");
            // Console wraps the writer in a synchronized one that locks itself while the watcher writes.
            WaitFor(() => { lock (Console.Out) return output.ToString().Contains("Please check your config entries for spelling and format!"); });
            lock (Console.Out) Assert.Contains("[Error  : Outsiders] There was an issue loading your SydaRel.Outsiders.cfg", output.ToString());
        }
        finally
        {
            Console.SetOut(console);
            // Restores the default of 100, the value that SpeedsAndHealth expects in the file.
            Edit("Yeti", "Health", "100");
        }

        // A later edit must still take effect, which shows the plugin kept watching the file after
        // the failed reload.
        Edit("Void Lord", "Disable Voidlord Summon Attack", "false");
        WaitFor(() => Shared("Out_Voidlord_Summon").m_aiAttackInterval != 99999f);
        Edit("Void Lord", "Disable Voidlord Summon Attack", "true");
        WaitFor(() => Shared("Out_Voidlord_Summon").m_aiAttackInterval == 99999f);
    }

    [Fact]
    public void Destroy_SavesAValueChangedWhileRunning()
    {
        // Setting Value does not write the file in this stub, so "Off" can reach the file only
        // through the save the plugin makes when it is destroyed.
        var locked = (ConfigEntry<OutsidersPlugin.Toggle>)ConfigSync.All.Single().LockingEntry!;
        locked.Value = OutsidersPlugin.Toggle.Off;
        UnityEngine.Object.Destroy(started.Plugin);

        // The entry's Text writes enums by name, hence "Off" rather than a number.
        Assert.Equal("Off", InFile("1 - General", "Lock Configuration"));
    }

    [Fact]
    public void Sync_RegistersEverySettingAsSynchronized()
    {
        var sync = ConfigSync.All.Single();
        var lines = File.ReadAllLines(StartedPlugin.ConfigFile);

        Assert.Equal(("SydaRel.Outsiders", "Outsiders", "1.6.5", "1.6.5"),
            (sync.Name, sync.DisplayName, sync.CurrentVersion, sync.MinimumRequiredVersion));
        Assert.Equal("Lock Configuration", sync.LockingEntry!.Key);
        Assert.Equal(35, sync.Entries.Count);
        // Save writes one "key = value" line per bound setting, so equal counts tie the settings
        // in the file to the 35 synced entries.
        Assert.Equal(sync.Entries.Count, lines.Count(line => line.Contains(" = ")));
        Assert.All(sync.Entries, entry => Assert.True(entry.SynchronizedConfig));
        // Each "##" line is the description the plugin gave to Bind, so each description must
        // carry this suffix.
        Assert.All(lines.Where(line => line.StartsWith("##")), line => Assert.EndsWith(" [Synced with Server]", line));
    }
}
