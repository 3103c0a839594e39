// The host's part of the game's script hook, for running and testing the mod here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GTA;

namespace Host
{
    public class GameHost
    {
        private const int FrameMs = 15;

        private readonly string _folder;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly List<Script> _scripts = new List<Script>();
        private readonly List<long> _lastTicks = new List<long>();
        private GTA.Graphics _graphics;

        /// <summary>Lays out the game folder: the mod's assets, the menu library's images and the status file.</summary>
        public GameHost(string gameFolder, string build = "1.2.0.59")
        {
            _folder = Path.GetFullPath(gameFolder);
            string output = AppDomain.CurrentDomain.BaseDirectory;
            CopyTree(Path.Combine(output, "assets"), Path.Combine(_folder, "scripts", "IVVaultMenu"));
            CopyTree(Path.Combine(output, "NativeUI"), Path.Combine(_folder, "scripts", "NativeUI"));
            Directory.CreateDirectory(Path.Combine(_folder, "ivvault"));
            File.WriteAllText(Path.Combine(_folder, "ivvault", "status.json"), "{ \"gameBuild\": \"" + build + "\" }\n");
        }

        /// <summary>The mod's script, as the hook created it.</summary>
        public Script Script { get { return _scripts.Count > 0 ? _scripts[0] : null; } }

        /// <summary>Resets the stand-in and creates every script in the mod's assembly, as the hook does.</summary>
        public void Start()
        {
            Game.Reset();
            Game.InstallFolder = _folder;
            _graphics = new GTA.Graphics(Game.Resolution.Width, Game.Resolution.Height);
            _scripts.Clear();
            _lastTicks.Clear();
            // Scripts come only from the assembly loaded by the name IVVaultMenu. The hook instead
            // loads the script files it finds in the game's scripts folder.
            foreach (Type type in Assembly.Load("IVVaultMenu").GetTypes())
            {
                if (type.IsAbstract || !typeof(Script).IsAssignableFrom(type))
                    continue;
                _scripts.Add((Script)Activator.CreateInstance(type));
                _lastTicks.Add(long.MinValue / 2);
            }
        }

        /// <summary>Drives the scripts for ms milliseconds of real time, at least one frame.</summary>
        public void Pump(int ms)
        {
            long end = _clock.ElapsedMilliseconds + ms;
            do
            {
                long start = _clock.ElapsedMilliseconds;
                for (int i = 0; i < _scripts.Count; i++)
                {
                    if (start - _lastTicks[i] < _scripts[i].Interval)
                        continue;
                    _lastTicks[i] = start;
                    _scripts[i].RaiseTick();
                }
                _graphics.Clear();
                foreach (Script script in _scripts)
                    script.RaisePerFrameDrawing(new GraphicsEventArgs(_graphics));
                long now = _clock.ElapsedMilliseconds;
                // Frames are paced by sleeping on the stopwatch to about 15 ms each, not by the
                // game's render loop. The last frame is cut short so the pump ends near the
                // requested time.
                long wait = Math.Min(start + FrameMs, end) - now;
                if (wait > 0)
                    Thread.Sleep((int)wait);
            }
            while (_clock.ElapsedMilliseconds < end);
        }

        /// <summary>Runs one command and returns its output; an unknown or malformed command gives an error line.</summary>
        public string Run(string command)
        {
            string line = command.TrimStart().TrimEnd('\r', '\n');
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string text = space < 0 ? "" : line.Substring(space + 1);
            string rest = text.Trim();
            try
            {
                switch (verb)
                {
                    case "press":
                        Press(ParseKeys(rest), 50);
                        return "";
                    case "hold":
                        string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length != 2)
                            throw new FormatException("usage: hold KEYS MS");
                        Press(ParseKeys(parts[0]), ParseInt(parts[1]));
                        return "";
                    case "type":
                        var keys = text.Select(CharKey).ToList();
                        foreach (Keys k in keys)
                            Press(k, 30);
                        if (keys.Count == 0)
                            Pump(0);
                        return "";
                    case "wait":
                        Pump(ParseInt(rest));
                        return "";
                    case "screen":
                        Pump(0);
                        return string.Join("\n", _graphics.Texts.OrderBy(t => t.Box.Y).ThenBy(t => t.Box.X)
                            .Select(t => t.Text.Replace("\r", "").Replace("\n", " / ")));
                    case "shot":
                        if (rest.Length == 0)
                            throw new FormatException("usage: shot FILE.png");
                        Pump(0);
                        _graphics.Bitmap.Save(rest, ImageFormat.Png);
                        return "saved " + rest;
                    case "state":
                        Pump(0);
                        return State();
                    case "waypoint":
                        string[] xy = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (xy.Length != 2)
                            throw new FormatException("usage: waypoint X Y");
                        Game.SetWaypoint(ParseFloat(xy[0]), ParseFloat(xy[1]));
                        Pump(0);
                        return "";
                    case "quit":
                        return "";
                    default:
                        throw new FormatException("unknown command: " + line);
                }
            }
            catch (FormatException ex)
            {
                Pump(0);
                return "error: " + ex.Message;
            }
        }

