/*
 * Makes boss-biome materials teleportable once the matching boss is defeated, by setting the
 * teleportable flag in each item's shared data whenever Inventory.IsTeleportable runs. It reads
 * the defeat flags that CheckKeys.PlayerPatch refreshes from the local player's unique keys. It
 * reads the item-name lists and the on/off setting from BetterProgressionPlugin. All work sits
 * behind the Elder flag, so the swamp, mountain and plains passes run only when it is set, each
 * with its own loop over the inventory. The postfix leaves the returned value alone, so a changed
 * flag affects the next teleport check, not the current one.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace BetterProgression
{
    public class BossPortal
    {
        /// <summary>
        /// The empty Type array selects the parameterless IsTeleportable overload for Harmony.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.IsTeleportable), new Type[]{})]
        public static class PortalTweak
        {
            // Harmony runs this after the original method, with __instance bound to the inventory
            // being checked.
            public static void Postfix(Inventory __instance)
            {
                if (__instance == null) return;
                // Nothing changes until the first boss key is held; the later bosses are nested
                // here, so their materials never unlock without it.
                if (CheckKeys.PlayerPatch.checkKeyElder)
                {
                    // This Black Forest pass is the only one that reacts to the Off setting,
                    // clearing the flag that an earlier On pass set.
                    foreach (ItemDrop.ItemData itemData in __instance.m_inventory)
                    {
                        // Example: with the setting On, an item named in blackforestList that is
                        // not yet teleportable is switched on and logged once. The next call finds
                        // it already true and logs nothing.
                        if (BetterProgressionPlugin.blackforestList.Contains(itemData.m_shared.m_name) && !itemData.m_shared.m_teleportable && BetterProgressionPlugin.toggleTeleportFeature.Value == BetterProgressionPlugin.Toggle.On)
                        {
                            itemData.m_shared.m_teleportable = true;
                            BetterProgressionPlugin.BetterProgressionLogger.LogInfo("Global key found. " + itemData.m_shared.m_name + " can now be teleported.");
                        }
                        else if (BetterProgressionPlugin.blackforestList.Contains(itemData.m_shared.m_name) && itemData.m_shared.m_teleportable && BetterProgressionPlugin.toggleTeleportFeature.Value == BetterProgressionPlugin.Toggle.Off)
                        {
                            // With the setting Off, only items still marked teleportable are
                            // reset, so turning the option off in config takes effect on the next
                            // teleport check.
                            itemData.m_shared.m_teleportable = false;
                            BetterProgressionPlugin.BetterProgressionLogger.LogInfo("Feature disabled. You can no longer teleport: " + itemData.m_shared.m_name);
                        }
                    }
                    // Each later biome needs both its own boss key and the setting On. With the
                    // setting Off these loops are skipped and their items keep whatever flag they
                    // already have.
                    if (CheckKeys.PlayerPatch.checkKeyBonemass && BetterProgressionPlugin.toggleTeleportFeature.Value == BetterProgressionPlugin.Toggle.On)
                    {
                        foreach (ItemDrop.ItemData itemData in __instance.m_inventory)
                        {
                            // Swamp materials unlock after Bonemass, matched by the item's shared
                            // name against swampList.
                            if (BetterProgressionPlugin.swampList.Contains(itemData.m_shared.m_name) && !itemData.m_shared.m_teleportable)
                            {
                                itemData.m_shared.m_teleportable = true;
                                BetterProgressionPlugin.BetterProgressionLogger.LogInfo("Global key found. " + itemData.m_shared.m_name + " can now be teleported.");
                            }
                            else if (BetterProgressionPlugin.swampList.Contains(itemData.m_shared.m_name) && !itemData.m_shared.m_teleportable && BetterProgressionPlugin.toggleTeleportFeature.Value == BetterProgressionPlugin.Toggle.On)
                            {
                                itemData.m_shared.m_teleportable = true;
                                BetterProgressionPlugin.BetterProgressionLogger.LogInfo("Feature disabled. You can no longer teleport: " + itemData.m_shared.m_name);
                            }
                        }
                    }
                    // Moder unlocks the mountain list in the same way.
                    if (CheckKeys.PlayerPatch.checkKeyModer && BetterProgressionPlugin.toggleTeleportFeature.Value == BetterProgressionPlugin.Toggle.On)
                    {
                        foreach (ItemDrop.ItemData itemData in __instance.m_inventory)
                        {
                            if (BetterProgressionPlugin.mountainsList.Contains(itemData.m_shared.m_name) && !itemData.m_shared.m_teleportable)
                            {
                                itemData.m_shared.m_teleportable = true;
                                BetterProgressionPlugin.BetterProgressionLogger.LogInfo("Global key found. " + itemData.m_shared.m_name + " can now be teleported.");
                            }
                            else if (BetterProgressionPlugin.mountainsList.Contains(itemData.m_shared.m_name) && !itemData.m_shared.m_teleportable && BetterProgressionPlugin.toggleTeleportFeature.Value == BetterProgressionPlugin.Toggle.On)
                            {
                                itemData.m_shared.m_teleportable = true;
                                BetterProgressionPlugin.BetterProgressionLogger.LogInfo("Feature disabled. You can no longer teleport: " + itemData.m_shared.m_name);
                            }
                        }
                    }
                    // Yagluth unlocks the plains list; the Queen flag is not read in this file.
                    if (CheckKeys.PlayerPatch.checkKeyYagluth && BetterProgressionPlugin.toggleTeleportFeature.Value == BetterProgressionPlugin.Toggle.On)
                    {
                        foreach (ItemDrop.ItemData itemData in __instance.m_inventory)
                        {
                            if (BetterProgressionPlugin.plainsList.Contains(itemData.m_shared.m_name) && !itemData.m_shared.m_teleportable)
                            {
                                itemData.m_shared.m_teleportable = true;
                                BetterProgressionPlugin.BetterProgressionLogger.LogInfo("Global key found. " + itemData.m_shared.m_name + " can now be teleported.");
                            }
                            else if (BetterProgressionPlugin.plainsList.Contains(itemData.m_shared.m_name) && !itemData.m_shared.m_teleportable && BetterProgressionPlugin.toggleTeleportFeature.Value == BetterProgressionPlugin.Toggle.On)
                            {
                                itemData.m_shared.m_teleportable = true;
                                BetterProgressionPlugin.BetterProgressionLogger.LogInfo("Feature disabled. You can no longer teleport: " + itemData.m_shared.m_name);
                            }
                        }
                    }
                }
            }
        }
    }
}
