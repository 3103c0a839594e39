using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Spawning;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// Drives the state machine. It only decides when the camera must go
    /// away; <see cref="FreeCamMachine"/> holds the state and makes sure
    /// each step runs once.
    /// </summary>
    internal sealed class FreeCamera : IFreeCamHost
    {
        /// <summary>
        /// Environment variables belong to the game process, so this one outlives a script reload.
        /// It is set while the character is held and cleared when it is let go, which lets
        /// ReleaseOrphan tell that a previous session ended with the character still frozen.
        /// </summary>
        private const string HeldVariable = "IVVAULT_FREECAM";
        /// <summary>
        /// Degrees per unit of mouse movement. A move of 50 units turns the view 10 degrees.
        /// </summary>
        private const float MouseDegrees = 0.2f;
        /// <summary>
        /// At the 0.1 s frame cap an arrow key turns the view at most 9 degrees in one frame.
        /// </summary>
        private const float ArrowDegreesPerSecond = 90f;

        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        private readonly UtilityFeatures _utility;
        private readonly SafeTeleport _teleport;
        private readonly FreeCamMachine _machine;

        private Camera _camera;
        private Ped _heldPed;
        private Vehicle _heldVehicle;
        private float _x;
        private float _y;
        private float _z;
        private float _pitch;
        private float _heading;
        private int _lastFrame;
        private bool _teleportRequested;
        private bool _mouseWorks = true;

        public FreeCamera(MenuSettings settings, Toast toast, UtilityFeatures utility,
                          SafeTeleport teleport)
        {
            _settings = settings;
            _toast = toast;
            _utility = utility;
            _teleport = teleport;
            _machine = new FreeCamMachine(this);
        }

        // ----- What the menu reports ---------------------------------------

        /// <summary>
        /// Whether the toggle is on. It is the player's setting, and it stays
        /// on until the player turns it off or a rule forces it off, so a
        /// death or an arrest never resurrects the camera on its own.
        /// </summary>
        public bool Wanted { get; set; }

        /// <summary>
        /// Raised after a real stop, and also when a start fails, so the menu can turn its toggle
        /// off.
        /// </summary>
        public Action Stopped { get; set; }

        public bool Active
        {
            get { return _machine.Active; }
        }

        public bool NeedsEveryFrame
        {
            // Wanted has to reach Frame so the camera can start, and a pending teleport has to
            // reach it so it can run.
            get { return _machine.Active || Wanted || _teleportRequested; }
        }

        // ----- Between sessions --------------------------------------------

        public static void ReleaseOrphan()
        {
            // Runs only when a previous session left the variable set, so a clean start does
            // nothing here.
            try
            {
                if (Environment.GetEnvironmentVariable(HeldVariable) == null) return;
                // The variable is cleared before the release is tried, so a release that throws is
                // not tried again on every restart.
                Environment.SetEnvironmentVariable(HeldVariable, null);

                // ACTIVATE_SCRIPTED_CAMS switches off every script camera,
                // which is how the camera is let go when this script has
                // lost the reference to it.
                Function.Call("ACTIVATE_SCRIPTED_CAMS", 0, 0);
                Player player = Game.LocalPlayer;
                if (player != null) player.CanControlCharacter = true;

                // The held vehicle's reference went with the old session, so the vehicle the
                // character drives now is the one unfrozen.
                Ped ped = GameHelpers.PlayerPed();
                if (ped != null)
                {
                    ped.FreezePosition = false;
                    Vehicle vehicle = GameHelpers.DrivenVehicle(ped);
                    if (vehicle != null) vehicle.FreezePosition = false;
                }
                Log.Write("Free camera: gameplay camera and control given back after a script restart");
            }
            catch (Exception exception)
            {
                Log.Write("Free camera: could not be released after a script restart: " + exception.Message);
            }
        }

        // ----- The per-frame pass --------------------------------------------

        /// <summary>
        /// Asks for a teleport to the camera position. It happens in the next
        /// <see cref="Frame"/>.
        /// </summary>
        public void RequestTeleport()
        {
            // A request made while the camera is off is dropped at once rather than kept for
            // later.
            if (!_machine.Active)
            {
                _toast.Say("toast.freecam.notactive");
                return;
            }
            _teleportRequested = true;
        }

        public void SetHideHud(bool hide)
        {
            _machine.SetHideHud(hide);
        }

        /// <summary>
        /// Returns true only on the frame the camera starts. The checks run in order: a pending
        /// teleport, then the toggle, then the world's exit reasons.
        /// </summary>
        public bool Frame(Ped me, bool menuOpen)
        {
            // The teleport comes first. It stops the camera and clears Wanted, so it uses up the
            // whole frame.
            if (_teleportRequested)
            {
                _teleportRequested = false;
                if (_machine.Active) TeleportToCamera();
                return false;
            }
            // A start that fails clears Wanted, so it is not tried again on every frame.
            if (Wanted && !_machine.Active) return Begin(me);
            if (!Wanted && _machine.Active) { Stop(FreeCamExit.ToggledOff); return false; }
            if (!_machine.Active) return false;

            // Not being playing is read as an arrest and a faded screen as a cutscene. Each of
            // these ends the camera and turns the toggle off.
            FreeCamExit? why = FreeCamMachine.ExitReason(me != null, me != null && me.isDead,
                                                         IsPlaying(), ScreenFaded());
            if (why.HasValue)
            {
                Stop(why.Value);
                _toast.Say("toast.freecam.off");
                return false;
            }

            // Control is taken back on every frame in case something handed it back while the
            // camera runs.
            KeepHeld();
            // While the menu is open the keys are moving the cursor, so the
            // camera stays put.
            if (menuOpen) _lastFrame = Environment.TickCount;
            else Move();
            return false;
        }

        public void Stop(FreeCamExit why)
        {
            // Wanted and the pending teleport are cleared even when the camera is already off.
            // Stopped fires only on a real change of state.
            _teleportRequested = false;
            Wanted = false;
            if (!_machine.Stop(why)) return;

            Log.Write("Free camera off (" + why + ")");
            if (Stopped != null) Stopped();
        }

        private bool Begin(Ped me)
        {
            // A dead or arrested character, or a faded screen, means the free
            // camera must not be holding the character.
            if (me == null || me.isDead || !IsPlaying() || ScreenFaded() ||
                !_machine.Start(_settings.FreeCamHideHud))
            {
                // Wanted goes back to false so the toggle reads off and no new start is tried on
                // the next frame.
                Wanted = false;
                if (Stopped != null) Stopped();
                _toast.Say("toast.freecam.cant");
                Log.Write("Free camera could not start");
                return false;
            }
            // CreateCamera set _x and _y during Start.
            Log.Write("Free camera on at " + GameHelpers.Coordinates(_x, _y));
            return true;
        }

        // ----- The teleport, decided on the script side --------------------

        private void TeleportToCamera()
        {
            // Stop runs first, so the character is given back and unfrozen before the teleport is
            // asked for. Only X and Y are passed on, not the camera's height.
            float x = _x;
            float y = _y;
            Stop(FreeCamExit.Teleport);
            _teleport.Go(new TeleportRequest
            {
                X = x,
                Y = y,
                Source = "free camera",
                Done = Strings.T("toast.freecam.teleported"),
            });
        }

        // ----- End the camera because the world decided -------------------

        private static bool IsPlaying()
        {
            Player player = Game.LocalPlayer;
            return player != null && player.isPlaying;
        }

        private static bool ScreenFaded()
        {
            // A native that throws counts as not faded, so that failure alone never ends the
            // camera.
            try { return Natives.IsScreenFadedOut(); }
            catch (Exception) { return false; }
        }

        // ----- Holding and giving the character back -----------------------

        private static void KeepHeld()
        {
            // The value is written only when it has to change.
            Player player = Game.LocalPlayer;
            if (player != null && player.CanControlCharacter) player.CanControlCharacter = false;
        }

        private void Move()
        {
            int now = Environment.TickCount;
            // Environment.TickCount wraps around, but int subtraction still gives the right gap. A
            // 250 ms hitch is capped at 0.1 s, so the camera moves no more than one capped step.
            float seconds = Math.Min((now - _lastFrame) / 1000f, FreeCamMotion.MaxFrameSeconds);
            _lastFrame = now;

            FreeCamInput input = ReadInput(seconds);
            // The speed setting is clamped, so an out-of-range value in the settings cannot index
            // past the table.
            FreeCamMotion.Step(ref _x, ref _y, ref _z, ref _pitch, ref _heading, input, seconds,
                               FreeCamSpeed.MetresPerSecond[FreeCamSpeed.Clamp(_settings.FreeCamSpeed)]);
            _camera.Position = new Vector3(_x, _y, _z);
            // Roll is always 0.
            _camera.Rotation = new Vector3(_pitch, 0f, _heading);
        }

        private FreeCamInput ReadInput(float seconds)
        {
            // The keys are joined with an OR rather than added, so two keys
            // that share a purpose can never make it twice as fast.
            //
            // E/Q go up/down because the arrow keys and the mouse are
            // used for the view.
            FreeCamInput input = new FreeCamInput
            {
                Forward = Axis(Keys.W, Keys.S),
                Right = Axis(Keys.D, Keys.A),
                Up = Axis(Keys.E, Keys.Q),
                Fast = Down(Keys.LShiftKey) || Down(Keys.RShiftKey) || Down(Keys.ShiftKey),
                Slow = Down(Keys.LControlKey) || Down(Keys.RControlKey) || Down(Keys.ControlKey),

                TurnRight = Axis(Keys.Right, Keys.Left) * ArrowDegreesPerSecond * seconds,
                LookUp = Axis(Keys.Up, Keys.Down) * ArrowDegreesPerSecond * seconds,
            };

            if (_mouseWorks)
            {
                try
                {
                    // The native writes the mouse movement into these pointers.
                    Pointer dx = (Pointer)0;
                    Pointer dy = (Pointer)0;
                    Function.Call("GET_MOUSE_INPUT", dx, dy);
                    int moveX = (int)dx;
                    int moveY = (int)dy;
                    // Mouse movement is not scaled by seconds, because it already belongs to this
                    // frame.
                    input.TurnRight += moveX * MouseDegrees;
                    input.LookUp -= moveY * MouseDegrees;
                }
                catch (Exception exception)
                {
                    // After one failure the mouse is not tried again, so the log is not filled
                    // every frame. The arrow keys keep working.
                    _mouseWorks = false;
                    Log.Write("Free camera: GET_MOUSE_INPUT unavailable, the arrow keys look around (" +
                              exception.Message + ")");
                }
            }
            return input;
        }

        private float Axis(Keys plus, Keys minus)
        {
            // If both keys are held they cancel to 0.
            return (Down(plus) ? 1f : 0f) - (Down(minus) ? 1f : 0f);
        }

        private bool Down(Keys key)
        {
            // A key bound to the menu or to favourites never moves the camera. If the menu key is
            // E, E does not climb.
            return FreeCamMotion.Usable(key, _settings.MenuKey, _settings.FavoritesKey) &&
                   Game.isKeyPressed(key);
        }

        // ----- The camera itself --------------------------------------------

        public bool CreateCamera()
        {
            try
            {
                // The camera starts where the gameplay camera is, so the view does not jump.
                Camera current = Game.CurrentCamera;
                Vector3 at = current.Position;
                Vector3 look = current.Rotation;

                _x = at.X;
                _y = at.Y;
                _z = at.Z;
                // Pitch is clamped into range, so 95 becomes 89.
                _pitch = Math.Max(-FreeCamMotion.MaxPitch, Math.Min(FreeCamMotion.MaxPitch, look.X));
                _heading = FreeCamMotion.Wrap(look.Z);

                _camera = new Camera();
                _camera.Position = at;
                _camera.Rotation = new Vector3(_pitch, 0f, _heading);
                _camera.Activate();
                // The clock restarts here, so the first Move is not measured from an old time.
                _lastFrame = Environment.TickCount;
                return true;
            }
            catch (Exception exception)
            {
                Log.Write("Free camera: the script camera could not be created: " + exception.Message);
                // Anything half made is torn down. _camera may already point to a camera that was
                // never activated.
                DestroyCamera();
                return false;
            }
        }

        public void DestroyCamera()
        {
            // The field is cleared before anything can throw, so a second call finds nothing to
            // destroy.
            Camera camera = _camera;
            _camera = null;
            if (camera == null) return;

            try { camera.Deactivate(); }
            catch (Exception exception)
            {
                Log.Write("Free camera: Deactivate failed, switching scripted cameras off: " + exception.Message);
                // A camera we could not deactivate must not keep rendering.
                try { Function.Call("ACTIVATE_SCRIPTED_CAMS", 0, 0); }
                catch (Exception inner)
                {
                    Log.Write("Free camera: ACTIVATE_SCRIPTED_CAMS failed: " + inner.Message);
                }
            }
            // Delete is tried even when Deactivate failed.
            try { camera.Delete(); }
            catch (Exception exception)
            {
                Log.Write("Free camera: the script camera could not be deleted: " + exception.Message);
            }
        }

        public void SetPlayerHeld(bool held)
        {
            if (held)
            {
                // The ped and vehicle are taken once, at hold time. The release uses these same
                // references.
                _heldPed = GameHelpers.PlayerPed();
                _heldVehicle = GameHelpers.DrivenVehicle(_heldPed);
                // This marks the character as held for ReleaseOrphan in case the script restarts.
                Environment.SetEnvironmentVariable(HeldVariable, "1");
            }
            else
            {
                Environment.SetEnvironmentVariable(HeldVariable, null);
            }

            // The ped and the vehicle are remembered, not looked up again: if
            // the player stepped out while the camera was on, freezing the
            // *current* vehicle would freeze the wrong one and leave the old
            // one held in the air.
            try { if (_heldPed != null && _heldPed.Exists()) _heldPed.FreezePosition = held; }
            catch (Exception exception)
            {
                Log.Write("Free camera: the player could not be " + (held ? "frozen" : "unfrozen") + ": " +
                          exception.Message);
            }
            try { if (_heldVehicle != null && _heldVehicle.Exists()) _heldVehicle.FreezePosition = held; }
            catch (Exception exception)
            {
                Log.Write("Free camera: the vehicle could not be " + (held ? "frozen" : "unfrozen") + ": " +
                          exception.Message);
            }
            try { Player player = Game.LocalPlayer; if (player != null) player.CanControlCharacter = !held; }
            catch (Exception exception)
            {
                Log.Write("Free camera: player control could not be " + (held ? "taken" : "given back") +
                          ": " + exception.Message);
            }
            // The references are dropped only on release, so a later hold takes fresh ones.
            if (!held) { _heldPed = null; _heldVehicle = null; }
        }

        public void SetHudHidden(bool hidden)
        {
            _utility.SetFreeCameraHud(hidden);
        }
    }

    /// <summary>
    /// The decisions of the free camera: starting, stopping and hiding the
    /// HUD. <see cref="IFreeCamHost"/> does the game side.
    /// </summary>
    internal sealed class FreeCamMachine
    {
        private readonly IFreeCamHost _host;

        public FreeCamMachine(IFreeCamHost host)
        {
            _host = host;
        }

        public bool Active { get; private set; }

        public bool HudHidden { get; private set; }

        public FreeCamExit? LastExit { get; private set; }

        public bool Start(bool hideHud)
        {
            if (Active) return true;
            // The camera is created before Active is set, so a failure leaves nothing to undo.
            if (!_host.CreateCamera()) return false;

            Active = true;
            LastExit = null;
            _host.SetPlayerHeld(true);
            // This runs after Active is set, because SetHideHud does nothing while inactive.
            SetHideHud(hideHud);
            return true;
        }

        public void SetHideHud(bool hide)
        {
            // The HUD is hidden only while the camera runs, and a repeated value is not sent to
            // the host again.
            if (!Active || hide == HudHidden) return;
            HudHidden = hide;
            _host.SetHudHidden(hide);
        }

        /// <returns>False when the camera was already off.</returns>
        public bool Stop(FreeCamExit why)
        {
            if (!Active) return false;
            // Active goes false before any host call, so a call made from Stopped, or a second
            // Stop, finds the camera off.
            Active = false;
            LastExit = why;
            _host.DestroyCamera();
            // The character is given back whatever the reason, including an
            // arrest and a death.
            _host.SetPlayerHeld(false);
            if (HudHidden)
            {
                HudHidden = false;
                _host.SetHudHidden(false);
            }
            return true;
        }

        /// <summary>
        /// Why the camera should stop on its own, or null while it should stay.
        /// A ped that is gone is gone, a dead one is very likely not playing either.
        /// </summary>
        public static FreeCamExit? ExitReason(bool playerExists, bool dead, bool playing, bool screenFaded)
        {
            // The first match wins. A character that is dead and also not playing exits as Death,
            // not Arrest.
            if (!playerExists) return FreeCamExit.PlayerGone;
            if (dead) return FreeCamExit.Death;
            if (!playing) return FreeCamExit.Arrest;
            if (screenFaded) return FreeCamExit.Cutscene;
            return null;
        }
    }

    /// <summary>
    /// Where the camera is and where it is allowed to go.
    /// </summary>
    internal static class FreeCamMotion
    {
        public const float FastFactor = 4f;
        public const float SlowFactor = 0.25f;

        /// <summary>Just shy of vertical.</summary>
        public const float MaxPitch = 89f;

        /// <summary>A frame that lasted longer moves the camera only this far in time.</summary>
        public const float MaxFrameSeconds = 0.1f;

        /// <summary>
        /// Moves the camera for one frame. Forward follows the pitch, so
        /// looking down and pressing forward moves the camera down along
        /// the view.
        /// </summary>
        /// <param name="metresPerSecond">The mode's speed.</param>
        public static void Step(ref float x, ref float y, ref float z,
                                ref float pitch, ref float heading,
                                FreeCamInput input, float seconds, float metresPerSecond)
        {
            // Turning right lowers the heading. 10 - 20 gives -10, which wraps to 350.
            heading = Wrap(heading - input.TurnRight);
            pitch = Math.Max(-MaxPitch, Math.Min(MaxPitch, pitch + input.LookUp));

            // Rotation is applied even when no time has passed; only movement needs time.
            if (seconds <= 0f) return;

            // At 12 m/s with Fast held and 0.05 s, the camera moves 12 × 4 × 0.05 = 2.4 m. Fast
            // and Slow together give 12 × 4 × 0.25 = 12 m/s.
            float distance = metresPerSecond *
                             (input.Fast ? FreeCamMotion.FastFactor : 1f) *
                             (input.Slow ? FreeCamMotion.SlowFactor : 1f) *
                             Math.Min(seconds, FreeCamMotion.MaxFrameSeconds);

            double radians = heading * Math.PI / 180.0;
            double pitchRadians = pitch * Math.PI / 180.0;
            // At heading 0 forward is +Y, and at heading 90 it is -X. Pitch shortens the
            // horizontal part and adds height.
            float forwardX = (float)(-Math.Sin(radians) * Math.Cos(pitchRadians));
            float forwardY = (float)(Math.Cos(radians) * Math.Cos(pitchRadians));
            float forwardZ = (float)Math.Sin(pitchRadians);
            // Right stays level whatever the pitch. At heading 0 it is +X.
            float rightX = (float)Math.Cos(radians);
            float rightY = (float)Math.Sin(radians);

            x += (forwardX * input.Forward + rightX * input.Right) * distance;
            y += (forwardY * input.Forward + rightY * input.Right) * distance;
            // Up is straight up in world terms, not along the view.
            z += (forwardZ * input.Forward + input.Up) * distance;
        }

        public static float Wrap(float heading)
        {
            // In C#, % keeps the sign, so -30 stays -30 and needs the added 360 to become 330. 370
            // becomes 10.
            heading %= 360f;
            return heading < 0f ? heading + 360f : heading;
        }

        /// <summary>
        /// Whether the camera may use <paramref name="key"/>: the menu key and
        /// the favourites key keep their own meaning.
        /// </summary>
        public static bool Usable(Keys key, Keys menuKey, Keys favoritesKey)
        {
            return key != menuKey && key != favoritesKey;
        }
    }

    /// <summary>
    /// The speeds the free camera can be set to, with the language key of each.
    /// </summary>
    internal static class FreeCamSpeed
    {
        /// <summary>
        /// Index 1 is 12 m/s. Keys lists the language keys in the same order as MetresPerSecond.
        /// </summary>
        public const int DefaultIndex = 1;

        public static readonly float[] MetresPerSecond = { 4f, 12f, 40f };

        public static readonly List<string> Keys = new List<string> { "speed.slow", "speed.normal", "speed.fast" };

        /// <summary>
        /// -1 becomes 0 and 5 becomes 2.
        /// </summary>
        public static int Clamp(int index)
        {
            if (index < 0) return 0;
            return index < MetresPerSecond.Length ? index : MetresPerSecond.Length - 1;
        }
    }
}
