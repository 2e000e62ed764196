// The host's part: loads the plug-in as the loader does, spawns the game's objects on the
// stand-ins, then runs the commands read from standard input, one a line.
using System;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using BetterProgression;
using UnityEngine;
using UnityEngine.EventSystems;
using static BetterProgression.BetterProgressionPlugin;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// The local player whose inventory, tombstone and dropped items the commands read and
        /// change.
        /// </summary>
        private static Player player;
        private static InventoryGui gui;
        /// <summary>
        /// Transform of the object carrying DragControl; the drag command calls its handler
        /// interfaces directly.
        /// </summary>
        private static RectTransform panel;

        public static void Main()
        {
            // Makes float.Parse and the printed numbers use a dot whatever the machine's locale,
            // so "mouse 10.5 20" reads the same everywhere.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Creates the plug-in first, so its Awake runs before the player and the GUI exist;
            // its Start and Update wait for the first frame or drag command.
            Chainloader.Start(typeof(BetterProgressionPlugin).Assembly);
            // Its Awake sets EventSystem.current, which the drag command passes to the pointer
            // event.
            new GameObject("EventSystem", typeof(EventSystem));
            // Also sets the static local player, so code that looks it up finds this one.
            player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            // The Animator is the one InventoryGui's Awake added, so GetComponent finds it here.
            gui.GetComponent<Animator>().SetBool("visible", true);
            panel = new GameObject("Panel", typeof(DragControl)).transform;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    // Empty entries are dropped, so extra spaces make no words; a blank line gives
                    // no words, falls to default and prints the usage.
                    Console.WriteLine(Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    // Reached only for input errors: a missing word throws
                    // IndexOutOfRangeException, a bad number FormatException or OverflowException,
                    // an unknown key name ArgumentException; any other exception ends the program.
                    Console.WriteLine("commands: key NAME | item NAME X Y STACK | frame | portal | chest open|close | mouse X Y [KEY...] | drag DX DY | show");
                }
            }
        }

        private static string Run(string[] words)
        {
            Inventory inventory = player.GetInventory();
            switch (words.FirstOrDefault())
            {
                case "key":
                    // The key goes into a set, so giving it twice keeps one copy.
                    player.AddUniqueKey(words[1]);
                    break;
                // Words are NAME X Y STACK: "item wood 9 0 5" puts a stack of five at column 9,
                // row 0, past the last column of an eight-wide grid.
                case "item":
                    // At the cell as given, as a saved inventory is loaded, even off the grid.
                    inventory.m_inventory.Add(new ItemDrop.ItemData(words[1], int.Parse(words[4])) { m_gridPos = new Vector2i(int.Parse(words[2]), int.Parse(words[3])) });
                    break;
                case "frame":
                    // Runs Start on behaviours not yet started, then Update on every active one.
                    MonoBehaviour.RunFrame();
                    break;
                case "portal":
                    return "portal: " + (inventory.IsTeleportable() ? "yes" : "no");
                // A second word other than open or close fails the guard and reaches default; with
                // no second word, words[1] throws; both print the usage.
                case "chest" when words[1] == "open" || words[1] == "close":
                    // Activating the window makes its background and grid active in hierarchy too,
                    // since they are its children.
                    gui.m_container.gameObject.SetActive(words[1] == "open");
                    break;
                case "mouse":
                    // The stub's Vector3 has no z, so two numbers set the whole position.
                    Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]));
                    // Clearing first makes each mouse command replace the held keys: "mouse 0 0"
                    // releases all; names must match KeyCode exactly, such as LeftControl or
                    // Mouse0.
                    Input.heldKeys.Clear();
                    Input.heldKeys.UnionWith(words.Skip(3).Select(Enum.Parse<KeyCode>));
                    break;
                case "drag":
                    // One frame in which the event system sends the panel a drag and its end.
                    PointerEventData drag = new PointerEventData(EventSystem.current) { delta = new Vector2(float.Parse(words[1]), float.Parse(words[2])) };
                    // The handler calls run between Start and Update of the same frame.
                    MonoBehaviour.RunFrame(() =>
                    {
                        panel.GetComponent<IDragHandler>().OnDrag(drag);
                        panel.GetComponent<IEndDragHandler>().OnEndDrag(drag);
                    });
                    break;
                case "show":
                    // Builds a multi-line report: grid size, every item and dropped item, the
                    // anchors of the player background and chest window, and the plug-in's config
                    // values beside them.
                    return $"inventory {inventory.m_width} x {inventory.m_height}, tombstone rows {player.m_tombstone.GetComponent<Container>().m_height}, carry weight {player.m_maxCarryWeight}\n"
                        + string.Concat(inventory.m_inventory.Select(item => $"item {item.m_shared.m_name} at {item.m_gridPos.x},{item.m_gridPos.y} stack {item.m_stack} teleportable {item.m_shared.m_teleportable}\n"))
                        + string.Concat(player.m_droppedItems.Select(item => $"dropped {item.m_shared.m_name} stack {item.m_stack}\n"))
                        + $"background anchor {gui.m_player.Find("Bkg").GetComponent<RectTransform>().anchorMin}\n"
                        + $"chest anchors {gui.m_container.anchorMin}, config ({chestInventoryX.Value}, {chestInventoryY.Value})\n"
                        + $"panel {panel.anchoredPosition}, config {UIAnchor.Value}";
                default:
                    throw new FormatException();
            }
            // Commands that change state echo their words back.
            return "ok: " + string.Join(" ", words);
        }
    }
}
