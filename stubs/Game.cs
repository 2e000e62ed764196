// Stand-in for the game's own classes (global namespace, as the game has them): called members only.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public override bool Equals(object other) => other is Vector2i v && v == this;
    public override int GetHashCode() => (x, y).GetHashCode();
}

public class ItemDrop
{
    // The game's items that may not pass a portal; every other item may.
    private static readonly string[] s_notTeleportable =
    {
        "$item_copperore", "$item_copper", "$item_tinore", "$item_tin", "$item_bronze", "$item_copperscrap",
        "$item_ironscrap", "$item_iron", "$item_ironore", "$item_silverore", "$item_silver", "$item_dragonegg",
        "$item_blackmetalscrap", "$item_blackmetal", "$item_flametalore", "$item_flametal"
    };
    private static readonly Dictionary<string, ItemData.SharedData> s_shared = new Dictionary<string, ItemData.SharedData>();

    public class ItemData
    {
        public SharedData m_shared;
        public int m_stack;
        public Vector2i m_gridPos;

        // Items of one name share one shared data, as the items made from one prefab do.
        public ItemData(string name, int stack)
        {
            if (!s_shared.TryGetValue(name, out m_shared))
            {
                s_shared[name] = m_shared = new SharedData { m_name = name, m_teleportable = !s_notTeleportable.Contains(name) };
            }
            m_stack = stack;
        }

        public class SharedData
        {
            public string m_name;
            public bool m_teleportable;
        }
    }
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    // 8 x 4, as the game has it before the player's Awake.
    public int m_width = 8;
    public int m_height = 4;

    // Puts the item in the first free cell, row by row from the top.
    public bool AddItem(ItemDrop.ItemData item)
    {
        Vector2i cell = FindEmptySlot();
        if (cell.x < 0) return false;
        item.m_gridPos = cell;
        m_inventory.Add(item);
        return true;
    }

    public bool CanAddItem(ItemDrop.ItemData item) => FindEmptySlot().x >= 0;

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    // The game recounts the weight and redraws the screen here; nothing in the stand-in listens.
    public void Changed()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsTeleportable() => m_inventory.All(item => item.m_shared.m_teleportable);

    private Vector2i FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                Vector2i cell = new Vector2i(x, y);
                if (!m_inventory.Any(item => item.m_gridPos == cell)) return cell;
            }
        }
        return new Vector2i(-1, -1);
    }
}

public class Container : MonoBehaviour
{
    public int m_height = 4;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public Inventory m_inventory = new Inventory();
    public GameObject m_tombstone = new GameObject("Player_tombstone", typeof(Container));
    public float m_maxCarryWeight = 300f;
    // What the player dropped into the world.
    public List<ItemDrop.ItemData> m_droppedItems = new List<ItemDrop.ItemData>();
    private readonly HashSet<string> m_uniques = new HashSet<string>();

    public void Awake()
    {
    }

    public void Update()
    {
    }

    public Inventory GetInventory() => m_inventory;

    public void AddUniqueKey(string name)
    {
        m_uniques.Add(name);
    }

    public List<string> GetUniqueKeys() => m_uniques.ToList();

    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (!inventory.RemoveItem(item)) return false;
        m_droppedItems.Add(item);
        return true;
    }
}

public class InventoryGrid : MonoBehaviour
{
    public RectTransform m_gridRoot;
}

// The player's panel with its background, and the chest window (closed at first) with its
// background and item grid at the screen rectangles that the README names.
public class InventoryGui : MonoBehaviour
{
    public RectTransform m_player;
    public RectTransform m_container;
    public InventoryGrid m_containerGrid;
    private Animator m_animator;

    public void Awake()
    {
        m_animator = gameObject.AddComponent<Animator>();
        m_player = Child(transform, "Player");
        Child(m_player, "Bkg");
        m_container = Child(transform, "Container");
        m_container.anchorMin = m_container.anchorMax = new Vector2(0.5f, 0.5f);
        m_container.gameObject.SetActive(false);
        RectTransform background = Child(m_container, "Bkg");
        background.gameObject.layer = LayerMask.NameToLayer("UI");
        background.screenRect = new Rect { x = 500, y = 300, width = 900, height = 500 };
        m_containerGrid = Child(m_container, "Grid").gameObject.AddComponent<InventoryGrid>();
        m_containerGrid.m_gridRoot = m_containerGrid.transform;
        m_containerGrid.m_gridRoot.screenRect = new Rect { x = 550, y = 350, width = 800, height = 300 };
    }

    public void Update()
    {
    }

    private static RectTransform Child(Transform parent, string name)
    {
        RectTransform child = new GameObject(name).transform;
        child.SetParent(parent);
        return child;
    }
}
