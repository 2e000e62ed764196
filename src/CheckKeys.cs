/*
 * Takes a snapshot of the boss-defeat keys the local player holds and turns it into static flags
 * and counts that the portal and inventory patches read. The snapshot is taken at Player.Awake and
 * again before each Player.Update. Each time, UniqueKeys is assigned first because UpdateCheckKeys
 * reads it directly.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace BetterProgression
{
    public class CheckKeys
    {
        public static class PlayerPatch
        {
            /// <summary>
            /// Null until the first Awake prefix runs; until then readers see the default false
            /// flags and zero counts.
            /// </summary>
            public static List<string> UniqueKeys;
            public static bool checkKeyElder;
            public static bool checkKeyBonemass;
            public static bool checkKeyModer;
            public static bool checkKeyYagluth;
            public static bool checkKeyQueen;
            /// <summary>
            /// Number of keys from the plugin's carry-weight list that the player holds; e.g. a
            /// list of three keys with two defeated gives 2.
            /// </summary>
            public static int countForsakenCarryWeightList;
            public static int countForsakenAddInventoryRowList;

            private static void UpdateCheckKeys()
            {
                checkKeyElder = UniqueKeys.Contains("defeated_gdking");
                checkKeyBonemass = UniqueKeys.Contains("defeated_bonemass");
                checkKeyModer = UniqueKeys.Contains("defeated_dragon");
                checkKeyYagluth = UniqueKeys.Contains("defeated_goblinking");
                checkKeyQueen = UniqueKeys.Contains("defeated_queen");
                // Intersect yields distinct elements, so a key listed twice in a plugin list still
                // counts once.
                countForsakenCarryWeightList = BetterProgressionPlugin.defeatedForsakenCarryWeightList.Intersect(UniqueKeys).Count();
                countForsakenAddInventoryRowList = BetterProgressionPlugin.defeatedForsakenInventoryRowList.Intersect(UniqueKeys).Count();
            }

            [HarmonyPatch(typeof(Player), nameof(Player.Awake))]
            public static class PlayerAwakePatch
            {
                public static void Prefix(Player __instance)
                {
                    // The local player is not known yet at its own Awake; once it is, others are skipped.
                    if (__instance == null || (Player.m_localPlayer != null && __instance != Player.m_localPlayer)) return;
                    UniqueKeys = __instance.GetUniqueKeys();
                    UpdateCheckKeys();
                }
            }
            [HarmonyPatch(typeof(Player), nameof(Player.Update))]
            public static class PlayerUpdatePatch
            {
                public static void Prefix(Player __instance)
                {
                    // Refreshes the keys every frame, from the local player only.
                    if (__instance == null || __instance != Player.m_localPlayer) return;
                    UniqueKeys = __instance.GetUniqueKeys();
                    UpdateCheckKeys();
                }
            }
        }
    }
}
