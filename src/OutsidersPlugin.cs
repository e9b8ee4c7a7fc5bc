/*
 * Loads a set of custom creatures from one asset bundle and registers them with their attack
 * items, drops, two loot items, two craftable runes and their effect prefabs, and ties selected
 * stats to configuration entries. Awake does this in order. It binds the lock and summon toggles
 * and loads the bundle. Then, for each creature, it reads the prefab's Humanoid speeds and health
 * as config defaults and writes the bound values back into the prefab. Stack sizes and the summon
 * toggles get SettingChanged handlers, so they follow later reloads or server pushes; speed and
 * health are copied only once. Every entry goes through config, which registers it with
 * ServerSync, and a file watcher reloads the config file when it changes on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ItemManager;
using ServerSync;
using UnityEngine;

namespace Outsiders;

[BepInPlugin(ModGUID, ModName, ModVersion)]
public class OutsidersPlugin : BaseUnityPlugin
{
    #region ConfigurationSetup
    /// <summary>
    /// Harmony instance keyed by the plugin GUID; PatchAll at the end of Awake applies every patch
    /// class in this assembly under that id.
    /// </summary>
    private readonly Harmony _harmony = new(ModGUID);
    /// <summary>
    /// Matches the name BepInEx gives this plugin's Config file (GUID plus .cfg), so the watcher
    /// listens to the same file the entries below are bound into.
    /// </summary>
    private static string ConfigFileName = ModGUID + ".cfg";
    /// <summary>
    /// ReadConfigValues checks this path before reloading, so an event that leaves no file at this
    /// path skips the reload.
    /// </summary>
    private static string ConfigFileFullPath = BepInEx.Paths.ConfigPath + System.IO.Path.DirectorySeparatorChar + ConfigFileName;
    #endregion

    internal const string ModName = "Outsiders";
    internal const string ModVersion = "1.6.5";
    internal const string Author = "SydaRel";
    /// <summary>
    /// The GUID joins the author and mod name with a dot. It keys the Harmony instance, the
    /// ConfigSync channel and the config file name, so changing it makes the plugin read a
    /// different config file.
    /// </summary>
    private const string ModGUID = Author + "." + ModName;
    internal static string ConnectionError = "";

    /// <summary>
    /// Log source tagged with the mod name; ReadConfigValues writes its debug and error lines here.
    /// </summary>
    public static readonly ManualLogSource OutsidersLogger =
        Logger.CreateLogSource(ModName);

    /// <summary>
    /// ServerSync channel for every entry created by config. The minimum required version equals
    /// the current one, so a peer that reports an older version fails the version check.
    /// </summary>
    private static readonly ConfigSync ConfigSync = new(ModGUID)
        { DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = ModVersion };

    // Prefab variables ConfigEntry defs
    internal static ConfigEntry<float> UnmakerWalkSpeed = null!, UnmakerRunSpeed = null!, UnmakerHealth = null!,
        TentacleWalkSpeed = null!, TentacleRunSpeed = null!, TentacleHealth = null!,
        OpulenceWalkSpeed = null!, OpulenceRunSpeed = null!, OpulenceHealth = null!,
        WendigoWalkSpeed = null!, WendigoRunSpeed = null!, WendigoHealth = null!,
        BirchWalkSpeed = null!, BirchRunSpeed = null!, BirchHealth = null!,
        ApparWalkSpeed = null!, ApparRunSpeed = null!, ApparHealth = null!,
        YetiWalkSpeed = null!, YetiRunSpeed = null!, YetiHealth = null!,
        VoidlingWalkSpeed = null!, VoidlingRunSpeed = null!, VoidlingHealth = null!,
        CultistWalkSpeed = null!, CultistRunSpeed = null!, CultistHealth = null!,
        VoidlordWalkSpeed = null!, VoidlordRunSpeed = null!, VoidlordHealth = null!;
    
    // Item Configs
    internal static ConfigEntry<int>
        TrophyVoidLordStackSize = null!,
        VoidOrbStackSize = null!;

    /// <summary>
    /// Both toggles are read once when the summon items are set up, and again by SettingChanged
    /// handlers that rewrite the attack interval.
    /// </summary>
    internal static ConfigEntry<bool>
        CultistSummonDisabled = null!,
        VoidlordSummonDisabled = null!;

    /// <summary>
    /// Nullable only because it is assigned in Awake rather than at declaration.
    /// </summary>
    private static ConfigEntry<Toggle>? _serverConfigLocked;

    /// <summary>
    /// Order matters within this method. The bundle must be loaded before any creature or item is
    /// built from it, and each prefab's Humanoid must be read before its fields are overwritten.
    /// Patching and the watcher come last, after every entry exists.
    /// </summary>
    public void Awake()
    {
        // Defaults to Toggle.On. AddLockingConfigEntry makes this the entry ServerSync consults to
        // decide whether synced values may be changed locally.
        _serverConfigLocked = config("1 - General", "Lock Configuration", Toggle.On,
            "If on, the configuration is locked and can be changed by server admins only.");
        ConfigSync.AddLockingConfigEntry(_serverConfigLocked);

        // Both summon toggles default to true, so a fresh config file starts with these summon
        // attacks switched off. Their effect is applied in the summon item blocks further down.
        CultistSummonDisabled = config(
            "Void Cultist",
            "Disable Cultist Summon Attack",
            value: true,
            "Set to true to disable the Void Cultist summon attack. Default: true (disabled)."
        );
        VoidlordSummonDisabled = config(
            "Void Lord",
            "Disable Voidlord Summon Attack",
            value: true,
            "Set to true to disable the Void Lord summon attack. Default: true (disabled)."
        );
        // Bundle file "outsiders" under the "assets" folder. Every creature, item and prefab below
        // is looked up in this bundle by name, so each string must match its asset exactly.
        var bundle = CreatureManager.PrefabManager.RegisterAssetBundle("outsiders", "assets");

        #region Creature_and_Copy_Prefab(Unmaker)

        // No biome plus CanSpawn false means the creature manager adds no natural spawn for the
        // Unmaker. It also has no stars and can't be tamed.
        var Out_Unmaker = new CreatureManager.Creature(bundle, "Out_Unmaker")
        {
            Biome = Heightmap.Biome.None,
            CanSpawn = false,
            CanHaveStars = false,
            CanBeTamed = false,
            SpawnsTamed = false,
            SpawnChance = 10,
            CheckSpawnInterval = 300,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            GroupSize = new CreatureManager.Range(1, 1),
            Maximum = 1
        };

        // Sets the English display name for the creature's name token.
        Out_Unmaker.Localize()
            .English("Unmaker");
        {
            // The prefab's own values become the defaults. Config.Bind keeps any value already
            // stored in the file, so those defaults matter only for a new entry. The bound values
            // are then written back once and no change handler is attached. If the prefab has no
            // Humanoid, the next line throws and the rest of Awake does not run.
            var prefabHumanComponent = Out_Unmaker.Prefab.GetComponent<Humanoid>();
            UnmakerWalkSpeed = config("Unmaker", "Walk Speed", prefabHumanComponent.m_walkSpeed, "Walking speed");
            UnmakerRunSpeed = config("Unmaker", "Run Speed", prefabHumanComponent.m_runSpeed, "Running speed");
            UnmakerHealth = config("Unmaker", "Health", prefabHumanComponent.m_health, "Health");
            prefabHumanComponent.m_walkSpeed = UnmakerWalkSpeed.Value;
            prefabHumanComponent.m_runSpeed = UnmakerRunSpeed.Value;
            prefabHumanComponent.m_health = UnmakerHealth.Value;
        }
        #endregion

        #region AttackEffects_and_SFX(Unmaker)

        // Each creature attack is an item in the bundle, registered through ItemManager so the
        // game knows the prefab. The English name is what the item's name token shows.
        var Out_UnmakerScythe = new ItemManager.Item(bundle, "Out_UnmakerScythe");

        Out_UnmakerScythe.Name.English("Unmaker Scythe Attack");
        
        var Out_UnmakerCut = new ItemManager.Item(bundle, "Out_UnmakerCut");

        Out_UnmakerCut.Name.English("Unmaker Cut Attack");
        
        var Out_VoidBall = new ItemManager.Item(bundle, "Out_VoidBall");

        Out_VoidBall.Name.English("Unmaker Void Ball Attack");
        
        var Out_VoidSummon = new ItemManager.Item(bundle, "Out_VoidSummon");

        Out_VoidSummon.Name.English("Unmaker Void Summon Attack");
        #endregion

        #region Creature_and_Copy_Prefab(Tentacle)

        // Same non-spawning setup as the Unmaker: no biome, CanSpawn false, single group, no
        // stars, not tameable.
        var Out_VoidTent = new CreatureManager.Creature(bundle, "Out_VoidTent")
        {
            Biome = Heightmap.Biome.None,
            CanSpawn = false,
            CanHaveStars = false,
            CanBeTamed = false,
            SpawnsTamed = false,
            SpawnChance = 10,
            CheckSpawnInterval = 300,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            GroupSize = new CreatureManager.Range(1, 1),
            Maximum = 1
        };

        Out_VoidTent.Localize()
            .English("Void Tentacle");
        {
            // Same read-default, bind, write-back sequence as the Unmaker, under the "Tentacle"
            // section.
            var prefabHumanComponent = Out_VoidTent.Prefab.GetComponent<Humanoid>();
            TentacleWalkSpeed = config("Tentacle", "Walk Speed", prefabHumanComponent.m_walkSpeed, "Walking speed");
            TentacleRunSpeed = config("Tentacle", "Run Speed", prefabHumanComponent.m_runSpeed, "Running speed");
            TentacleHealth = config("Tentacle", "Health", prefabHumanComponent.m_health, "Health");
            prefabHumanComponent.m_walkSpeed = TentacleWalkSpeed.Value;
            prefabHumanComponent.m_runSpeed = TentacleRunSpeed.Value;
            prefabHumanComponent.m_health = TentacleHealth.Value;
        }
        #endregion

        #region AttackEffects_and_SFX(Tentacle)

        // Single attack item for the tentacle, named the same way as the Unmaker's attacks.
        var Out_voidtentacle_attack = new ItemManager.Item(bundle, "Out_voidtentacle_attack");

        Out_voidtentacle_attack.Name.English("Void Tentacle Attack");
        #endregion

        #region Creature_and_Copy_Prefab(Opulence)

        // Another non-spawning creature with the same settings as the Unmaker.
        var Out_Opulence = new CreatureManager.Creature(bundle, "Out_Opulence")
        {
            Biome = Heightmap.Biome.None,
            CanSpawn = false,
            CanHaveStars = false,
            CanBeTamed = false,
            SpawnsTamed = false,
            SpawnChance = 10,
            CheckSpawnInterval = 300,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            GroupSize = new CreatureManager.Range(1, 1),
            Maximum = 1
        };

        Out_Opulence.Localize()
            .English("Opulence");
        {
            // Entry keys such as "Walk Speed" repeat for every creature, so the section string is
            // what keeps them apart in the file and on the sync channel.
            var _Out_OpulencePrefabHumanComponent = Out_Opulence.Prefab.GetComponent<Humanoid>();
            OpulenceWalkSpeed = config("Opulence", "Walk Speed", _Out_OpulencePrefabHumanComponent.m_walkSpeed, "Walking speed");
            OpulenceRunSpeed = config("Opulence", "Run Speed", _Out_OpulencePrefabHumanComponent.m_runSpeed, "Running speed");
            OpulenceHealth = config("Opulence", "Health", _Out_OpulencePrefabHumanComponent.m_health, "Health");
            _Out_OpulencePrefabHumanComponent.m_walkSpeed = OpulenceWalkSpeed.Value;
            _Out_OpulencePrefabHumanComponent.m_runSpeed = OpulenceRunSpeed.Value;
            _Out_OpulencePrefabHumanComponent.m_health = OpulenceHealth.Value;
        }
        #endregion

        #region AttackEffects_and_SFX(Opulence)

        // Three attack items for Opulence, each registered by its bundle name with an English
        // label.
        var Out_OpulenceSword = new ItemManager.Item(bundle, "Out_OpulenceSword");

        Out_OpulenceSword.Name.English("Opulence Sword Attack");
        var Out_OpulenceCut = new ItemManager.Item(bundle, "Out_OpulenceCut");

        Out_OpulenceCut.Name.English("Opulence Cut Attack");
        
        var Out_Opulence_meteor = new ItemManager.Item(bundle, "Out_Opulence_meteor");

        Out_Opulence_meteor.Name.English("Opulence Meteor Attack");

        
        #endregion

        #region Creature_and_Copy_Prefab(Wendigo)

        // The biome value is a bit mask, so the Wendigo may spawn in either the Meadows or the
        // Black Forest. Every 300 seconds, at night only, a check has a 50% chance to spawn a
        // group of 1 to 2, with at most 4 nearby.
        var Out_Wendigo = new CreatureManager.Creature(bundle, "Out_Wendigo")
        {
            Biome = Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest,
            CanSpawn = true,
            CanHaveStars = false,
            CanBeTamed = false,
            SpawnsTamed = false,
            GroupSize = new CreatureManager.Range(1, 2),
            CheckSpawnInterval = 300,
            SpawnChance = 50,
            SpecificSpawnTime = CreatureManager.SpawnTime.Night,
            Maximum = 4
        };

        Out_Wendigo.Localize()
            .English("Wendigo");
        {
            // Same read-default, bind, write-back sequence, under the "Wendigo" section.
            var _Out_WendigoPrefabHumanComponent = Out_Wendigo.Prefab.GetComponent<Humanoid>();
            WendigoWalkSpeed = config("Wendigo", "Walk Speed", _Out_WendigoPrefabHumanComponent.m_walkSpeed, "Walking speed");
            WendigoRunSpeed = config("Wendigo", "Run Speed", _Out_WendigoPrefabHumanComponent.m_runSpeed, "Running speed");
            WendigoHealth = config("Wendigo", "Health", _Out_WendigoPrefabHumanComponent.m_health, "Health");
            _Out_WendigoPrefabHumanComponent.m_walkSpeed = WendigoWalkSpeed.Value;
            _Out_WendigoPrefabHumanComponent.m_runSpeed = WendigoRunSpeed.Value;
            _Out_WendigoPrefabHumanComponent.m_health = WendigoHealth.Value;
        }

        #region Drop Configs

        // Each Drops entry names a vanilla item by prefab name, and Amount sets the minimum and
        // maximum count per kill: 2 to 4 deer hides and 1 to 3 red jute.
        Out_Wendigo.Drops["DeerHide"].Amount = new CreatureManager.Range(2, 4);
        Out_Wendigo.Drops["JuteRed"].Amount = new CreatureManager.Range(1, 3);
        Out_Wendigo.Drops["TrophyDeer"].Amount = new CreatureManager.Range(1, 1);
        // DropChance is a percentage, so one deer trophy drops on roughly half of all kills.
        Out_Wendigo.Drops["TrophyDeer"].DropChance = 50;

        #endregion
        #endregion

        #region AttackEffects_and_SFX(Wendigo)

        // Claw and jump attack items for the Wendigo.
        var Out_Wendigo_claw = new ItemManager.Item(bundle, "Out_Wendigo_claw");

        Out_Wendigo_claw.Name.English("Wendigo Claw Attack");

        var Out_Wendigo_jump = new ItemManager.Item(bundle, "Out_Wendigo_jump");

        Out_Wendigo_jump.Name.English("Wendigo Jump Attack");

        #endregion

        #region Creature_and_Copy_Prefab (Elder Birch)

        // Spawns in the Meadows or Plains at any time of day, with a 20% chance per 300-second
        // check, at most one at a time.
        var Out_BirchElder = new CreatureManager.Creature(bundle, "Out_BirchElder")
        {
            Biome = Heightmap.Biome.Meadows | Heightmap.Biome.Plains,
            CanSpawn = true,
            CanHaveStars = false,
            CanBeTamed = false,
            SpawnsTamed = false,
            GroupSize = new CreatureManager.Range(1, 1),
            CheckSpawnInterval = 300,
            SpawnChance = 20,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            Maximum = 1
        };

        Out_BirchElder.Localize()
            .English("Elder Birch");
        {
            // Same read-default, bind, write-back sequence, under the "Birch Elder" section.
            var _Out_BirchElderPrefabHumanComponent = Out_BirchElder.Prefab.GetComponent<Humanoid>();
            BirchWalkSpeed = config("Birch Elder", "Walk Speed", _Out_BirchElderPrefabHumanComponent.m_walkSpeed, "Walking speed");
            BirchRunSpeed = config("Birch Elder", "Run Speed", _Out_BirchElderPrefabHumanComponent.m_runSpeed, "Running speed");
            BirchHealth = config("Birch Elder", "Health", _Out_BirchElderPrefabHumanComponent.m_health, "Health");
            _Out_BirchElderPrefabHumanComponent.m_walkSpeed = BirchWalkSpeed.Value;
            _Out_BirchElderPrefabHumanComponent.m_runSpeed = BirchRunSpeed.Value;
            _Out_BirchElderPrefabHumanComponent.m_health = BirchHealth.Value;
        }

        #region Drop Configs

        // A kill yields 16 to 20 fine wood and 1 to 3 birch seeds; one ancient seed is added at a
        // 50% chance.
        Out_BirchElder.Drops["FineWood"].Amount =
            new CreatureManager.Range(16, 20);
        Out_BirchElder.Drops["BirchSeeds"].Amount =
            new CreatureManager.Range(1, 3);
        Out_BirchElder.Drops["AncientSeed"].Amount =
            new CreatureManager.Range(1, 1);
        Out_BirchElder.Drops["AncientSeed"].DropChance =
            50;
        #endregion
        #endregion

        #region AttackEffects_and_SFX (Elder Birch)

        // Stomp and basic attack items for the Elder Birch.
        var Out_Birch_stomp = new ItemManager.Item(bundle, "Out_Birch_stomp");

        Out_Birch_stomp.Name.English("Elder Birch Stomp Attack");

        var Out_Birch_attack = new ItemManager.Item(bundle, "Out_Birch_attack");

        Out_Birch_attack.Name.English("Elder Birch Attack");
        #endregion

        #region Creature_and_Copy_Prefab (Apparition)

        // Four biomes combined in one mask, night only, with a 20% chance per 300-second check for
        // a single Apparition.
        var Out_Apparition = new CreatureManager.Creature(bundle, "Out_Apparition")
        {
             Biome = Heightmap.Biome.Meadows | Heightmap.Biome.Swamp | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains,
             GroupSize = new CreatureManager.Range(1, 1),
             CanSpawn = true,
             CanHaveStars = false,
             CanBeTamed = false,
             SpawnsTamed = false,
             CheckSpawnInterval = 300,
             SpawnChance = 20,
             SpecificSpawnTime = CreatureManager.SpawnTime.Night,
             Maximum = 1
        };
       
        

        Out_Apparition.Localize()
            .English("Apparition");
        {
            // Same read-default, bind, write-back sequence, under the "Apparition" section.
            var _Out_ApparitionPrefabHumanComponent = Out_Apparition.Prefab.GetComponent<Humanoid>();
            ApparWalkSpeed = config("Apparition", "Walk Speed", _Out_ApparitionPrefabHumanComponent.m_walkSpeed, "Walking speed");
            ApparRunSpeed = config("Apparition", "Run Speed", _Out_ApparitionPrefabHumanComponent.m_runSpeed, "Running speed");
            ApparHealth = config("Apparition", "Health", _Out_ApparitionPrefabHumanComponent.m_health, "Health");
            _Out_ApparitionPrefabHumanComponent.m_walkSpeed = ApparWalkSpeed.Value;
            _Out_ApparitionPrefabHumanComponent.m_runSpeed = ApparRunSpeed.Value;
            _Out_ApparitionPrefabHumanComponent.m_health = ApparHealth.Value;
        }

        #endregion
        
        #region AttackEffects_and_SFX (Apparition)

        // Claw and jump attack items for the Apparition.
        var Out_Apparition_claw = new ItemManager.Item(bundle, "Out_Apparition_claw");

        Out_Apparition_claw.Name.English("Apparition Claw Attack");

        var Out_Apparition_jump = new ItemManager.Item(bundle, "Out_Apparition_jump");

        Out_Apparition_jump.Name.English("Apparition Jump Attack");

        #endregion

        #region Creature_and_Copy_Prefab (Yeti)

        // Mountain only, at any time. The check runs every 280 seconds with a 40% chance, groups
        // of 1 to 2, and at most 2 nearby.
        var Out_Yeti = new CreatureManager.Creature(bundle, "Out_Yeti")
         {
             Biome = Heightmap.Biome.Mountain,
             GroupSize = new CreatureManager.Range(1, 2),
             CanSpawn = true,
             CanHaveStars = false,
             CanBeTamed = false,
             SpawnsTamed = false,
             CheckSpawnInterval = 280,
             SpawnChance = 40,
             SpecificSpawnTime = CreatureManager.SpawnTime.Always,
             Maximum = 2
         };

        Out_Yeti.Localize()
            .English("Yeti");
        {
            // Same read-default, bind, write-back sequence, under the "Yeti" section.
            var _Out_YetiPrefabHumanComponent = Out_Yeti.Prefab.GetComponent<Humanoid>();
            YetiWalkSpeed = config("Yeti", "Walk Speed", _Out_YetiPrefabHumanComponent.m_walkSpeed, "Walking speed");
            YetiRunSpeed = config("Yeti", "Run Speed", _Out_YetiPrefabHumanComponent.m_runSpeed, "Running speed");
            YetiHealth = config("Yeti", "Health", _Out_YetiPrefabHumanComponent.m_health, "Health");
            _Out_YetiPrefabHumanComponent.m_walkSpeed = YetiWalkSpeed.Value;
            _Out_YetiPrefabHumanComponent.m_runSpeed = YetiRunSpeed.Value;
            _Out_YetiPrefabHumanComponent.m_health = YetiHealth.Value;
        }

        #region Drops Configs

        // Wolf pelts 4 to 6 and wolf claws 1 to 3; Range(2, 2) for crystals fixes the count at
        // exactly two.
        Out_Yeti.Drops["WolfPelt"].Amount =
            new CreatureManager.Range(4, 6);
        Out_Yeti.Drops["Crystal"].Amount =
            new CreatureManager.Range(2, 2);
        Out_Yeti.Drops["WolfClaw"].Amount =
            new CreatureManager.Range(1, 3);
        #endregion
        #endregion
        
        #region AttackEffects_and_SFX (Yeti)

        // Slam, punch and throw attack items for the Yeti.
        var Out_Yeti_groundslam = new ItemManager.Item(bundle, "Out_Yeti_groundslam");

        Out_Yeti_groundslam.Name.English("Yeti Slam Attack");

        var Out_Yeti_punch = new ItemManager.Item(bundle, "Out_Yeti_punch");

        Out_Yeti_punch.Name.English("Yeti Punch");

        var Out_Yeti_throw = new ItemManager.Item(bundle, "Out_Yeti_throw");

        Out_Yeti_throw.Name.English("Yeti Throw Attack");

        #endregion

        #region Creature_and_Copy_Prefab (Voidling)

        // Black Forest at night, checked every 240 seconds at 30%. Groups of 2 to 4 against a
        // Maximum of 6 mean two full groups already reach the cap of 6, with room for at most a
        // few more.
        var Out_Voidling = new CreatureManager.Creature(bundle, "Out_Voidling")
        {
            Biome = Heightmap.Biome.BlackForest,
            CanSpawn = true,
            CanHaveStars = false,
            CanBeTamed = false,
            SpawnsTamed = false,
            GroupSize = new CreatureManager.Range(2, 4),
            CheckSpawnInterval = 240,
            SpawnChance = 30,
            SpecificSpawnTime = CreatureManager.SpawnTime.Night,
            Maximum = 6
        };

        Out_Voidling.Localize()
            .English("Voidling");
        {
            // Same read-default, bind, write-back sequence, under the "Voidling" section.
            var _Out_VoidlingPrefabHumanComponent = Out_Voidling.Prefab.GetComponent<Humanoid>();
            VoidlingWalkSpeed = config("Voidling", "Walk Speed", _Out_VoidlingPrefabHumanComponent.m_walkSpeed, "Walking speed");
            VoidlingRunSpeed = config("Voidling", "Run Speed", _Out_VoidlingPrefabHumanComponent.m_runSpeed, "Running speed");
            VoidlingHealth = config("Voidling", "Health", _Out_VoidlingPrefabHumanComponent.m_health, "Health");
            _Out_VoidlingPrefabHumanComponent.m_walkSpeed = VoidlingWalkSpeed.Value;
            _Out_VoidlingPrefabHumanComponent.m_runSpeed = VoidlingRunSpeed.Value;
            _Out_VoidlingPrefabHumanComponent.m_health = VoidlingHealth.Value;
        }

        #region Drops Configs

        // Out_VoidOrb is this mod's own item, registered later in Awake under that exact name;
        // renaming either side breaks the link between drop and item.
        Out_Voidling.Drops["Entrails"].Amount =
            new CreatureManager.Range(1, 2);
        Out_Voidling.Drops["Out_VoidOrb"].Amount =
            new CreatureManager.Range(1, 1);
        Out_Voidling.Drops["Out_VoidOrb"].DropChance =
            50;

        #endregion
        #endregion
        #region AttackEffects_and_SFX (Voidling)
        
        // Single claw attack item for the Voidling.
        var Out_Voidling_claw = new ItemManager.Item(bundle, "Out_Voidling_claw");

        Out_Voidling_claw.Name.English("Voidling Claw Attack");


        #endregion

        #region Creature_and_Copy_Prefab (VoidCultist)

        // Plains at night, checked every 280 seconds at 30%, groups of 1 to 2 with at most 2
        // nearby.
        var Out_VoidCultist = new CreatureManager.Creature(bundle, "Out_VoidCultist")
        {
            Biome = Heightmap.Biome.Plains,
            CanSpawn = true,
            CanHaveStars = false,
            CanBeTamed = false,
            SpawnsTamed = false,
            GroupSize = new CreatureManager.Range(1, 2),
            CheckSpawnInterval = 280,
            SpawnChance = 30,
            SpecificSpawnTime = CreatureManager.SpawnTime.Night,
            Maximum = 2
        };

        Out_VoidCultist.Localize()
            .English("Void Cultist");
        {
            // Same read-default, bind, write-back sequence, under the "Void Cultist" section,
            // which also holds the summon toggle bound at the top of Awake.
            var _Out_VoidCultistPrefabHumanComponent = Out_VoidCultist.Prefab.GetComponent<Humanoid>();
            CultistWalkSpeed = config("Void Cultist", "Walk Speed", _Out_VoidCultistPrefabHumanComponent.m_walkSpeed, "Walking speed");
            CultistRunSpeed = config("Void Cultist", "Run Speed", _Out_VoidCultistPrefabHumanComponent.m_runSpeed, "Running speed");
            CultistHealth = config("Void Cultist", "Health", _Out_VoidCultistPrefabHumanComponent.m_health, "Health");
            _Out_VoidCultistPrefabHumanComponent.m_walkSpeed = CultistWalkSpeed.Value;
            _Out_VoidCultistPrefabHumanComponent.m_runSpeed = CultistRunSpeed.Value;
            _Out_VoidCultistPrefabHumanComponent.m_health = CultistHealth.Value;
        }

        #region Drops Configs

        // 50 to 80 coins and 1 to 3 void orbs per kill. At these counts, the 200 coins of the Fehu
        // recipe take three cultists at the top roll and four at the lowest.
        Out_VoidCultist.Drops["Coins"].Amount =
            new CreatureManager.Range(50, 80);
        Out_VoidCultist.Drops["Out_VoidOrb"].Amount =
            new CreatureManager.Range(1, 3);
        #endregion
        #endregion
        
        #region AttackEffects_and_SFX (Void Cultist)
        
        // Configurability.Disabled keeps ItemManager from adding config entries of its own for
        // this item; its interval is handled by the block below.
        var Out_VoidCultist_summon = new ItemManager.Item(bundle, "Out_VoidCultist_summon");
        Out_VoidCultist_summon.Name.English("VoidCultist Summon Attack");
        Out_VoidCultist_summon.Configurable = ItemManager.Configurability.Disabled;
        {
            // The null-conditional chain yields null if the prefab has no ItemDrop or item data.
            // The whole block is then skipped and the summon toggle has no effect.
            var vcShared = Out_VoidCultist_summon.Prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared;
            if (vcShared != null) {
                // The original interval is captured before the first write, so the handler can
                // restore it. Example: if the asset held 30, enabling the toggle writes 99999 and
                // disabling writes 30 back. Reading the field inside the handler instead would
                // return 99999 after the first disable, and the attack could never come back.
                var originalInterval = vcShared.m_aiAttackInterval;
                vcShared.m_aiAttackInterval = CultistSummonDisabled.Value ? 99999f : originalInterval;
                // Runs on every change of the toggle, including reloads from the file watcher and
                // values pushed by the server. It writes to the same shared-data object captured
                // above.
                CultistSummonDisabled.SettingChanged += (_, _) =>
                    vcShared.m_aiAttackInterval = CultistSummonDisabled.Value ? 99999f : originalInterval;
            }
        }

        // The voidball attack exposes only its stats through ItemManager's configuration.
        var Out_VoidCultist_voidball = new ItemManager.Item(bundle, "Out_VoidCultist_voidball");
        Out_VoidCultist_voidball.Name.English("VoidCultist Voidball Attack");
        Out_VoidCultist_voidball.Configurable = ItemManager.Configurability.Stats;

        #endregion
        
        #region Creature_and_Copy_Prefab (Voidlord)

        // Plains at night. A 3% chance on a check every 1000 seconds averages one success in about
        // 33 checks, about 33,000 seconds of eligible time, with at most one Void Lord.
        var Out_Voidlord = new CreatureManager.Creature(bundle, "Out_Voidlord")
        {
            Biome = Heightmap.Biome.Plains,
            CanSpawn = true,
            CanHaveStars = false,
            CanBeTamed = false,
            SpawnsTamed = false,
            CheckSpawnInterval = 1000,
            SpawnChance = 3,
            SpecificSpawnTime = CreatureManager.SpawnTime.Night,
            Maximum = 1
        };

        Out_Voidlord.Localize()
            .English("Void Lord");
        {
            // Same read-default, bind, write-back sequence, under the "Void Lord" section, shared
            // with the Void Lord summon toggle.
            var _Out_VoidlordPrefabHumanComponent = Out_Voidlord.Prefab.GetComponent<Humanoid>();
            VoidlordWalkSpeed = config("Void Lord", "Walk Speed", _Out_VoidlordPrefabHumanComponent.m_walkSpeed, "Walking speed");
            VoidlordRunSpeed = config("Void Lord", "Run Speed", _Out_VoidlordPrefabHumanComponent.m_runSpeed, "Running speed");
            VoidlordHealth = config("Void Lord", "Health", _Out_VoidlordPrefabHumanComponent.m_health, "Health");
            _Out_VoidlordPrefabHumanComponent.m_walkSpeed = VoidlordWalkSpeed.Value;
            _Out_VoidlordPrefabHumanComponent.m_runSpeed = VoidlordRunSpeed.Value;
            _Out_VoidlordPrefabHumanComponent.m_health = VoidlordHealth.Value;
        }

        #region Drops Configs

        // 8 to 10 void orbs and one trophy per kill. Both are this mod's items, matched by the
        // names registered below.
        Out_Voidlord.Drops["Out_VoidOrb"].Amount =
            new CreatureManager.Range(8, 10);
        Out_Voidlord.Drops["Out_TrophyVoidLord"].Amount =
            new CreatureManager.Range(1, 1);
        #endregion
        #endregion
        
        #region AttackEffects_and_SFX (Voidlord)
        
        // Meteor and stomp attacks expose their stats through ItemManager's configuration.
        var Out_Voidlord_meteor = new ItemManager.Item(bundle, "Out_Voidlord_meteor");
        Out_Voidlord_meteor.Name.English("Voidlord Meteor Attack");
        Out_Voidlord_meteor.Configurable = ItemManager.Configurability.Stats;

        var Out_Voidlord_stomp = new ItemManager.Item(bundle, "Out_Voidlord_stomp");
        Out_Voidlord_stomp.Name.English("Voidlord Stomp Attack");
        Out_Voidlord_stomp.Configurable = ItemManager.Configurability.Stats;

        // Same pattern as the cultist summon, with its own toggle and its own captured interval,
        // so the two summons switch independently.
        var Out_Voidlord_Summon = new ItemManager.Item(bundle, "Out_Voidlord_Summon");
        Out_Voidlord_Summon.Name.English("Voidlord Summon Attack");
        Out_Voidlord_Summon.Configurable = ItemManager.Configurability.Disabled;
        {
            // If the prefab lacks ItemDrop data, nothing below runs and the Void Lord toggle does
            // nothing.
            var vlShared = Out_Voidlord_Summon.Prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared;
            if (vlShared != null) {
                var originalInterval = vlShared.m_aiAttackInterval;
                vlShared.m_aiAttackInterval = VoidlordSummonDisabled.Value ? 99999f : originalInterval;
                VoidlordSummonDisabled.SettingChanged += (_, _) =>
                    vlShared.m_aiAttackInterval = VoidlordSummonDisabled.Value ? 99999f : originalInterval;
            }
        }
        #endregion

        #region Item (Void Lord Trophy)

        // The trophy is a real item. Trader configurability lets ItemManager expose its trader
        // settings.
        var Out_TrophyVoidLord = new Item(bundle, "Out_TrophyVoidLord");
        Out_TrophyVoidLord.Name.English("Voidlord Trophy");
        Out_TrophyVoidLord.Configurable =
            ItemManager.Configurability.Trader;

        // Defaults to 1, so trophies don't stack unless the entry is raised.
        TrophyVoidLordStackSize =
            config("Voidlord Trophy", "Max Stack Size", 1,
                "Maximum stack size for the Void Lord Trophy.");
        
        // Applied once directly to the prefab's shared data at startup. This line has no null
        // check, so a prefab without ItemDrop throws here.
        Out_TrophyVoidLord.Prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize =
            TrophyVoidLordStackSize.Value;
        
        // Later changes go through Item.ApplyToAllInstances, which updates this item's data beyond
        // the prefab, for example items already held, rather than only the prefab.
        TrophyVoidLordStackSize.SettingChanged += (_, _) =>
        {
            Item.ApplyToAllInstances(Out_TrophyVoidLord.Prefab,
                data => data.m_shared.m_maxStackSize = TrophyVoidLordStackSize.Value);
        };
        #endregion

        #region Item ( Void Orb )

        // Dropped by Voidlings, Void Cultists and the Void Lord, and consumed by the Hagalaz
        // recipe below.
        var VoidOrb = new Item(bundle, "Out_VoidOrb");
        VoidOrb.Name.English("Void Orb");
        VoidOrb.Configurable =
            ItemManager.Configurability.Trader;

        // Defaults to 1, like the trophy.
        VoidOrbStackSize =
            config("Void Orb", "Max Stack Size", 1,
                "Maximum stack size for the Void Orb.");
        
        // Same one-time write to the prefab's shared data as the trophy, with the same lack of a
        // null check.
        VoidOrb.Prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize =
            VoidOrbStackSize.Value;
        
        // Same live update as the trophy, keyed to the Void Orb entry.
        VoidOrbStackSize.SettingChanged += (_, _) =>
        {
            Item.ApplyToAllInstances(VoidOrb.Prefab,
                data => data.m_shared.m_maxStackSize = VoidOrbStackSize.Value);
        };
        #endregion

        #region Hagalaz Items/Crafting

        // Crafted at a workbench of level 3 from 30 stone, 10 void orbs and 4 surtling cores,
        // producing one rune. Full configurability lets ItemManager expose its recipe and stats.
        var Out_Hagalaz = new Item(bundle, "Out_Hagalaz");
        Out_Hagalaz.Crafting.Add(CraftingTable.Workbench, 3);
        Out_Hagalaz.Name.English("Rune of Hagalaz");
        Out_Hagalaz.Description.English(
            "Summons forth the ousider of destruction.");
        Out_Hagalaz.RequiredItems.Add("Stone", 30);
        Out_Hagalaz.RequiredItems.Add("Out_VoidOrb",10);
        Out_Hagalaz.RequiredItems.Add("SurtlingCore", 4);
        Out_Hagalaz.Configurable = ItemManager.Configurability.Full;
        Out_Hagalaz.CraftAmount = 1;

        #endregion
        #region Fehu Items/Crafting

        // Fehu uses the same station and level as Hagalaz, with 30 stone, 200 coins and 4 rubies
        // for one rune.
        var Out_Fehu = new Item(bundle, "Out_Fehu");
        Out_Fehu.Crafting.Add(CraftingTable.Workbench, 3);
        Out_Fehu.Name.English("Rune of Fehu");
        Out_Fehu.Description.English(
            "Summons forth the ousider of wealth.");
        Out_Fehu.RequiredItems.Add("Stone", 30);
        Out_Fehu.RequiredItems.Add("Coins", 200);
        Out_Fehu.RequiredItems.Add("Ruby", 4);
        Out_Fehu.Configurable = ItemManager.Configurability.Full;
        Out_Fehu.CraftAmount = 1;

        #endregion

        // Effects, sounds, projectiles and ragdolls referenced by name from the creature and
        // attack prefabs. PrefabManager adds each one to the game's prefab list so it can be
        // spawned by that name.
        PrefabManager.RegisterPrefab(bundle, "vfx_corpse_destruction_humanoid");
        PrefabManager.RegisterPrefab(bundle, "vfx_RedBlood");

        PrefabManager.RegisterPrefab(bundle, "sfx_un_alerted");
        PrefabManager.RegisterPrefab(bundle, "sfx_un_death");
        PrefabManager.RegisterPrefab(bundle, "sfx_un_hit");
        PrefabManager.RegisterPrefab(bundle, "sfx_un_idle");
        
        PrefabManager.RegisterPrefab(bundle, "vfx_spawn_tentacles");
        PrefabManager.RegisterPrefab(bundle, "vfx_void_death");
        PrefabManager.RegisterPrefab(bundle, "vfx_VoidBallHit");
        PrefabManager.RegisterPrefab(bundle, "sfx_voidball_hit");
        PrefabManager.RegisterPrefab(bundle, "sfx_voidsummon");
        PrefabManager.RegisterPrefab(bundle, "sfx_voidball_cast");
        PrefabManager.RegisterPrefab(bundle, "Voidball_projectile");
        PrefabManager.RegisterPrefab(bundle, "Unmaker_Ragdoll");

        PrefabManager.RegisterPrefab(bundle, "sfx_op_alerted");
        PrefabManager.RegisterPrefab(bundle, "sfx_op_death");
        PrefabManager.RegisterPrefab(bundle, "sfx_op_hit");
        PrefabManager.RegisterPrefab(bundle, "sfx_op_idle");
        PrefabManager.RegisterPrefab(bundle, "fx_gold_hit");
        PrefabManager.RegisterPrefab(bundle, "Gold_projectile");
        PrefabManager.RegisterPrefab(bundle, "Opulence_Ragdoll");

        PrefabManager.RegisterPrefab(bundle, "Wendigo_Ragdoll");

        PrefabManager.RegisterPrefab(bundle, "BirchElder_Ragdoll");

        PrefabManager.RegisterPrefab(bundle, "sfx_apparition_alerted");
        PrefabManager.RegisterPrefab(bundle, "sfx_apparition_attack");
        PrefabManager.RegisterPrefab(bundle, "sfx_apparition_death");
        PrefabManager.RegisterPrefab(bundle, "sfx_apparition_idle");
        
        PrefabManager.RegisterPrefab(bundle, "Yeti_throw_projectile");
        PrefabManager.RegisterPrefab(bundle, "Yeti_Ragdoll");

        PrefabManager.RegisterPrefab(bundle, "sfx_Voidling_alerted");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidling_attack");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidling_death");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidling_hit");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidling_idle");

        PrefabManager.RegisterPrefab(bundle, "Voidling_Ragdoll");

        PrefabManager.RegisterPrefab(bundle, "sfx_Voidcultist_alerted");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidcultist_death");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidcultist_hit");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidcultist_idle");
        PrefabManager.RegisterPrefab(bundle, "sfx_VoidCultist_ritual");

        PrefabManager.RegisterPrefab(bundle, "VoidCultist_Ragdoll");

        PrefabManager.RegisterPrefab(bundle, "sfx_Voidlord_alerted");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidlord_attack");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidlord_death");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidlord_hit");
        PrefabManager.RegisterPrefab(bundle, "sfx_Voidlord_idle");
        PrefabManager.RegisterPrefab(bundle, "Voidlord_Ragdoll");
        PrefabManager.RegisterPrefab(bundle, "fx_star_hit");
        PrefabManager.RegisterPrefab(bundle, "fx_voidlord_awake");
        PrefabManager.RegisterPrefab(bundle, "Star_projectile");
        PrefabManager.RegisterPrefab(bundle, "fx_voidlord_portal");
        
        
        // The monolith and the two summon prefabs are registered the same way, by exact bundle
        // name.
        PrefabManager.RegisterPrefab(bundle, "Out_Monolith");

        PrefabManager.RegisterPrefab(bundle, "FehuSummon");
        PrefabManager.RegisterPrefab(bundle, "HagalazSummon");

        // Patching runs after every registration. The watcher starts last, so any reload it
        // triggers already covers every bound entry.
        _harmony.PatchAll(Assembly.GetExecutingAssembly());
        SetupWatcher();
    }
    #region ConfigurationManager Attributes
    /// <summary>
    /// When an instance is passed among a config description's tags, ConfigurationManager reads
    /// Browsable and hides the entry from its settings window.
    /// </summary>
    private class ConfigurationManagerAttributes
    {
        public bool? Browsable = false;
    }
    #endregion

    #region ConfigOptions
    /// <summary>
    /// Writes the current entry values to the config file when the plugin object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Config.Save();
    }
    /// <summary>
    /// Watches the BepInEx config folder for this plugin's file name. Changed, Created and Renamed
    /// events all lead to a reload.
    /// </summary>
    private void SetupWatcher()
    {
        FileSystemWatcher watcher = new(BepInEx.Paths.ConfigPath, ConfigFileName);
        watcher.Changed += ReadConfigValues;
        watcher.Created += ReadConfigValues;
        watcher.Renamed += ReadConfigValues;
        watcher.IncludeSubdirectories = true;
#pragma warning disable CS0618
        // Events are raised through BepInEx's synchronizing object, so the reload and the
        // SettingChanged handlers it triggers run there rather than on the watcher's thread.
        watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
#pragma warning restore CS0618
        watcher.EnableRaisingEvents = true;
    }

    /// <summary>
    /// Several events can fire for one save, and each one triggers a full reload.
    /// </summary>
    private void ReadConfigValues(object sender, FileSystemEventArgs e)
    {
        if (!File.Exists(ConfigFileFullPath)) return;
        try
        {
            OutsidersLogger.LogDebug("ReadConfigValues called");
            // Reload reads every entry from the file. Entries whose values changed raise
            // SettingChanged, which drives the stack-size and summon-toggle handlers in Awake.
            Config.Reload();
        }
        catch
        {
            // The exception isn't rethrown: two error lines are logged and the game keeps running.
            OutsidersLogger.LogError($"There was an issue loading your {ConfigFileName}");
            OutsidersLogger.LogError("Please check your config entries for spelling and format!");
        }
    }
    #endregion
    #region ConfigOptions

    /// <summary>
    /// Two-state enum for the lock entry, with On as 1 and Off as 0.
    /// </summary>
    public enum Toggle
    {
        On = 1,
        Off = 0
    }

    /// <summary>
    /// Every entry in this plugin is created here. It appends a sync marker to the description,
    /// binds the entry in this plugin's Config, and registers it with ConfigSync. Awake always
    /// takes the default, so all entries are synced.
    /// </summary>
    private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description,
        bool synchronizedSetting = true)
    {
        // Rebuilds the description and keeps its acceptable values and tags, so "Walking speed"
        // becomes "Walking speed [Synced with Server]".
        ConfigDescription extendedDescription =
            new(
                description.Description +
                (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
                description.AcceptableValues, description.Tags);
        // If the file already holds this section and key, Bind returns the stored value and the
        // default is ignored.
        var configEntry = Config.Bind(group, name, value, extendedDescription);

        // SynchronizedConfig marks whether ServerSync pushes the server's value to clients for
        // this entry.
        ConfigSync.AddConfigEntry(configEntry).SynchronizedConfig = synchronizedSetting;

        return configEntry;
    }

    /// <summary>
    /// Convenience overload that wraps a plain string in a ConfigDescription with no
    /// acceptable-value range or tags.
    /// </summary>
    private ConfigEntry<T> config<T>(string group, string name, T value, string description,
        bool synchronizedSetting = true) =>
        config(group, name, value, new ConfigDescription(description), synchronizedSetting);

    #endregion
}
