// Part of the stand-in for the game and its script hook: the game, scripts and cameras.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA.Native;

namespace GTA
{
    public static class Game
    {
        static Blip _waypoint;

        static Game() { Reset(); }

        public static string InstallFolder { get; set; }
        public static string ExecutableFile { get; set; }
        public static System.Drawing.Size Resolution { get; set; } = new System.Drawing.Size(1920, 1080);
        public static HashSet<Keys> HeldKeys { get; } = new HashSet<Keys>();
        public static Player LocalPlayer { get; private set; }
        public static float TimeScale { get; set; }
        public static GameEpisode CurrentEpisode { get; set; }
        // Set by natives: DISPLAY_HUD, DISPLAY_RADAR, DISABLE_PAUSE_MENU.
        public static bool HudShown { get; internal set; }
        public static bool RadarShown { get; internal set; }
        public static bool PauseMenuDisabled { get; internal set; }
        internal static Camera ActiveCamera;

        // Back to the starting state; the folder, executable and resolution the host set stay.
        public static void Reset()
        {
            LocalPlayer = new Player();
            World.Reset();
            Model.Reset();
            Function.Reset();
            HeldKeys.Clear();
            _waypoint = null;
            ActiveCamera = null;
            TimeScale = 1f;
            CurrentEpisode = GameEpisode.GTAIV;
            HudShown = RadarShown = true;
            PauseMenuDisabled = false;
        }

        /// <summary>
        /// Reads only the keys a test has put in HeldKeys, never the keyboard, as the script hook
        /// does.
        /// </summary>
        public static bool isKeyPressed(Keys key) { return HeldKeys.Contains(key); }

        public static Vector3 HeadingToDirection(float heading)
        {
            double r = heading * Math.PI / 180.0;
            return new Vector3((float)-Math.Sin(r), (float)Math.Cos(r), 0f);
        }

        public static Blip GetWaypoint() { return _waypoint != null && _waypoint.Exists() ? _waypoint : null; }

        public static void SetWaypoint(float x, float y)
        {
            ClearWaypoint();
            _waypoint = Blip.Create(new Vector3(x, y, 0f), BlipType.Coord, BlipIcon.Misc_Waypoint, BlipColor.White);
        }

        public static void ClearWaypoint()
        {
            if (_waypoint != null) _waypoint.Delete();
            _waypoint = null;
        }

        // The gameplay camera sits 6 m behind and 2 m above the player, looking at the player; an activated
        // script camera takes its place.
        public static Camera CurrentCamera
        {
            get
            {
                if (ActiveCamera != null) return ActiveCamera;
                Ped me = LocalPlayer.Character;
                Vector3 at = me.Position, f = HeadingToDirection(me.Heading);
                return new Camera
                {
                    Position = new Vector3(at.X - f.X * 6f, at.Y - f.Y * 6f, at.Z + 2f),
                    Rotation = new Vector3((float)(-Math.Atan2(2, 6) * 180.0 / Math.PI), 0f, me.Heading),
                };
            }
        }
    }

    public sealed class Camera
    {
        public Vector3 Position { get; set; }
        // Pitch, roll, heading in degrees.
        public Vector3 Rotation { get; set; }
        public float FOV { get; set; } = 45f;
        public bool isActive { get { return Game.ActiveCamera == this; } }

        public Vector3 Direction
        {
            get
            {
                double p = Rotation.X * Math.PI / 180.0, h = Rotation.Z * Math.PI / 180.0;
                return new Vector3((float)(-Math.Sin(h) * Math.Cos(p)), (float)(Math.Cos(h) * Math.Cos(p)), (float)Math.Sin(p));
            }
        }

        public void Activate() { Game.ActiveCamera = this; }
        public void Deactivate() { if (isActive) Game.ActiveCamera = null; }
        /// <summary>
        /// Only deactivates, so the object can be activated again, whereas the game destroys a
        /// camera on Delete.
        /// </summary>
        public void Delete() { Deactivate(); }
    }

    public abstract class Script : IDisposable
    {
        /// <summary>
        /// Interval is only stored: Tick fires only when RaiseTick is called, unlike the script
        /// hook, which raises Tick every Interval milliseconds.
        /// </summary>
        public int Interval { get; set; }
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event GraphicsEventHandler PerFrameDrawing;

        public void RaiseTick() { Tick?.Invoke(this, EventArgs.Empty); }
        public void RaiseKeyDown(KeyEventArgs e) { KeyDown?.Invoke(this, e); }
        public void RaisePerFrameDrawing(GraphicsEventArgs e) { PerFrameDrawing?.Invoke(this, e); }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }

    // The frontend sounds played, by name, in order, so tests can read the cues.
    public static class Audio
    {
        public static readonly List<string> Played = new List<string>();
    }
}
