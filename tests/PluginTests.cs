/*
 * Runs the mod end to end through Host: each test writes any preferences it needs, starts a fresh
 * Host, issues the same commands a player would, and then checks the console log, the preferences
 * file, or the controls drawn in the last repaint. Start must come before Run. Logged, Boxes and
 * the preference helpers only read what earlier commands left behind.
 */
using System.Text.RegularExpressions;
using Il2Cpp;
using SaveSlotNames.Example;
using UnityEngine;
using Xunit;

namespace SaveSlotNames.Tests
{
    // Each test plays the game through the host example in a folder of its own. The stand-ins keep static state,
    // and the tests of one class run one at a time.
    public class PluginTests
    {
        private readonly StringWriter _log = new StringWriter();
        private Host _host;

        public PluginTests()
        {
            // A fresh temporary folder per test gives each Host its own UserData folder, so no
            // preferences carry over between tests.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            // Console output is captured so that Logged can count the messages from the mod and
            // the host.
            Console.SetOut(_log);
        }

        private static string[] Preferences { get { return File.ReadAllLines(Path.Combine("UserData", "MelonPreferences.cfg")); } }

        /// <summary>
        /// Eight is the length of "names = ", so only the stored value remains.
        /// </summary>
        private static string StoredNames { get { return Preferences.Single(l => l.StartsWith("names = ")).Substring(8); } }

        private static string[] Boxes()
        {
            return GUI.Drawn.Where(d => d.Kind == "box").Select(d => d.Rect.x + "," + d.Rect.y + " " + d.Text).ToArray();
        }

        private void Start(params string[] preferences)
        {
            // With no preferences given, no file is written and the mod starts from its defaults.
            if (preferences.Length > 0)
            {
                Directory.CreateDirectory("UserData");
                File.WriteAllLines(Path.Combine("UserData", "MelonPreferences.cfg"), new[] { "[SaveSlotNames]" }.Concat(preferences));
            }
            // Host clears every object and reloads the preferences, so a second Start in the same
            // test behaves like a restart of the game.
            _host = new Host(Path.Combine(AppContext.BaseDirectory, "SaveSlotNames.dll"));
        }

        private void Run(params string[] commands)
        {
            foreach (string c in commands) _host.Run(c);
        }

        private int Logged(string text) { return Regex.Matches(_log.ToString(), Regex.Escape(text)).Count; }

        [Fact]
        public void LoadReadsStoredNamesAndSkipsBadPairs()
        {
            // Only "a=1" and "b%26%3D=2" have a key before the equals sign, while "no-equals" has
            // no equals sign and "=empty" has an empty key, so the test expects two names.
            Start("names = a=1&b%26%3D=2&no-equals&=empty");
            Assert.Equal(1, Logged("Save Slot Names 1.3.0 loaded (2 saved names)."));
        }

        [Fact]
        public void FindsTheSlotsAndLogsOnlyChanges()
        {
            Start();
            Run("menu 3", "wait 2");
            Assert.Equal(1, Logged("Slot-like UI on screen: FFSaveFileButtonx3"));
            Run("close", "wait 1");
            Assert.Equal(1, Logged("Slot-like UI on screen: (none)"));
        }

        [Fact]
        public void DrawsABoxBesideEachSlotPastTheDeleteButtons()
        {
            Start();
            Run("menu 3", "wait 1");
            // Each delete button ends at x 1200, and row i's top is 200 + 100i pixels from the top
            // of the screen. The boxes are expected at x 1220 and y 220 + 100i, with empty text.
            Assert.Equal(new[] { "1220,220 ", "1220,320 ", "1220,420 " }, Boxes());
            Assert.Equal(3, GUI.Drawn.Count(d => d.Kind == "label" && d.Text == "name this slot..." && d.Color.a < 1f));
        }

        [Fact]
        public void BoxesFollowACameraCanvasStayOnScreenAndLeaveWithTheMenu()
        {
            Start("box_width_v2 = 1000");
            // With a width of 1000, a box at x 1220 would pass the 1920-pixel screen edge, so it
            // is expected further left, at x 916.
            Run("menu 10 camera", "wait 1");
            // The tenth row lies below the screen's bottom edge.
            Assert.Equal(Enumerable.Range(0, 9).Select(i => "916," + (220 + 100 * i) + " "), Boxes());
            Run("close", "wait 1");
            Assert.Empty(GUI.Drawn);
        }

