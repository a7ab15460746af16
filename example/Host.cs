// The host example: plays MelonLoader's part (it loads the mod by its MelonInfo and calls its callbacks) and the
// game's part (its save menu, frames at 60 a second, a player's clicks and keys) on the stand-ins of stubs/.
using System.Globalization;
using System.Reflection;
using Il2Cpp;
using MelonLoader;
using UnityEngine;

namespace SaveSlotNames.Example
{
    public class Host
    {
        public const string Usage = "commands: scene NAME | menu N [camera] | close | wait SECONDS | click X Y | type TEXT | key Return|KeypadEnter|Backspace|F8 | show | quit";

        private readonly MelonMod _mod;
        private int _scenes;

        /// <summary>
        /// Starts the game anew and loads the mod from its built assembly, as MelonLoader does.
        /// </summary>
        public Host(string modPath)
        {
            UnityEngine.Object.DestroyAll();
            GUI.FocusControl(null);
            Time.unscaledTime = 0f;
            MelonPreferences.Load();
            MelonInfoAttribute info = Assembly.LoadFrom(modPath).GetCustomAttribute<MelonInfoAttribute>();
            _mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            _mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            _mod.OnInitializeMelon();
        }

        /// <summary>
        /// Carries out one command line; false once the game has quit.
        /// </summary>
        public bool Run(string line)
        {
            string[] w = line.TrimStart().Split(' ', 2);
            string arg = w.Length > 1 ? w[1] : "";
            string[] args = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (w[0])
                {
                    case "scene": _mod.OnSceneWasLoaded(_scenes++, arg); break;
                    case "menu": SaveMenu.Open(int.Parse(args[0]), args.Length > 1 && args[1] == "camera"); break;
                    case "close": SaveMenu.Close(); break;
                    case "wait": for (int i = (int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) * 60f); i > 0; i--) Frame(KeyCode.None); break;
                    case "click":
                        Frame(KeyCode.None, new UnityEngine.Event { type = EventType.MouseDown, mousePosition = new Vector2(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture)) });
                        break;
                    case "type": foreach (char c in arg) Frame(KeyCode.None, new UnityEngine.Event { type = EventType.KeyDown, character = c }); break;
                    case "key":
                        KeyCode key = Enum.Parse<KeyCode>(arg);
                        Frame(key, new UnityEngine.Event { type = EventType.KeyDown, keyCode = key });
                        break;
                    case "show":
                        foreach (DrawnControl d in GUI.Drawn)
                            Console.WriteLine(d.Kind + " at " + d.Rect.x + "," + d.Rect.y + " size " + d.Rect.width + "x" + d.Rect.height + ": \"" + d.Text + "\"" + (d.Color.a < 1f ? " (faint)" : ""));
                        break;
                    case "quit": _mod.OnApplicationQuit(); return false;
                    case "": break;
                    default: Console.WriteLine(Usage); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine(Usage);
            }
            return true;
        }

        /// <summary>
        /// One frame: the keys down in it, OnUpdate, OnGUI for each input event, then OnGUI for the repaint.
        /// </summary>
        private void Frame(KeyCode key, params UnityEngine.Event[] events)
        {
            Time.unscaledDeltaTime = 1f / 60f;
            Time.unscaledTime += Time.unscaledDeltaTime;
            Input.KeysDown.Clear();
            if (key != KeyCode.None) Input.KeysDown.Add(key);
            _mod.OnUpdate();
            foreach (UnityEngine.Event e in events) Gui(e);
            GUI.Drawn.Clear();
            Gui(new UnityEngine.Event { type = EventType.Repaint });
        }

        private void Gui(UnityEngine.Event e)
        {
            UnityEngine.Event.current = e;
            _mod.OnGUI();
        }
    }
}
