/*
 * Runs the plug-in end to end: a static constructor starts it through the Chainloader, and each
 * test drives game objects by running frames and by setting the mouse position and held keys.
 * Config entries, key lists and boss counts are static and last for the whole run. Tests therefore
 * reset what they depend on, such as the saved inventory height, or restore what they swap before
 * asserting. Spawn records every object, and Dispose switches it off, so later frames no longer
 * update it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static BetterProgression.BetterProgressionPlugin;
using static BetterProgression.CheckKeys.PlayerPatch;

// The patches and the config are global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BetterProgression.Tests
{
    // Loads the plug-in once per run, as the example does, with its config in a fresh folder; each
    // test switches off what it spawned.
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Read straight after start, before any test writes a value, so the defaults check holds
        /// in any test order.
        /// </summary>
        private static readonly string s_configAtStart;
        private readonly List<GameObject> m_spawned = new List<GameObject>();

        static PluginTests()
        {
            // Must be set before Chainloader.Start, because binding writes the file there; a new
            // random folder keeps an earlier run's values out.
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Chainloader.Start(typeof(BetterProgressionPlugin).Assembly);
            s_configAtStart = File.ReadAllText(Path.Combine(Paths.ConfigPath, "BetterProgression.cfg"));
            // Gives EventSystem.current a value for the pointer event in the drag test.
            new GameObject("EventSystem", typeof(EventSystem));
        }

        public void Dispose()
        {
            // Inactive objects get no more frames, so an old player or window cannot act on a
            // later test.
            m_spawned.ForEach(go => go.SetActive(false));
        }

        private T Spawn<T>() where T : MonoBehaviour
        {
            m_spawned.Add(new GameObject(typeof(T).Name));
            return m_spawned.Last().AddComponent<T>();
        }

        // The local player, its rows settled, then given the keys.
        private Player SpawnPlayer(params string[] keys)
        {
            // A test that saves height 9 would otherwise raise the starting rows of every later
            // player.
            savedInventoryHeight.Value = 4;
            Player player = Player.m_localPlayer = Spawn<Player>();
            Frames(2);
            // Keys come after the settling frames, so each test sees the change the keys cause on
            // the next frame.
            keys.ToList().ForEach(player.AddUniqueKey);
            return player;
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour.RunFrame();
            }
        }

        private static ItemDrop.ItemData Put(Inventory inventory, string name, int x, int y, int stack = 1)
        {
            // Stack is the item count; a count of zero makes the empty item that the grid repair
            // removes.
            ItemDrop.ItemData item = new ItemDrop.ItemData(name, stack) { m_gridPos = new Vector2i(x, y) };
            inventory.m_inventory.Add(item);
            return item;
        }

        // Metals that may not pass yet, whatever an earlier test unlocked.
        private static Inventory Carrying(Player player, params string[] names)
        {
            Inventory inventory = player.GetInventory();
            // Each item goes to column equal to the current item count in row 0, so no two share a
            // cell.
            names.ToList().ForEach(name => Put(inventory, name, inventory.m_inventory.Count, 0).m_shared.m_teleportable = false);
            return inventory;
        }

        private static bool[] Teleportable(Inventory inventory) => inventory.m_inventory.Select(item => item.m_shared.m_teleportable).ToArray();

        private static readonly KeyCode[] s_dragKeys = { KeyCode.Mouse0, KeyCode.LeftControl };

        /// <summary>
        /// Replaces all held keys, so a call with no keys releases the drag; each call runs one
        /// frame.
        /// </summary>
        private static void Mouse(float x, float y, params KeyCode[] keys)
        {
            Input.mousePosition = new Vector3(x, y);
            Input.heldKeys.Clear();
            Input.heldKeys.UnionWith(keys);
            Frames(1);
        }

        /// <summary>
        /// Anchors are set before the window is spawned. The mouse then rests at (520, 700) with no
        /// keys held, so the first held frame starts a drag from a known point.
        /// </summary>
        private InventoryGui OpenChest(float x, float y)
        {
            chestInventoryX.Value = x;
            chestInventoryY.Value = y;
            InventoryGui gui = Spawn<InventoryGui>();
            Mouse(520, 700);
            gui.m_container.gameObject.SetActive(true);
            return gui;
        }

        [Fact]
        public void StartWritesTheDefaultsAndAppliesEveryPatch()
        {
            // The default key list is written out here because the constant is private to the
            // plug-in.
            string keys = "defeated_eikthyr, defeated_gdking, defeated_bonemass, defeated_dragon, defeated_goblinking, defeated_queen, defeated_fader";
            foreach (string line in new[] { "TeleportFeature = On", "CarryWeightPerBoss = 50", "InventoryHeight = 4", "CarryWeightKeys = " + keys, "InventoryRowKeys = " + keys, "ChestInventoryX = -1", "ChestInventoryY = -1", "ChestDragKeys = Mouse0 + LeftControl", "UIAnchor = (0, 0)" })
            {
                Assert.Contains(line, s_configAtStart);
            }
            IEnumerable<Patch> patches = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).SelectMany(info => info.Prefixes.Concat(info.Postfixes));
            // Counts distinct prefix and postfix methods across all patched game methods.
            Assert.Equal(7, patches.Select(patch => patch.PatchMethod).Distinct().Count());
        }

        [Fact]
        public void KeysSetTheBossFlagsAndCounts()
        {
            SpawnPlayer("defeated_eikthyr", "defeated_gdking", "defeated_dragon");
            Frames(1);
            // The flags follow the keys: gdking sets the Elder flag and dragon the Moder flag,
            // while bonemass and Yagluth stay false.
            Assert.Equal(new[] { true, false, true, false }, new[] { checkKeyElder, checkKeyBonemass, checkKeyModer, checkKeyYagluth });
            // All three keys appear in both default lists, so both counts are 3.
            Assert.Equal(new[] { 3, 3 }, new[] { countForsakenCarryWeightList, countForsakenAddInventoryRowList });

            // A key written twice in a config list counts once.
            List<string> configured = defeatedForsakenCarryWeightList;
            defeatedForsakenCarryWeightList = new List<string> { "defeated_gdking", "defeated_gdking" };
            Frames(1);
            // Restored before the assert, so a failure cannot leave the duplicate list in place
            // for other tests.
            defeatedForsakenCarryWeightList = configured;
            Assert.Equal(1, countForsakenCarryWeightList);
        }

        [Fact]
        public void BeatenBossesLetTheirRegionsMetalsThroughThePortal()
        {
            Player player = SpawnPlayer("defeated_gdking");
            Inventory inventory = Carrying(player, "$item_copper", "$item_tin", "$item_iron");
            Frames(1);
            // The items are marked after the game has answered.
            Assert.False(inventory.IsTeleportable());
            // Still false on the second call: copper and tin are unlocked, but the iron still
            // blocks the trip.
            Assert.False(inventory.IsTeleportable());
            Assert.Equal(new[] { true, true, false }, Teleportable(inventory));
            player.AddUniqueKey("defeated_bonemass");
            Frames(1);
            // This call answers from the marks set before bonemass was added; the next call sees
            // the iron unlocked.
            Assert.False(inventory.IsTeleportable());
            Assert.True(inventory.IsTeleportable());
        }

        [Fact]
        public void PortalRules()
        {
            Player player = SpawnPlayer("defeated_bonemass", "defeated_dragon", "defeated_goblinking");
            Inventory inventory = Carrying(player, "$item_iron", "$item_silver", "$item_blackmetal", "$item_flametal");
            // Without the Elder's key, the others unlock nothing.
            Frames(1);
            // The result is ignored; only the marks written on the items are checked.
            inventory.IsTeleportable();
            Assert.DoesNotContain(true, Teleportable(inventory));

            // Off changes nothing.
            player.AddUniqueKey("defeated_gdking");
            Frames(1);
            toggleTeleportFeature.Value = Toggle.Off;
            inventory.IsTeleportable();
            // Switched back on before asserting, so later tests keep the feature on.
            toggleTeleportFeature.Value = Toggle.On;
            Assert.DoesNotContain(true, Teleportable(inventory));

            // On, every region opens; an item in no list stays.
            inventory.IsTeleportable();
            // Flametal is in none of the four region lists, so it stays blocked.
            Assert.Equal(new[] { true, true, true, false }, Teleportable(inventory));
        }

        [Fact]
        public void BeatenBossesAddRowsAndCarryWeight()
        {
            InventoryGui gui = Spawn<InventoryGui>();
            gui.GetComponent<Animator>().SetBool("visible", true);
            Player player = SpawnPlayer("defeated_eikthyr", "defeated_gdking");
            Frames(2);
            // Two keys add two rows to the base four, giving 6, and the tombstone container and
            // the saved height follow.
            Assert.Equal(new[] { 6, 6, 6 }, new[] { player.GetInventory().m_height, player.m_tombstone.GetComponent<Container>().m_height, savedInventoryHeight.Value });
            // The 300 base, as the other player shows, plus 2 keys times 50 per boss gives 400.
            Assert.Equal(400f, player.m_maxCarryWeight);
            Assert.Equal(-0.5f, gui.m_player.Find("Bkg").GetComponent<RectTransform>().anchorMin.y);
        }

        [Fact]
        public void OnlyTheLocalPlayerIsResizedAndTheSavedHeightIsAFloorAtAwake()
        {
            Player local = SpawnPlayer("defeated_eikthyr");
            Player other = Spawn<Player>();
            Frames(2);
            // Only the local player gains a row from its one key; the other keeps 4 rows.
            Assert.Equal(new[] { 5, 4 }, new[] { local.GetInventory().m_height, other.GetInventory().m_height });
            // The other player keeps the 300 base weight, and the count comes from the local
            // player's single key.
            Assert.Equal(new[] { 300f, 1 }, new[] { other.m_maxCarryWeight, countForsakenAddInventoryRowList });

            savedInventoryHeight.Value = 9;
            Player next = Spawn<Player>();
            Frames(1);
            // A saved height of 9 exceeds what one key gives, so a new player starts at 9, while
            // the already-sized local player keeps 5.
            Assert.Equal(new[] { 9, 9, 5 }, new[] { next.GetInventory().m_height, next.m_tombstone.GetComponent<Container>().m_height, local.GetInventory().m_height });
        }

        [Fact]
        public void WithTheOtherInventoryPlugInTheRowsStayAndTheWeightIsSet()
        {
            // Makes the plug-in's once-only check of the loaded plug-ins again.
            DynamicMethod check = new DynamicMethod("Check", null, Type.EmptyTypes, typeof(InventoryUpdate), true);
            // Re-runs the static constructor, which the runtime would otherwise run only once,
            // with access checks skipped.
            check.GetILGenerator().Emit(OpCodes.Call, typeof(InventoryUpdate).TypeInitializer);
            check.GetILGenerator().Emit(OpCodes.Ret);
            // Registers a plug-in under the other inventory plug-in's name before the check runs
            // again.
            Chainloader.PluginInfos["other"] = new PluginInfo { Metadata = new BepInPlugin("other", "AzuExtendedPlayerInventory", "1.0.0") };
            check.Invoke(null, null);
            Player player = SpawnPlayer("defeated_eikthyr", "defeated_gdking");
            Frames(2);
            Chainloader.PluginInfos.Remove("other");
            // Removed and checked again before asserting, so later tests resize rows as usual.
            check.Invoke(null, null);
            // Rows stay at 4 despite two keys, but the carry weight still rises to 400.
            Assert.Equal(4, player.GetInventory().m_height);
            Assert.Equal(400f, player.m_maxCarryWeight);
        }

        [Fact]
        public void AfterAResizeTheGridIsRepaired()
        {
            Player player = SpawnPlayer("defeated_eikthyr");
            Inventory inventory = player.GetInventory();
            ItemDrop.ItemData empty = Put(inventory, "$item_wood", 0, 0, 0);
            ItemDrop.ItemData outside = Put(inventory, "$item_stone", 0, 5);
            ItemDrop.ItemData first = Put(inventory, "$item_resin", 1, 0);
            ItemDrop.ItemData taken = Put(inventory, "$item_flint", 1, 0);
            Frames(2);
            Assert.DoesNotContain(empty, inventory.m_inventory);
            // The empty item is removed, freeing (0, 0). The stone at row 5, outside five rows,
            // moves there, and the flint sharing (1, 0) with the resin goes to the next free cell,
            // (2, 0).
            Assert.Equal(new[] { new Vector2i(0, 0), new Vector2i(1, 0), new Vector2i(2, 0) }, new[] { outside.m_gridPos, first.m_gridPos, taken.m_gridPos });

            // With no free cell left, the item is dropped.
            for (int i = 3; i < 6 * 8; i++)
            {
                // Fills grid cells 3 to 47, so with six rows of eight every cell holds an item.
                Put(inventory, "$item_wood", i % 8, i / 8);
            }
            // Row 6 lies outside even the six rows that gdking gives, and no cell is free for it.
            ItemDrop.ItemData extra = Put(inventory, "$item_stone", 0, 6);
            player.AddUniqueKey("defeated_gdking");
            Frames(2);
            Assert.Equal(48, inventory.m_inventory.Count);
            Assert.Equal(new[] { extra }, player.m_droppedItems);
        }

        [Fact]
        public void TheChestWindowIsDraggedByItsBackground()
        {
            InventoryGui gui = OpenChest(0.2f, 0.3f);
            Mouse(520, 700, s_dragKeys);
            // A move of 96 by 54 pixels while holding the keys shifts both anchors by 0.05.
            Mouse(616, 754, s_dragKeys);
            Frames(1);
            Assert.Equal(0.25f, chestInventoryX.Value, 4);
            Assert.Equal(0.35f, chestInventoryY.Value, 4);
            // The saved anchors are applied to the window's upper anchor.
            Assert.Equal(new Vector2(chestInventoryX.Value, chestInventoryY.Value), gui.m_container.anchorMax);
        }

        [Fact]
        public void ChestRules()
        {
            // Unset anchors take the window's own.
            InventoryGui gui = OpenChest(-1, -1);
            Frames(1);
            // Anchors of -1 are replaced by the window's own anchor of 0.5.
            Assert.Equal(new[] { 0.5f, 0.5f }, new[] { chestInventoryX.Value, chestInventoryY.Value });

            // Over the grid, without the keys or while closed, it stays.
            Mouse(600, 400, s_dragKeys);
            Mouse(696, 454, s_dragKeys);
            Mouse(520, 700);
            Mouse(616, 754);
            gui.m_container.gameObject.SetActive(false);
            // A closed window ignores the drag, even with both keys held.
            Mouse(520, 700, s_dragKeys);
            Mouse(900, 900, s_dragKeys);
            gui.m_container.gameObject.SetActive(true);
            // Reopening with the keys released must not jump the window to the last mouse
            // position.
            Mouse(900, 900);
            Assert.Equal(new Vector2(0.5f, 0.5f), gui.m_container.anchorMin);
        }

        [Fact]
        public void ThePanelOpensAtTheSavedAnchorAndSavesItWhenTheDragEnds()
        {
            UIAnchor.Value = new Vector2(5, 5);
            DragControl panel = Spawn<DragControl>();
            PointerEventData drag = new PointerEventData(EventSystem.current) { delta = new Vector2(30, -20) };
            // Each drag adds the pointer delta to the position restored from the saved anchor: (5,
            // 5) plus (30, -20) gives (35, -15).
            MonoBehaviour.RunFrame(() => panel.OnDrag(drag));
            Assert.Equal(new Vector2(35, -15), panel.transform.anchoredPosition);
            // The setting is not written during the drag itself.
            Assert.Equal(new Vector2(5, 5), UIAnchor.Value);
            MonoBehaviour.RunFrame(() => panel.OnEndDrag(drag));
            // Only the end of the drag writes the new position to the setting.
            Assert.Equal(new Vector2(35, -15), UIAnchor.Value);
        }
    }
}
