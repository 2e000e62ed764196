/*
 * Reads the plug-in's settings from the BepInEx config file into static entries, so that the
 * Harmony patches elsewhere in the assembly can reach them without an instance. Awake binds every
 * entry first. It then splits the two comma-separated boss-key settings into trimmed lists, and
 * only after that applies all patches. The lists are built once, in Awake, so a later change to
 * either key setting reaches the lists only on the next start.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BetterProgression
{
    [BepInPlugin(ModGUID, "BetterProgression", "1.0.0")]
    public class BetterProgressionPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as both the plug-in GUID and the Harmony id, and BepInEx names the config file
        /// after it, giving BetterProgression.cfg.
        /// </summary>
        private const string ModGUID = "BetterProgression";
        /// <summary>
        /// Shared default for both key lists; the spaces after each comma are removed by the Trim
        /// in Awake.
        /// </summary>
        private const string DefaultBossKeys = "defeated_eikthyr, defeated_gdking, defeated_bonemass, defeated_dragon, defeated_goblinking, defeated_queen, defeated_fader";

        public enum Toggle
        {
            Off,
            On
        }

        /// <summary>
        /// Static so patch classes read the live entry; a changed Value is seen at once, unlike the
        /// two key lists below.
        /// </summary>
        public static ConfigEntry<Toggle> toggleTeleportFeature;
        public static ConfigEntry<int> addCarryWeightValue;
        public static ConfigEntry<int> savedInventoryHeight;
        public static ConfigEntry<float> chestInventoryX;
        public static ConfigEntry<float> chestInventoryY;
        public static ConfigEntry<KeyboardShortcut> chestDragKeys;
        public static ConfigEntry<Vector2> UIAnchor;
        /// <summary>
        /// Built from the config strings in Awake; duplicates and empty entries are kept as
        /// written.
        /// </summary>
        public static List<string> defeatedForsakenCarryWeightList;
        public static List<string> defeatedForsakenInventoryRowList;

        // The game's shared item names of each region's metals.
        public static readonly List<string> blackforestList = new List<string> { "$item_copperore", "$item_copper", "$item_tinore", "$item_tin", "$item_bronze", "$item_copperscrap" };
        public static readonly List<string> swampList = new List<string> { "$item_ironscrap", "$item_iron", "$item_ironore" };
        public static readonly List<string> mountainsList = new List<string> { "$item_silverore", "$item_silver", "$item_dragonegg" };
        public static readonly List<string> plainsList = new List<string> { "$item_blackmetalscrap", "$item_blackmetal" };

        /// <summary>
        /// Set first in Awake, so it is available to anything that runs during patching.
        /// </summary>
        public static ManualLogSource BetterProgressionLogger;

        private void Awake()
        {
            BetterProgressionLogger = Logger;
            toggleTeleportFeature = Config.Bind("Portal", "TeleportFeature", Toggle.On);
            addCarryWeightValue = Config.Bind("Inventory", "CarryWeightPerBoss", 50);
            savedInventoryHeight = Config.Bind("Inventory", "InventoryHeight", 4);
            // Bound only as locals, since only the split lists built from them are kept.
            ConfigEntry<string> carryWeightKeys = Config.Bind("Inventory", "CarryWeightKeys", DefaultBossKeys);
            ConfigEntry<string> inventoryRowKeys = Config.Bind("Inventory", "InventoryRowKeys", DefaultBossKeys);
            // The value -1 marks a chest anchor that has not been set yet.
            chestInventoryX = Config.Bind("Chest", "ChestInventoryX", -1f);
            chestInventoryY = Config.Bind("Chest", "ChestInventoryY", -1f);
            chestDragKeys = Config.Bind("Chest", "ChestDragKeys", new KeyboardShortcut(KeyCode.Mouse0, KeyCode.LeftControl));
            UIAnchor = Config.Bind("UI", "UIAnchor", new Vector2(0, 0));
            // For example, "defeated_eikthyr, defeated_gdking" becomes two keys with no leading
            // space; an empty setting gives a single empty key.
            defeatedForsakenCarryWeightList = carryWeightKeys.Value.Split(',').Select(key => key.Trim()).ToList();
            defeatedForsakenInventoryRowList = inventoryRowKeys.Value.Split(',').Select(key => key.Trim()).ToList();
            // Runs last so every entry and list above is already filled when patched methods first
            // execute.
            new Harmony(ModGUID).PatchAll(typeof(BetterProgressionPlugin).Assembly);
        }
    }
}