        [Fact]
        public void NamesASlotWithAClickTypingAndEnter()
        {
            Start();
            // The click at y 340 falls in row 1's box, whose top is at 320.
            Run("menu 3", "wait 1", "click 1300 340", "type Main run", "key Return");
            Assert.Equal("1220,320 Main run", Boxes()[1]);
            Assert.Equal("FFSaveFileButton%7CslotIndex%3D1=Main%20run", StoredNames);
            Assert.Equal(new[] { "slot_type_name", "avoid_type_names", "box_width_v2", "box_height_v2", "offset_x_v2", "offset_y_v2", "names" },
                Preferences.Where(l => l.Contains(" = ")).Select(l => l.Split(' ')[0]));
        }

        [Fact]
        public void MovingFocusSavesAndAnEmptyLabelRemovesTheName()
        {
            Start();
            Run("menu 3", "wait 1", "click 1300 340", "type A", "click 1300 240");
            Assert.Equal("FFSaveFileButton%7CslotIndex%3D1=A", StoredNames);
            // Only 40 of the 45 characters are kept. Clicking at (10, 10) is outside every box, so
            // focus leaves the field and the name is saved.
            Run("type " + new string('x', 45), "click 10 10");
            Assert.Equal("FFSaveFileButton%7CslotIndex%3D1=A&FFSaveFileButton%7CslotIndex%3D0=" + new string('x', 40), StoredNames);
            // Backspace removes "A", and "type" followed by two spaces enters a single space.
            // Enter then commits a blank name, which the test expects to remove the key.
            Run("click 1300 340", "key Backspace", "type  ", "key KeypadEnter");
            Assert.Equal("FFSaveFileButton%7CslotIndex%3D0=" + new string('x', 40), StoredNames);
        }

        [Fact]
        public void KeepsEscapedNamesForTheNextStartAndSavesAnEditAtQuit()
        {
            Start();
            // "x=y" is never confirmed with Enter; quitting must still save it, which the restart
            // checks.
            Run("menu 3", "wait 1", "click 1300 240", "type A&B=C", "key Return", "click 1300 440", "type x=y", "quit");
            Start();
            Run("menu 3", "wait 1");
            Assert.Equal(new[] { "1220,220 A&B=C", "1220,320 ", "1220,420 x=y" }, Boxes());
        }

        [Fact]
        public void SlotsWithoutOrSharingAKeyGetTheirHierarchyPath()
        {
            Start("slot_type_name = FFDeleteSaveButton");
            // FFDeleteSaveButton has no slotIndex field, so the key is expected to fall back to a
            // path in the hierarchy.
            Run("menu 1", "wait 1", "click 1300 240", "type D", "key Return");
            Assert.Equal("FFDeleteSaveButton%7C%231%2F0=D", StoredNames);

            Start("slot_type_name = FFSaveFileButton");
            Run("menu 2");
            // This runs before the first frame, so both slots share slotIndex 7, yet each must
            // keep its own name.
            foreach (FFSaveFileButton b in UnityEngine.Object.FindObjectsOfType(Il2CppInterop.Runtime.Il2CppType.Of<FFSaveFileButton>())) b.slotIndex = 7;
            Run("wait 1", "click 1300 240", "type A", "click 1300 340", "type B", "key Return");
            Assert.Equal(new[] { "1220,220 A", "1220,320 B" }, Boxes());
        }

        [Fact]
        public void DumpsOnceAfterEachSceneLoadAndOnF8()
        {
            Start();
            // No dump appears within five seconds of the scene load, but one appears by the end of
            // the later 20-second wait.
            Run("menu 3", "wait 5", "scene Menu", "wait 5");
            Assert.Equal(0, Logged("---- slot dump ----"));
            Run("wait 20");
            Assert.Equal(1, Logged("---- slot dump ----"));
            Assert.Equal(1, Logged("FFSaveFileButton x3 [slotIndex]"));
            Assert.Equal(1, Logged("Active behaviours: FFDeleteSaveButtonx3, FFSaveFileButtonx3"));
            Run("key F8");
            Assert.Equal(2, Logged("---- slot dump ----"));
        }
    }
}
