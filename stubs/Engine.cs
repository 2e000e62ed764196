// Stand-in for the Unity engine: called members only. No renderer: each RectTransform carries a
// plain screen rectangle that the pointer is tested against.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => FormattableString.Invariant($"({x}, {y})");
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public static readonly Vector3 zero = new Vector3(0, 0);

        public Vector3(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && v == this;
        public override int GetHashCode() => (x, y).GetHashCode();
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public enum KeyCode
    {
        LeftControl,
        Mouse0
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    // What the host sets: the pointer's position and the keys held down.
    public static class Input
    {
        /// <summary>
        /// A settable field in this stub; in Unity, Input.mousePosition is read-only and comes from
        /// the device.
        /// </summary>
        public static Vector3 mousePosition;
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, which returns the current window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public struct LayerMask
    {
        private static readonly string[] s_builtinLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_builtinLayers, layerName);
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => rect.screenRect.Contains(screenPoint);
    }

    public class GameObject
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        public string name;
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public RectTransform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object gets a RectTransform here, whereas Unity gives a new GameObject a plain
            // Transform.
            transform = (RectTransform)AddComponent(typeof(RectTransform));
            s_all.Add(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Creates the component and calls its Awake by name, as the engine does.
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            m_components.Add(component);
            // Awake runs here even on an inactive object, unlike Unity, which delays Awake until
            // the object first becomes active.
            MonoBehaviour.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : class => m_components.OfType<T>().FirstOrDefault();
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public RectTransform transform => gameObject.transform;
        public string name => gameObject.name;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        private readonly List<Transform> m_children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            // The child stays in its old parent's list here, unlike Unity, which moves it.
            parent = newParent;
            newParent.m_children.Add(this);
        }

        /// <summary>
        /// Only direct children are matched by name; Unity's Find also accepts paths such as "A/B".
        /// </summary>
        public Transform Find(string childName) => m_children.Find(child => child.name == childName);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 anchoredPosition;
        // Where the object lies on the screen, in pixels from the bottom left.
        public Rect screenRect;
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

        public bool GetBool(string name) => m_bools.TryGetValue(name, out bool value) && value;

        public void SetBool(string name, bool value)
        {
            m_bools[name] = value;
        }
    }

    public class MonoBehaviour : Component
    {
        private bool m_started;

        // One frame: Start once for each new behaviour, then the host's events, then Update.
        public static void RunFrame(Action events = null)
        {
            List<MonoBehaviour> active = GameObject.s_all.Where(go => go.activeInHierarchy).SelectMany(go => go.m_components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in active.Where(behaviour => !behaviour.m_started))
            {
                behaviour.m_started = true;
                Call(behaviour, "Start");
            }
            events?.Invoke();
            foreach (MonoBehaviour behaviour in active)
            {
                Call(behaviour, "Update");
            }
        }

        internal static void Call(Component component, string method)
        {
            component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(component, null);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 position;
        public Vector2 delta;

        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        private void Awake()
        {
            current = this;
        }

        // Every active object whose screen rectangle holds the pointer.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Hits come in creation order, unsorted, unlike Unity, which sorts them so the topmost
            // object comes first.
            foreach (GameObject go in GameObject.s_all.Where(go => go.activeInHierarchy && go.transform.screenRect.Contains(eventData.position)))
            {
                raycastResults.Add(new RaycastResult { gameObject = go });
            }
        }
    }
}
