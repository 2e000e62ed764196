/*
 * Lets the player drag the chest panel of the inventory GUI by holding the configured keys over
 * its background, outside the item grid. The position is kept in chestInventoryX/Y as screen
 * fractions. Each InventoryGui.Update postfix applies the stored anchor, then adds the mouse
 * movement since the previous frame. lastMousePos carries between frames and is reset while the
 * panel is hidden.
 */
using HarmonyLib;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine;
using System.Collections.Generic;

namespace BetterProgression;

internal class MoveableChestInventory
{
    private static Vector3 lastMousePos;

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    private static class MoveableChestInventoryGuiUpdatePatch
    {
        private static void Postfix(InventoryGui __instance)
        {
            Vector3 mousePos = Input.mousePosition;
            if (!__instance.m_container.gameObject.activeSelf)
            {
                lastMousePos = mousePos;
                return;
            }

            // A negative setting means no position is stored yet, so the panel's current anchor is
            // taken as the start.
            if (BetterProgressionPlugin.chestInventoryX.Value < 0.0F) BetterProgressionPlugin.chestInventoryX.Value = __instance.m_container.anchorMin.x;
            if (BetterProgressionPlugin.chestInventoryY.Value < 0.0F) BetterProgressionPlugin.chestInventoryY.Value = __instance.m_container.anchorMin.y;
            // Min and max are set to the same point, so the panel keeps its size and only moves.
            __instance.m_container.anchorMin = new Vector2(BetterProgressionPlugin.chestInventoryX.Value, BetterProgressionPlugin.chestInventoryY.Value);
            __instance.m_container.anchorMax = new Vector2(BetterProgressionPlugin.chestInventoryX.Value, BetterProgressionPlugin.chestInventoryY.Value);

            // Zero counts as no previous position; taking the current one makes the first delta
            // zero.
            if (lastMousePos == Vector3.zero) lastMousePos = mousePos;
            PointerEventData mouseWithPos = new(EventSystem.current)
            {
	            position = lastMousePos,
            };

            // Dragging is ignored while the pointer is over the grid, leaving item handling there
            // untouched.
            if (!RectTransformUtility.RectangleContainsScreenPoint(__instance.m_containerGrid.m_gridRoot, Input.mousePosition))
            {
                if (BetterProgressionPlugin.chestDragKeys.Value.IsPressed())
                {
                    List<RaycastResult> guiRaycastResults = new();
                    // The hit test uses last frame's position, where the pointer was before this
                    // frame's movement.
                    EventSystem.current.RaycastAll(mouseWithPos, guiRaycastResults);
                    foreach (RaycastResult raycastResult in guiRaycastResults.Where(result => result.gameObject.layer == LayerMask.NameToLayer("UI") && result.gameObject.name == "Bkg" && result.gameObject.transform.parent.name == "Container"))
                    {
                        // Pixel movement divided by screen size gives anchor units: 96 pixels
                        // right on a 1920-wide screen adds 0.05. Each matching hit adds the delta
                        // again.
                        BetterProgressionPlugin.chestInventoryX.Value += (mousePos.x - lastMousePos.x)/Screen.width;
                        BetterProgressionPlugin.chestInventoryY.Value += (mousePos.y - lastMousePos.y)/Screen.height;
                    }
                }
            }

            lastMousePos = mousePos;
        }
    }
}
