/*
 * Pins an editable name box beside each save-slot button in a Unity IL2CPP game's menus and keeps
 * the names in MelonLoader preferences. OnUpdate calls Rescan every half second; Rescan finds the
 * live slot components by type name, gives each a stable key and fills _slots, plus _avoid with
 * the buttons the boxes must not cover. OnGUI reads those lists each frame, lines the boxes up in
 * one column and routes typing through _editKey/_editText. Commit moves an edit into _names, and
 * Store writes all of _names back to the preference. Dump logs type and behaviour names once after
 * each scene load and again on F8, to help choose the type-name preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: MelonInfo(typeof(SaveSlotNames.Plugin), "Save Slot Names", "1.3.0", "Save Slot Names")]

namespace SaveSlotNames
{
    public class Plugin : MelonMod
    {
        /// <summary>
        /// One on-screen target. Key is the lookup into _names; entries in _avoid use an empty Key
        /// because they only mark screen space.
        /// </summary>
        private class Slot
        {
            public Component Comp;
            public RectTransform Rt;
            public string Key;
        }

        private MelonPreferences_Entry<string> _pinType;
        private MelonPreferences_Entry<string> _stored;
        private MelonPreferences_Entry<string> _avoidType;
        private MelonPreferences_Entry<float> _boxW, _boxH, _offX, _offY;
        /// <summary>
        /// Slot key to user-given name, loaded at startup and written back by Store.
        /// </summary>
        private readonly Dictionary<string, string> _names = new Dictionary<string, string>();
        private readonly List<Slot> _slots = new List<Slot>();
        private readonly List<Slot> _avoid = new List<Slot>();
        /// <summary>
        /// Matching component types, built on first use by Candidates and then reused.
        /// </summary>
        private List<Type> _cands;
        private float _scanT;
        private string _lastSig;
        /// <summary>
        /// Unscaled time at which the automatic Dump fires; a negative value means it has already
        /// run.
        /// </summary>
        private float _dumpAt = 8f;
        /// <summary>
        /// Text of the box being edited, tied to _editKey; a null _editKey means no edit is
        /// pending.
        /// </summary>
        private string _editText = "";
        private string _editKey;
        /// <summary>
        /// Four-corner buffer reused by every GetWorldCorners call in ScreenRect.
        /// </summary>
        private Il2CppStructArray<Vector3> _corners;
        /// <summary>
        /// Set once reading the legacy Input API throws, so F8 polling stops for the rest of the
        /// session.
        /// </summary>
        private bool _legacyBad;
        private GUIStyle _tf;
        private GUIStyle _hint;
        /// <summary>
        /// Cache of avoid-type lookups that keeps null results too, so a name with no match is
        /// searched only once.
        /// </summary>
        private readonly Dictionary<string, Type> _avoidTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Words that exclude a "slot" type in the name-based branch of Candidates.
        /// </summary>
        private static readonly string[] Skip =
        {
            "inventory", "hotbar", "equip", "item", "quick", "ability", "weapon", "armor", "armour",
            "backpack", "craft", "skill", "attachment", "gear", "loot", "chest", "container", "ammo", "cargo",
            "storage", "trade", "shop", "socket", "hud", "bar"
        };

        /// <summary>
        /// Words that favour a type in Rescan when slot_type_name is blank.
        /// </summary>
        private static readonly string[] Pref = { "save", "load", "world", "game", "profile", "file", "continue", "menu" };
        /// <summary>
        /// Member names tried in this order when building a slot key; the first usable value wins.
        /// </summary>
        private static readonly string[] KeyFields =
        {
            "slotIndex", "SlotIndex", "slotId", "SlotId", "slotNumber", "SlotNumber", "slot", "Slot",
            "saveName", "SaveName", "fileName", "FileName", "saveFile", "SaveFile", "path", "Path",
            "saveId", "SaveId", "index", "Index", "id", "Id", "ID"
        };

        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public override void OnInitializeMelon()
        {
            MelonPreferences_Category cat = MelonPreferences.CreateCategory("SaveSlotNames");
            _pinType = cat.CreateEntry("slot_type_name", "FFSaveFileButton");
            _avoidType = cat.CreateEntry("avoid_type_names", "FFDeleteSaveButton");
            _boxW = cat.CreateEntry("box_width_v2", 320f);
            _boxH = cat.CreateEntry("box_height_v2", 40f);
            _offX = cat.CreateEntry("offset_x_v2", 20f);
            _offY = cat.CreateEntry("offset_y_v2", 0f);
            _stored = cat.CreateEntry("names", "");
            // Reads the "names" preference in the escaped key=value&key=value form that Store
            // writes. A pair needs a non-empty key before '=', and a pair that fails to unescape
            // is dropped without stopping the load.
            foreach (string pair in _stored.Value.Split('&'))
            {
                int i = pair.IndexOf('=');
                if (i > 0)
                {
                    try { _names[Uri.UnescapeDataString(pair.Substring(0, i))] = Uri.UnescapeDataString(pair.Substring(i + 1)); }
                    catch { }
                }
            }
            _corners = new Il2CppStructArray<Vector3>(4);
            LoggerInstance.Msg("Save Slot Names 1.3.0 loaded (" + _names.Count + " saved names).");
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            // Each scene load schedules one more automatic Dump 8 seconds later.
            _dumpAt = Time.unscaledTime + 8f;
            LoggerInstance.Msg("Scene loaded: " + sceneName);
        }

        public override void OnApplicationQuit() { Commit(); }

        private void Store()
        {
            // Escaping keeps '&' and '=' inside keys or names from breaking the format; a key "a
            // b" with name "My&Save" is stored as "a%20b=My%26Save".
            _stored.Value = string.Join("&", _names.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
            MelonPreferences.Save();
        }

        private void Commit()
        {
            if (_editKey == null) return;
            // Trimmed empty text deletes the stored name instead of saving a blank one.
            string txt = (_editText ?? "").Trim();
            if (txt.Length == 0) _names.Remove(_editKey); else _names[_editKey] = txt;
            _editKey = null;
            Store();
        }

        private string NameOf(string key) { string s; return _names.TryGetValue(key, out s) ? s : ""; }

        /// <summary>
        /// Reads a property or field of any visibility, trying a readable non-indexed property
        /// before a field. Null input, no match or any thrown error gives null.
        /// </summary>
        private static object Get(object o, string name)
        {
            if (o == null) return null;
            try
            {
                Type t = o.GetType();
                PropertyInfo p = t.GetProperty(name, All);
                if (p != null && p.CanRead && p.GetIndexParameters().Length == 0) return p.GetValue(o);
                FieldInfo f = t.GetField(name, All);
                if (f != null) return f.GetValue(o);
            }
            catch { }
            return null;
        }

        private static List<Assembly> GameAsms()
        {
            // Skips runtime, loader and interop assemblies by name prefix so that only game
            // assemblies are scanned.
            return AppDomain.CurrentDomain.GetAssemblies().Where(a =>
            {
                string n = a.GetName().Name;
                return !n.StartsWith("System") && !n.StartsWith("Microsoft") && !n.StartsWith("Mono.")
                    && !n.StartsWith("netstandard") && !n.StartsWith("mscorlib") && !n.StartsWith("MelonLoader")
                    && !n.StartsWith("0Harmony") && !n.StartsWith("Il2CppInterop") && !n.StartsWith("Il2Cppmscorlib")
                    && !n.StartsWith("Il2CppSystem");
            }).ToList();
        }

        private List<Type> Candidates()
        {
            if (_cands != null) return _cands;
            _cands = new List<Type>();
            // slot_type_name may list several comma-separated type names; when it is blank,
            // "FFSaveFileButton" is used.
            List<string> want = _pinType.Value.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
            if (want.Count == 0) want.Add("FFSaveFileButton");
            foreach (Assembly asm in GameAsms())
            {
                Type[] ts;
                // If some types fail to load, the ones that did load are still scanned.
                try { ts = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(t => t != null).ToArray(); } catch { continue; }
                foreach (Type t in ts)
                {
                    if (t.Name == null || !typeof(Component).IsAssignableFrom(t)) continue;
                    string lo = t.Name.ToLowerInvariant();
                    if (want.Count > 0) { if (want.Contains(t.Name)) _cands.Add(t); }
                    else if (lo.Contains("slot") && !Skip.Any(s => lo.Contains(s))) _cands.Add(t);
                }
            }
            return _cands;
        }

        /// <summary>
        /// Finds the first Component type with exactly this name in the game assemblies.
        /// </summary>
        private Type AvoidType(string name)
        {
            Type t;
            if (_avoidTypes.TryGetValue(name, out t)) return t;
            foreach (Assembly asm in GameAsms())
            {
                Type[] ts;
                try { ts = asm.GetTypes(); } catch { continue; }
                t = ts.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                if (t != null) break;
            }
            _avoidTypes[name] = t;
            return t;
        }

        /// <summary>
        /// Returns wrappers for the native objects of type t that are active in the hierarchy. Each
        /// wrapper is built from the object's native pointer, and any error ends the walk,
        /// returning what was gathered so far.
        /// </summary>
        private static List<Component> Live(Type t)
        {
            List<Component> list = new List<Component>();
            try
            {
                Il2CppArrayBase<Object> arr = Object.FindObjectsOfType(Il2CppType.From(t));
                foreach (Object o in arr)
                {
                    if (o == null) continue;
                    Component c = Activator.CreateInstance(t, o.Pointer) as Component;
                    if (c != null && c.gameObject.activeInHierarchy) list.Add(c);
                }
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Builds a path from sibling indices, going upward from t for at most six levels, e.g.
        /// "3/0/2/1/0/0". Equal keys sitting at different places in the hierarchy get different
        /// paths.
        /// </summary>
        private static string HierPath(Transform t)
        {
            List<string> parts = new List<string>();
            for (int n = 0; t != null && n < 6; n++, t = t.parent) parts.Add(t.GetSiblingIndex().ToString());
            return string.Join("/", parts);
        }

        private void Rescan()
        {
            List<KeyValuePair<Type, List<Component>>> found = new List<KeyValuePair<Type, List<Component>>>();
            foreach (Type t in Candidates())
            {
                List<Component> live = Live(t);
                if (live.Count > 0) found.Add(new KeyValuePair<Type, List<Component>>(t, live));
            }
            // A signature such as "FFSaveFileButtonx3" is logged only when it changes, so the
            // half-second scans don't flood the log.
            string sig = string.Join(", ", found.Select(f => f.Key.Name + "x" + f.Value.Count));
            if (sig != _lastSig) { _lastSig = sig; LoggerInstance.Msg("Slot-like UI on screen: " + (sig.Length == 0 ? "(none)" : sig)); }

            IEnumerable<KeyValuePair<Type, List<Component>>> scan = found;
            // With a blank slot_type_name, types whose names contain a Pref word come first; if
            // there are none, any type with at least two live instances is used.
            if (_pinType.Value.Trim().Length == 0)
            {
                List<KeyValuePair<Type, List<Component>>> named = found.Where(f => Pref.Any(p => f.Key.Name.ToLowerInvariant().Contains(p))).ToList();
                scan = named.Count > 0 ? named : found.Where(f => f.Value.Count >= 2).ToList();
            }

            List<KeyValuePair<Component, string>> keys = new List<KeyValuePair<Component, string>>();
            foreach (KeyValuePair<Type, List<Component>> tc in scan)
            {
                foreach (Component c in tc.Value)
                {
                    string key = null;
                    foreach (string f in KeyFields)
                    {
                        object v = Get(c, f);
                        // Empty values, values of 200 or more characters, and Unity object
                        // references can't serve as keys.
                        if (v != null && v.ToString().Length > 0 && v.ToString().Length < 200 && !(v is Object))
                        {
                            key = f + "=" + v;
                            break;
                        }
                    }
                    // Keys take the form "Type|field=value", e.g. "FFSaveFileButton|slotIndex=2";
                    // with no usable field the key ends in "|".
                    keys.Add(new KeyValuePair<Component, string>(c, tc.Key.Name + "|" + key));
                }
            }
            List<Slot> slots = new List<Slot>();
            foreach (KeyValuePair<Component, string> kv in keys)
            {
                Component c = kv.Key;
                string key = kv.Value;
                RectTransform rt = c.GetComponent<RectTransform>();
                if (rt == null) continue;
                // Keys that are shared, or that end in "|", get "#" plus the hierarchy path so
                // that each slot stays separate.
                string full = keys.Count(k => k.Value == key) > 1 || key.EndsWith("|") ? key + "#" + HierPath(c.transform) : key;
                slots.Add(new Slot { Comp = c, Rt = rt, Key = full });
            }
            _slots.Clear(); _slots.AddRange(slots);

            _avoid.Clear();
            // avoid_type_names is a comma list of types whose on-screen buttons push the name
            // column further right.
            foreach (string an in _avoidType.Value.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                Type at = AvoidType(an);
                if (at == null) continue;
                foreach (Component c in Live(at))
                {
                    RectTransform rt = c.GetComponent<RectTransform>();
                    if (rt != null) _avoid.Add(new Slot { Comp = c, Rt = rt, Key = "" });
                }
            }
        }

        public override void OnUpdate()
        {
            // Unscaled time keeps scans and the dump timer running while the game is paused with a
            // zero time scale.
            _scanT -= Time.unscaledDeltaTime;
            if (_scanT <= 0f) { _scanT = 0.5f; try { Rescan(); } catch (Exception e) { LoggerInstance.Warning("Scan: " + e.Message); } }
            if (_dumpAt > 0f && Time.unscaledTime >= _dumpAt) { _dumpAt = -1f; try { Dump(); } catch (Exception e) { LoggerInstance.Warning("Dump: " + e.Message); } }
            // Polling F8 through the legacy Input API can throw; after the first failure
            // _legacyBad stops further polling.
            if (!_legacyBad) { try { if (Input.GetKeyDown(KeyCode.F8)) Dump(); } catch { _legacyBad = true; } }
        }

        private void Dump()
        {
            LoggerInstance.Msg("---- slot dump ----");
            foreach (Assembly asm in GameAsms())
            {
                Type[] ts;
                try { ts = asm.GetTypes(); } catch { continue; }
                foreach (Type t in ts)
                {
                    if (t.Name == null || !typeof(Component).IsAssignableFrom(t)) continue;
                    string lo = t.Name.ToLowerInvariant();
                    if (!lo.Contains("slot") && !lo.Contains("save") && !lo.Contains("load")) continue;
                    List<Component> live = Live(t);
                    if (live.Count == 0) continue;
                    // At most 40 declared fields and properties are logged per type, leaving out
                    // the interop members that hold native pointers.
                    IEnumerable<string> names = t.GetMembers(All | BindingFlags.DeclaredOnly)
                        .Where(m => m is FieldInfo || m is PropertyInfo).Select(m => m.Name)
                        .Where(n => !n.StartsWith("NativeFieldInfoPtr") && !n.StartsWith("NativeMethodInfoPtr")).Take(40);
                    LoggerInstance.Msg(t.Name + " x" + live.Count + " [" + string.Join(", ", names) + "]");
                }
            }
            try
            {
                Dictionary<string, int> live = new Dictionary<string, int>();
                Il2CppArrayBase<Object> arr = Object.FindObjectsOfType(Il2CppType.Of<MonoBehaviour>());
                foreach (Object o in arr)
                {
                    if (o == null) continue;
                    string nm = null;
                    // Reads the native IL2CPP class name, because the managed wrapper is typed
                    // only as MonoBehaviour.
                    try { nm = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(IL2CPP.il2cpp_class_get_name(IL2CPP.il2cpp_object_get_class(o.Pointer))); } catch { }
                    if (string.IsNullOrEmpty(nm)) continue;
                    int c; live.TryGetValue(nm, out c); live[nm] = c + 1;
                }
                // Counts are listed alphabetically and cut at 250 names to keep the log line
                // bounded.
                LoggerInstance.Msg("Active behaviours: " + string.Join(", ", live.OrderBy(kv => kv.Key).Take(250).Select(kv => kv.Key + "x" + kv.Value)));
            }
            catch (Exception e) { LoggerInstance.Warning("Behaviour list: " + e.Message); }
            LoggerInstance.Msg("-------------------");
        }

        /// <summary>
        /// Gives the slot's screen rectangle in GUI coordinates, with the origin at the top left.
        /// It returns false when the slot is gone or inactive, smaller than 20×10 pixels, fully
        /// off-screen, or when any error is thrown.
        /// </summary>
        private bool ScreenRect(Slot s, out Rect r)
        {
            r = new Rect();
            try
            {
                if (s.Comp == null || s.Rt == null || !s.Comp.gameObject.activeInHierarchy) return false;
                s.Rt.GetWorldCorners(_corners);
                Camera cam = null;
                Canvas cv = s.Rt.GetComponentInParent<Canvas>();
                if (cv != null) cv = cv.rootCanvas;
                // On an overlay canvas the world corners are already screen pixels; other modes
                // project them through the canvas camera or, failing that, through Camera.main.
                bool flat = cv == null || cv.renderMode == RenderMode.ScreenSpaceOverlay;
                if (!flat) cam = cv.worldCamera != null ? cv.worldCamera : Camera.main;
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                for (int i = 0; i < 4; i++)
                {
                    Vector3 c = _corners[i];
                    if (!flat && cam != null) c = cam.WorldToScreenPoint(c);
                    x0 = Math.Min(x0, c.x); x1 = Math.Max(x1, c.x);
                    y0 = Math.Min(y0, c.y); y1 = Math.Max(y1, c.y);
                }
                // Screen y grows upward but GUI y grows downward: on a 1080-pixel screen, corners
                // spanning y 500–540 become r.y = 540 and a height of 40.
                r = new Rect(x0, Screen.height - y1, x1 - x0, y1 - y0);
                return r.width > 20f && r.height > 10f && r.xMax > 0 && r.x < Screen.width && r.yMax > 0 && r.y < Screen.height;
            }
            catch { return false; }
        }

        public override void OnGUI()
        {
            if (_slots.Count == 0) return;
            Color prev = GUI.color;
            if (_tf == null)
            {
                _tf = new GUIStyle(GUI.skin.textField) { fontSize = 22, alignment = TextAnchor.MiddleLeft };
                _hint = new GUIStyle(GUI.skin.label) { fontSize = 20, alignment = TextAnchor.MiddleLeft };
            }
            // First pass: bx becomes the rightmost edge among all slots and any avoid button whose
            // vertical band, padded by 4 pixels, contains a slot's centre. Every box then starts
            // in this one shared column.
            float bx = 0f;
            for (int i = 0; i < _slots.Count; i++)
            {
                Rect r;
                if (!ScreenRect(_slots[i], out r)) continue;
                float left = r.xMax;
                float cy = r.center.y;
                foreach (Slot o in _avoid)
                {
                    Rect or;
                    if (ScreenRect(o, out or) && cy >= or.y - 4f && cy <= or.yMax + 4f && or.xMax > left) left = or.xMax;
                }
                bx = Math.Max(bx, left);
            }
            for (int i = 0; i < _slots.Count; i++)
            {
                Slot s = _slots[i];
                Rect r;
                if (!ScreenRect(s, out r)) continue;
                float w = _boxW.Value, h = _boxH.Value;
                // The box is clamped so it stays on-screen: with width 320 on a 1920-pixel screen,
                // x is at most 1596. Vertically it is centred on the slot and then shifted by
                // offset_y.
                Rect box = new Rect(
                    Math.Min(bx + _offX.Value, Screen.width - w - 4f),
                    r.y + (r.height - h) * 0.5f + _offY.Value,
                    w, h);
                // The control name comes from the list position, so focus checks compare against
                // the current order of _slots.
                string id = "ssn_" + i;
                bool focused = GUI.GetNameOfFocusedControl() == id;
                string text = NameOf(s.Key);
                Event e = Event.current;
                // Enter saves the edit, drops focus and consumes the event, so the game never sees
                // the key press.
                if (focused && _editKey == s.Key && e != null && e.type == EventType.KeyDown &&
                    (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter))
                {
                    Commit(); GUI.FocusControl(""); e.Use(); continue;
                }
                GUI.SetNextControlName(id);
                if (focused)
                {
                    // When focus moves to a different slot, any pending edit is committed first,
                    // and then editing starts from that slot's stored name.
                    if (_editKey != s.Key) { Commit(); _editKey = s.Key; _editText = text; }
                    _editText = GUI.TextField(box, _editText ?? "", 40, _tf);
                }
                else
                {
                    // Losing focus by clicking elsewhere saves the edit as well.
                    if (_editKey == s.Key) Commit();
                    // Unfocused boxes show the stored name, and anything typed into them is thrown
                    // away.
                    GUI.TextField(box, text, 40, _tf);
                    if (text.Length == 0)
                    {
                        GUI.color = new Color(1f, 1f, 1f, 0.45f);
                        // Dimmed placeholder text drawn over an unnamed box.
                        GUI.Label(new Rect(box.x + 6f, box.y, box.width, box.height), "name this slot...", _hint);
                        GUI.color = prev;
                    }
                }
            }
            GUI.color = prev;
        }
    }
}
