// Stand-in for the game's Unity engine (core, UI canvas, legacy input and IMGUI): only the members that Save Slot
// Names and the host example call, as plain managed objects. Nothing is rendered: the host sets the screen, the
// clock, the keys and the GUI events, and GUI records what each repaint pass draws. A RectTransform holds its
// rectangle in world space; on an overlay canvas that is screen pixels from the bottom left.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Object
    {
        private static readonly Dictionary<IntPtr, Object> Natives = new Dictionary<IntPtr, Object>();
        private static long _last;

        public Object() { Pointer = new IntPtr(++_last); Natives[Pointer] = this; }

        /// <summary>
        /// A proxy of a native object, as Il2CppInterop makes one: it reads the native object's fields.
        /// </summary>
        public Object(IntPtr pointer)
        {
            Object native = Natives[pointer];
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(native));
            }
        }

        public IntPtr Pointer { get; private set; }

        public static Object FromPointer(IntPtr pointer) { return Natives[pointer]; }

        /// <summary>
        /// The objects of that type or a subtype, but components whose game object is inactive.
        /// </summary>
        public static Il2CppArrayBase<Object> FindObjectsOfType(Il2CppSystem.Type type)
        {
            return new Il2CppArrayBase<Object>(Natives.Values
                .Where(o => type.SystemType.IsInstanceOfType(o) && !(o is Component c && !c.gameObject.activeInHierarchy)).ToArray());
        }

        /// <summary>
        /// Forgets every object, as when the game starts anew.
        /// </summary>
        public static void DestroyAll() { Natives.Clear(); }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject() { AddComponent<RectTransform>(); }

        public Transform transform { get { return (Transform)_components[0]; } }

        public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value) { _active = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            _components.Add(c);
            return c;
        }

        internal T Find<T>() where T : Component { return _components.OfType<T>().FirstOrDefault(); }
    }

    public class Component : Object
    {
        public Component() { }

        public Component(IntPtr pointer) : base(pointer) { }

        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component { return gameObject.Find<T>(); }

        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }
    }

    public class MonoBehaviour : Component
    {
        public MonoBehaviour() { }

        public MonoBehaviour(IntPtr pointer) : base(pointer) { }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform value)
        {
            parent?._children.Remove(this);
            parent = value;
            value?._children.Add(this);
        }

        public int GetSiblingIndex() { return parent == null ? 0 : parent._children.IndexOf(this); }
    }

    public class RectTransform : Transform
    {
        public Rect worldRect;

        /// <summary>
        /// Bottom left, top left, top right, bottom right.
        /// </summary>
        public void GetWorldCorners(Il2CppStructArray<Vector3> fourCornersArray)
        {
            Rect r = worldRect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.y, 0f);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public Camera worldCamera;

        /// <summary>
        /// The outermost canvas above this one, or this one.
        /// </summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) root = t.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }

    /// <summary>
    /// An orthographic camera at a world position, seeing orthographicSize world units above and below it.
    /// </summary>
    public class Camera : Component
    {
        public Vector3 position;
        public float orthographicSize = 5f;

        public static Camera main { get { return Object.FindObjectsOfType(Il2CppType.Of<Camera>()).FirstOrDefault() as Camera; } }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float scale = Screen.height / (2f * orthographicSize);
            return new Vector3((p.x - position.x) * scale + Screen.width / 2f, (p.y - position.y) * scale + Screen.height / 2f, p.z - position.z);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
        public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }

        public bool Contains(Vector2 point) { return point.x >= x && point.x < xMax && point.y >= y && point.y < yMax; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Time
    {
        public static float unscaledTime { get; set; }
        public static float unscaledDeltaTime { get; set; }
    }

    public enum KeyCode { None, Backspace, Return, KeypadEnter, F8 }

    public static class Input
    {
        /// <summary>
        /// The keys pressed down in this frame, set by the host.
        /// </summary>
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }
    }

    public enum TextAnchor { MiddleLeft }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; }

        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle textField = new GUIStyle();
        public GUIStyle label = new GUIStyle();
    }

    public enum EventType { MouseDown, KeyDown, Repaint, Used }

    public class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 mousePosition { get; set; }

        public void Use() { type = EventType.Used; }
    }

    /// <summary>
    /// A control drawn in the last repaint pass.
    /// </summary>
    public record DrawnControl(string Kind, Rect Rect, string Text, Color Color);

    public static class GUI
    {
        private static string _nextName, _focused;

        public static readonly List<DrawnControl> Drawn = new List<DrawnControl>();

        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void SetNextControlName(string name) { _nextName = name; }

        public static string GetNameOfFocusedControl() { return _focused ?? ""; }

        public static void FocusControl(string name) { _focused = name; }

        /// <summary>
        /// A click inside takes the keyboard focus and a click outside lets it go; keys edit the focused field.
        /// </summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            string name = _nextName;
            Event e = Event.current;
            _nextName = null;
            if (e.type == EventType.MouseDown)
            {
                if (position.Contains(e.mousePosition)) { _focused = name; e.Use(); }
                else if (_focused == name) _focused = null;
            }
            else if (e.type == EventType.KeyDown && name != null && _focused == name)
            {
                if (e.keyCode == KeyCode.Backspace && text.Length > 0) text = text.Substring(0, text.Length - 1);
                else if (e.character != '\0' && text.Length < maxLength) text += e.character;
                e.Use();
            }
            else if (e.type == EventType.Repaint) Drawn.Add(new DrawnControl("box", position, text, color));
            return text;
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (Event.current.type == EventType.Repaint) Drawn.Add(new DrawnControl("label", position, text, color));
        }
    }
}
