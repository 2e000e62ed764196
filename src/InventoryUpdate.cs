/*
 * Adds one inventory row and a configured carry-weight bonus for each defeated key on the plugin's
 * lists, then repairs item positions the resize leaves invalid. The counts come from
 * CheckKeys.PlayerPatch. At Awake the height becomes the larger of the computed and saved values.
 * Each Update of the local player reapplies the height on change, calls GridFix and saves the new
 * height to config. Height changes are skipped when AzuExtendedPlayerInventory is loaded, while
 * carry weight is set either way.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace BetterProgression
{
    public static class InventoryUpdate
    {
        /// <summary>
        /// A static initializer runs once, when the type is first used, so later changes to the
        /// loaded plugins are not seen.
        /// </summary>
        private static bool isAzuEPILoaded = Chainloader.PluginInfos.Values.Any(pluginInfo => pluginInfo.Metadata.Name == "AzuExtendedPlayerInventory");

        /// <summary>
        /// Baselines before bonuses: with 2 row keys the height is 6, and with 3 weight keys and a
        /// value of 50 the carry weight is 3*50+300 = 450.
        /// </summary>
        private const int BaseHeight = 4;
        private const int BaseWeight = 300;

        /// <summary>
        /// Scans for items that overlap an earlier item, lie outside the current width and height,
        /// or have an empty stack. Empty stacks are removed at once, and the rest are moved only
        /// after the scan.
        /// </summary>
        public static void GridFix()
        {
            Inventory inventory = Player.m_localPlayer.GetInventory();
            List<Vector2i> occupiedPositions = new List<Vector2i>();
            List<ItemDrop.ItemData> itemsToMove = new List<ItemDrop.ItemData>();

            if (inventory?.m_inventory != null)
            {
                for (int i = 0; i < inventory.m_inventory.Count; i++)
                {
                    ItemDrop.ItemData itemData = inventory.m_inventory[i];
                    // The first item seen at a position keeps it; later items at the same position
                    // are queued for moving.
                    bool occupied = occupiedPositions.Exists(pos => pos == itemData.m_gridPos);
                    if (occupied ||
                        itemData.m_gridPos.x < 0 || itemData.m_gridPos.x >= inventory.m_width ||
                        itemData.m_gridPos.y < 0 || itemData.m_gridPos.y >= inventory.m_height ||
                        itemData.m_stack < 1)
                    {
                        // Empty stacks leave the inventory and are not queued; the index steps
                        // back so the item after it is checked too.
                        if (itemData.m_stack < 1)
                        {
                            inventory.RemoveItem(itemData);
                            i--;
                            continue;
                        }
                        itemsToMove.Add(itemData);
                    }
                    occupiedPositions.Add(itemData.m_gridPos);
                }
            }

            // Moving after the scan keeps the recorded positions and the indexed loop unaffected
            // by the moves.
            foreach (ItemDrop.ItemData itemData in itemsToMove)
            {
                MoveItem(inventory, itemData);
            }
        }
        
        //This is a required method for GridFix()
        private static void MoveItem(Inventory inventory, ItemDrop.ItemData itemData)
        {
            // If there is room, the item is taken out and added again without a position;
            // otherwise the whole stack is dropped.
            if (inventory.CanAddItem(itemData))
            {
                // This is the same inventory GridFix passes in, read again from the local player.
                Player.m_localPlayer.GetInventory().RemoveItem(itemData);
                inventory.AddItem(itemData);
            }
            else
            {
                Player.m_localPlayer.DropItem(inventory, itemData, itemData.m_stack);
            }
        }

        //This is the script that implements addCarryWeight
	    [HarmonyPatch(typeof(Player), nameof(Player.Awake))]
        private static class PlayerAwakeTweak
        {
            /// <summary>
            /// ___m_inventory is the player's private inventory field, injected by Harmony through
            /// its triple-underscore name.
            /// </summary>
            private static void Prefix(Player __instance, Inventory ___m_inventory)
            {
                if (__instance == null) return;
                int curInventoryHeight = CheckKeys.PlayerPatch.countForsakenAddInventoryRowList + BaseHeight;
                int curCarryWeight = CheckKeys.PlayerPatch.countForsakenCarryWeightList * BetterProgressionPlugin.addCarryWeightValue.Value + BaseWeight;
                
                if (!isAzuEPILoaded)
                {
                    // The larger height wins; e.g. saved 6 and computed 4 gives 6, so rows kept
                    // from the config are not lost here.
                    if (curInventoryHeight > BetterProgressionPlugin.savedInventoryHeight.Value)
                    {
                        // FieldRefAccess writes the height field by reference. The tombstone
                        // container gets the same height so it matches the player's inventory.
                        AccessTools.FieldRefAccess<Inventory, int>(___m_inventory, nameof(Inventory.m_height)) = curInventoryHeight;
                        __instance.m_tombstone.GetComponent<Container>().m_height = curInventoryHeight;
                    }
                    else
                    {
                        AccessTools.FieldRefAccess<Inventory, int>(___m_inventory, nameof(Inventory.m_height)) = BetterProgressionPlugin.savedInventoryHeight.Value;
                        __instance.m_tombstone.GetComponent<Container>().m_height = BetterProgressionPlugin.savedInventoryHeight.Value;
                    }
                }

                if (__instance.m_maxCarryWeight != curCarryWeight)
                {
                    __instance.m_maxCarryWeight = curCarryWeight;
            	}
            }
        }

	    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
        private static class PlayerUpdateTweak
        {
        	private static void Prefix(Player __instance, Inventory ___m_inventory)
        	{
                // Only the local player is resized; other player instances return here.
                if (__instance != Player.m_localPlayer) return;
	        	int curInventoryHeight = CheckKeys.PlayerPatch.countForsakenAddInventoryRowList+ BaseHeight;
	        	int curCarryWeight = CheckKeys.PlayerPatch.countForsakenCarryWeightList * BetterProgressionPlugin.addCarryWeightValue.Value + BaseWeight;

                if (!isAzuEPILoaded)
                {
                    // Acting only on a change means the grid repair and the config write happen
                    // once per change, not every frame.
                    if (__instance.m_inventory.m_height != curInventoryHeight)
                    {
                        AccessTools.FieldRefAccess<Inventory, int>(___m_inventory, nameof(Inventory.m_height)) = curInventoryHeight;
                        __instance.m_tombstone.GetComponent<Container>().m_height = curInventoryHeight;
                        ___m_inventory.Changed();
                        // GridFix runs after the new height is set, so items left outside a shrunk
                        // grid are moved or dropped.
                        GridFix();

                        // The saved height follows the current height both up and down, so the
                        // next Awake starts from it.
                        if (curInventoryHeight != BetterProgressionPlugin.savedInventoryHeight.Value)
                        {
                            BetterProgressionPlugin.savedInventoryHeight.Value = curInventoryHeight;
                        }
                    }
                }
            
                if (__instance.m_maxCarryWeight != curCarryWeight)
                {
                    __instance.m_maxCarryWeight = curCarryWeight;
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
        private static class InventoryGui_Update_Patch
        {
            private static void Postfix(InventoryGui __instance, Animator ___m_animator)
            {
                int additionalInventorySlotForsaken = CheckKeys.PlayerPatch.countForsakenAddInventoryRowList;
                
                if (___m_animator.GetBool("visible"))
                {
            		// Each extra row lowers the background's bottom anchor by a quarter of its
            		// parent's height, e.g. 2 rows give anchorMin.y = -0.5. This is applied only
            		// while the GUI animator reports visible.
            		__instance.m_player.Find("Bkg").GetComponent<RectTransform>().anchorMin = new Vector2(0, additionalInventorySlotForsaken * -0.25f);
                }
        	}
        }
    }
}
