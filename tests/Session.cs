using System;
using System.Collections;
using System.IO;
using System.Linq;
using Host;
using Xunit;

// The mod, the stand-ins and the menu library keep static state: one session at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IVVaultMenu.Tests
{
    /// <summary>
    /// One start of the game with the mod, driven by the host as a player would. The game folder is
    /// one per test run (the mod's log keeps the first folder it wrote to) and is emptied of the
    /// mod's files before each start.
    /// </summary>
    internal sealed class Session
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ivvault-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);

        public readonly GameHost Host;
        private readonly long _logStart;

        /// <param name="ini">The settings file's text; null starts with no file (a first run, with the welcome card).</param>
        public Session(string ini = "", string build = "1.2.0.59", string myLocations = null)
        {
            // A game restart: the process environment the mod notes its leftovers in starts empty.
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                if (((string)variable.Key).StartsWith("IVVAULT_"))
                    Environment.SetEnvironmentVariable((string)variable.Key, null);
            }
            Directory.CreateDirectory(Path.Combine(Folder, "scripts"));
            Directory.CreateDirectory(Path.Combine(Folder, "ivvault"));
            File.Delete(IniPath);
            File.Delete(MyLocationsPath);
            if (ini != null)
                File.WriteAllText(IniPath, ini);
            if (myLocations != null)
                File.WriteAllText(MyLocationsPath, myLocations);
            _logStart = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;
            Host = new GameHost(Folder, build);
            Host.Start();
            Host.Pump(300);
        }

        public static string IniPath { get { return Path.Combine(Folder, "scripts", "IVVaultMenu.ini"); } }
        public static string MyLocationsPath { get { return Path.Combine(Folder, "ivvault", "IVVaultMenu.locations.txt"); } }
        public static string LogPath { get { return Path.Combine(Folder, "ivvault", "IVVaultMenu.log"); } }

        /// <summary>Runs host commands in order and returns the output of the last.</summary>
        public string Run(params string[] commands)
        {
            string output = "";
            foreach (string command in commands)
                output = Host.Run(command);
            return output;
        }

        /// <summary>Presses each key in turn.</summary>
        public void Press(params string[] keys)
        {
            foreach (string key in keys)
                Host.Run("press " + key);
        }

        public string Screen { get { return Host.Run("screen"); } }

        public string State { get { return Host.Run("state"); } }

        /// <summary>What the mod logged since this session started.</summary>
        public string Log
        {
            get
            {
                using (var stream = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Seek(_logStart, SeekOrigin.Begin);
                    return new StreamReader(stream).ReadToEnd();
                }
            }
        }

        /// <summary>Opens the menu and walks to a row by its title: Down until the row is selected, then Enter.</summary>
        public void Open(params string[] rows)
        {
            if (!GTA.Game.LocalPlayer.Character.Exists())
                throw new InvalidOperationException("no player");
            Press("F5");
            foreach (string row in rows)
                Choose(row);
        }

        /// <summary>Moves down to the row whose title starts with the text and presses Enter on it.</summary>
        public void Choose(string row)
        {
            Select(row);
            Press("Enter");
        }

        /// <summary>Moves down to the row whose title starts with the text.</summary>
        public void Select(string row)
        {
            for (int i = 0; i < 60; i++)
            {
                var menu = NativeUI.Menu.GetCurrentMenu(Host.Script);
                if (menu == null)
                    throw new InvalidOperationException("no menu open looking for " + row);
                if (menu.Items[menu.SelectedIndex].TitleText.StartsWith(row))
                    return;
                Press("Down");
            }
            throw new InvalidOperationException("row not found: " + row + "\n" + Screen);
        }
    }
}