        /// <summary>Holds the keys, raises one KeyDown, pumps for ms, then lets the keys go.</summary>
        private void Press(Keys keyData, int ms)
        {
            var held = new List<Keys>();
            if ((keyData & Keys.Control) != 0)
                held.AddRange(new[] { Keys.ControlKey, Keys.LControlKey });
            if ((keyData & Keys.Shift) != 0)
                held.AddRange(new[] { Keys.ShiftKey, Keys.LShiftKey });
            if ((keyData & Keys.Alt) != 0)
                held.AddRange(new[] { Keys.Menu, Keys.LMenu });
            held.Add(keyData & Keys.KeyCode);
            held.RemoveAll(k => Game.HeldKeys.Contains(k));
            foreach (Keys k in held)
                Game.HeldKeys.Add(k);
            try
            {
                foreach (Script script in _scripts)
                    script.RaiseKeyDown(new GTA.KeyEventArgs(keyData));
                Pump(ms);
            }
            finally
            {
                // Letting go only takes the keys out of HeldKeys. No key-up event is raised to the
                // scripts, as the hook would raise one.
                foreach (Keys k in held)
                    Game.HeldKeys.Remove(k);
            }
        }

        /// <summary>Keys names joined by '+', with Ctrl, Shift and Alt as modifiers.</summary>
        private static Keys ParseKeys(string text)
        {
            Keys modifiers = Keys.None;
            Keys code = Keys.None;
            foreach (string name in text.Split('+'))
            {
                string part = name.Trim();
                Keys k;
                switch (part.ToLowerInvariant())
                {
                    case "ctrl":
                    case "control":
                        modifiers |= Keys.Control;
                        continue;
                    case "shift":
                        modifiers |= Keys.Shift;
                        continue;
                    case "alt":
                        modifiers |= Keys.Alt;
                        continue;
                }
                if (code != Keys.None || part.Length == 0 || char.IsDigit(part[0])
                    || !Enum.TryParse(part, true, out k) || (k & Keys.Modifiers) != 0)
                    throw new FormatException("bad key: " + text);
                code = k;
            }
            // A modifier pressed on its own comes as its own key, with its bit.
            if (code == Keys.None)
                code = (modifiers & Keys.Alt) != 0 ? Keys.Menu : (modifiers & Keys.Shift) != 0 ? Keys.ShiftKey : Keys.ControlKey;
            return code | modifiers;
        }

        private static Keys CharKey(char c)
        {
            if (c >= 'a' && c <= 'z')
                return Keys.A + (c - 'a');
            if (c >= 'A' && c <= 'Z')
                return (Keys.A + (c - 'A')) | Keys.Shift;
            if (c >= '0' && c <= '9')
                return Keys.D0 + (c - '0');
            switch (c)
            {
                case ' ': return Keys.Space;
                case '-': return Keys.OemMinus;
                case '.': return Keys.OemPeriod;
                case ',': return Keys.Oemcomma;
            }
            throw new FormatException("cannot type '" + c + "'");
        }

        private static int ParseInt(string text)
        {
            int value;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value < 0)
                throw new FormatException("bad number: " + text);
            return value;
        }

        private static float ParseFloat(string text)
        {
            float value;
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new FormatException("bad number: " + text);
            return value;
        }

        /// <summary>What the stand-in world holds, one fact a line.</summary>
        private static string State()
        {
            var s = new StringBuilder();
            Player player = Game.LocalPlayer;
            Ped ped = player.Character;
            s.AppendLine(F("player: position {0} heading {1:0.#} health {2} armour {3} money {4} wanted {5}",
                Pos(ped.Position), ped.Heading, ped.Health, ped.Armor, player.Money, player.WantedLevel));
            Vehicle current = ped.isInVehicle() ? ped.CurrentVehicle : null;
            s.AppendLine("in vehicle: " + (current == null ? "none" : Name(current) + " at " + Pos(current.Position)));
            var weapons = new List<string>();
            foreach (GTA.Weapon type in Enum.GetValues(typeof(GTA.Weapon)).Cast<GTA.Weapon>().Distinct())
            {
                var weapon = ped.Weapons.FromType(type);
                if (weapon.isPresent)
                    weapons.Add(F("{0} {1}", type, weapon.Ammo));
            }
            s.AppendLine("weapons: " + string.Join(", ", weapons) + "; current " + ped.Weapons.Current.Type);
            s.AppendLine("vehicles:");
            foreach (Vehicle v in World.AllVehicles)
                s.AppendLine(F("  {0} at {1} heading {2:0.#}", Name(v), Pos(v.Position), v.Heading));
            s.AppendLine(F("clock {0:hh\\:mm}{1}, weather {2}", World.CurrentDayTime, World.DayTimeLocked ? " (locked)" : "", World.Weather));
            s.Append(F("densities: cars {0:0.##} peds {1:0.##} parked {2:0.##}; gravity {3}",
                World.CarDensity, World.PedDensity, World.ParkedCarDensity, World.GravityEnabled ? "on" : "off"));
            return s.ToString().Replace("\r", "");
        }

        private static string Name(Vehicle v)
        {
            return v.Model.ToString();
        }

        private static string Pos(Vector3 p)
        {
            return F("({0:0.##}, {1:0.##}, {2:0.##})", p.X, p.Y, p.Z);
        }

        private static string F(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static void CopyTree(string from, string to)
        {
            Directory.CreateDirectory(to);
            if (!Directory.Exists(from))
                return;
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
