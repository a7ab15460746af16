// Stand-in for MelonLoader, the mod loader that runs inside the game: only the members that Save Slot Names and
// the host example call. Logs go to the console; preferences live in UserData/MelonPreferences.cfg under the
// working directory, as "[Category]" lines followed by "key = value" lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// Version and author are accepted but not kept, unlike MelonLoader's MelonInfo, which
        /// exposes both as properties.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type; Name = name;
        }

        public Type SystemType { get; }
        public string Name { get; }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; set; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
        public virtual void OnApplicationQuit() { }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string _name;

            public Instance(string name) { _name = name; }

            public void Msg(string txt) { Write("", txt); }

            public void Warning(string txt) { Write("[WARNING] ", txt); }

            private void Write(string mark, string txt)
            {
                Console.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss.fff") + "] [" + _name + "] " + mark + txt);
            }
        }
    }

    public static class MelonPreferences
    {
        private static readonly string FilePath = Path.Combine("UserData", "MelonPreferences.cfg");
        private static readonly List<MelonPreferences_Category> Categories = new List<MelonPreferences_Category>();
        private static readonly Dictionary<string, string> Stored = new Dictionary<string, string>();

        /// <summary>
        /// Reads the file anew and forgets the categories made so far, as at a start of the game.
        /// </summary>
        public static void Load()
        {
            Categories.Clear(); Stored.Clear();
            if (!File.Exists(FilePath)) return;
            string cat = "";
            // This stub reads the file as plain text: a bracketed line starts a category and each
            // line is split at its first equals sign, with values kept raw. MelonLoader's own
            // preferences file is TOML, with quoted strings.
            foreach (string line in File.ReadAllLines(FilePath).Select(l => l.Trim()))
            {
                int i = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) cat = line.Substring(1, line.Length - 2);
                else if (i > 0) Stored[cat + "." + line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
        }

        public static MelonPreferences_Category CreateCategory(string name)
        {
            MelonPreferences_Category cat = new MelonPreferences_Category(name);
            Categories.Add(cat);
            return cat;
        }

        internal static bool TryGetStored(string key, out string text) { return Stored.TryGetValue(key, out text); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Categories.SelectMany(c =>
                new[] { "[" + c.Name + "]" }.Concat(c.Entries.Select(e => e.Identifier + " = " + e.Text)).Append("")));
        }
    }

    public class MelonPreferences_Category
    {
        internal readonly List<MelonPreferences_Entry> Entries = new List<MelonPreferences_Entry>();

        internal MelonPreferences_Category(string name) { Name = name; }

        public string Name { get; }

        /// <summary>
        /// The entry takes its value from the file where the file has it, else the default.
        /// </summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value)
        {
            MelonPreferences_Entry<T> entry = new MelonPreferences_Entry<T> { Identifier = identifier, Value = default_value };
            string text;
            if (MelonPreferences.TryGetStored(Name + "." + identifier, out text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            Entries.Add(entry);
            return entry;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        internal abstract string Text { get; }
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
        internal override string Text { get { return Convert.ToString(Value, CultureInfo.InvariantCulture); } }
    }
}
