using System;
using System.Globalization;
using GTA;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Spawning;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// Moves the vehicle the player drives, else the player, and lands it on a surface. A local or
    /// exact request lands at once; a far one holds the mover at the target while the world loads
    /// there, then lands, or puts the mover back once MenuSettings.TeleportTimeoutMs runs out.
    /// </summary>
    internal sealed class SafeTeleport
    {
        // A ped's Position stands 1 m above its feet, a vehicle's half a metre above its wheels.
        private const float PedAboveFeet = 1f;
        private const float VehicleAboveFeet = 0.5f;

        // A target with no height is searched from far above any roof; a stored height from a little
        // above it, so a floor under a roof is found rather than the roof.
        private const float NoHeightProbe = 1000f;
        private const float ProbeAbove = 2f;

        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        private readonly SurfaceProbe _probe;
        private readonly PositionHistory _history = new PositionHistory();

        // The mover of the latest request and where it stood before it.
        private Ped _ped;
        private Vehicle _vehicle;
        private Vector3 _from;
        private SavedSpot _origin;

        // The far request being held, null when none, with its search height and start time.
        private TeleportRequest _pending;
        private float _searchZ;
        private int _startedAt;

        public SafeTeleport(MenuSettings settings, Toast toast, SurfaceProbe probe)
        {
            _settings = settings;
            _toast = toast;
            _probe = probe;
        }

        /// <summary>The spots left by earlier moves, newest last.</summary>
        public PositionHistory History { get { return _history; } }

        /// <summary>The held request and how long it has waited, or null when nothing is held.</summary>
        public string DebugLine
        {
            get
            {
                if (_pending == null) return null;
                return Label(_pending) + " waiting for ground at " + GameHelpers.Coordinates(_pending.X, _pending.Y)
                       + ": " + unchecked(Environment.TickCount - _startedAt) + " / " + _settings.TeleportTimeoutMs + " ms";
            }
        }

        public void Go(TeleportRequest request)
        {
            // A new request replaces a held one, which goes back first so the origin stays true.
            Cancel("a new teleport");
            var me = GameHelpers.PlayerPed();
            if (me == null) return;
            Remember(me);

            if (request.Local || request.ExactZ)
            {
                LandingResult landing = request.ExactZ && request.Z.HasValue
                    ? new LandingResult { Verdict = Landing.Ok, Z = request.Z.Value }
                    : Surface(request.X, request.Y, request.Z ?? NoHeightProbe);
                if (landing.Verdict != Landing.Ok)
                {
                    _toast.Say(landing.MessageKey);
                    Log.Write(Label(request) + " refused: no surface at "
                              + GameHelpers.Coordinates(request.X, request.Y));
                    return;
                }
                Land(request, landing.Z);
                return;
            }

            // Far: frozen at the search height over the target until Update finds the surface.
            _pending = request;
            _searchZ = request.Z.HasValue ? request.Z.Value + ProbeAbove : NoHeightProbe;
            _startedAt = Environment.TickCount;
            Place(request.X, request.Y, _searchZ, null);
            SetFrozen(true);
            _toast.Show(Strings.T("toast.tp.loading"), _settings.TeleportTimeoutMs);
        }

        /// <summary>Probes for the held request's surface; lands on it, or gives up after the timeout.</summary>
        public void Update(bool menuOpen)
        {
            // menuOpen is accepted, but the hold runs the same with the menu open or closed.
            if (_pending == null) return;

            LandingResult landing = Surface(_pending.X, _pending.Y, _searchZ);
            if (landing.Verdict == Landing.Ok)
            {
                TeleportRequest request = _pending;
                _pending = null;
                SetFrozen(false);
                Land(request, landing.Z);
                return;
            }

            if (unchecked(Environment.TickCount - _startedAt) < _settings.TeleportTimeoutMs) return;
            PutBack("found no surface in " + _settings.TeleportTimeoutMs + " ms");
            _toast.Say("toast.tp.cant");
        }

        /// <summary>Puts a held mover back where it was; does nothing when nothing is held.</summary>
        public void Cancel(string why)
        {
            if (_pending != null) PutBack("cancelled (" + why + ")");
        }

        /// <summary>Seats the player in the vehicle, the spot left going on the history.</summary>
        public void IntoVehicle(Ped me, Vehicle vehicle, VehicleSeat seat, string done)
        {
            Cancel("a new teleport");
            Remember(me);
            _history.Push(_origin);
            me.WarpIntoVehicle(vehicle, seat);
            _toast.Show(done);
            Log.Write("Teleport [vehicle] into the " + seat + " seat at "
                      + GameHelpers.Coordinates(vehicle.Position.X, vehicle.Position.Y));
        }

        private void Remember(Ped me)
        {
            _ped = me;
            _vehicle = GameHelpers.DrivenVehicle(me);
            _from = _vehicle != null ? _vehicle.Position : me.Position;
            _origin = new SavedSpot {
                X = _from.X, Y = _from.Y, Z = _probe.FeetHeight(_from),
                Heading = _vehicle != null ? _vehicle.Heading : me.Heading };
        }

        // Water counts over the ground as TeleportGround.WaterCounts decides; no surface is NoGround.
        private LandingResult Surface(float x, float y, float fromZ)
        {
            float? ground = _probe.Ground(x, y, fromZ);
            float? water = _probe.Water(x, y, fromZ);
            float? surface = TeleportGround.WaterCounts(ground, water) ? water : ground;
            return surface.HasValue
                ? new LandingResult { Verdict = Landing.Ok, Z = surface.Value }
                : new LandingResult { Verdict = Landing.NoGround };
        }

        private void Land(TeleportRequest request, float feetZ)
        {
            if (!request.SkipHistory) _history.Push(_origin);
            Place(request.X, request.Y, feetZ, request.Heading);
            _toast.Show(request.Done);
            Log.Write(Label(request) + " landed at " + GameHelpers.Coordinates(request.X, request.Y)
                      + ", feet at " + feetZ.ToString("0.0", CultureInfo.InvariantCulture));
        }

        private void PutBack(string why)
        {
            Log.Write(Label(_pending) + " " + why + "; put back at " + GameHelpers.Coordinates(_from.X, _from.Y));
            _pending = null;
            SetFrozen(false);
            MoveTo(_from, _origin.Heading);
        }

        private void Place(float x, float y, float feetZ, float? heading)
        {
            MoveTo(new Vector3(x, y, feetZ + (_vehicle != null ? VehicleAboveFeet : PedAboveFeet)), heading);
        }

        private void MoveTo(Vector3 position, float? heading)
        {
            if (_vehicle != null)
            {
                _vehicle.Position = position;
                if (heading.HasValue) _vehicle.Heading = heading.Value;
            }
            else
            {
                _ped.Position = position;
                if (heading.HasValue) _ped.Heading = heading.Value;
            }
        }

        private void SetFrozen(bool held)
        {
            if (_vehicle != null) _vehicle.FreezePosition = held;
            else _ped.FreezePosition = held;
        }

        private static string Label(TeleportRequest request)
        {
            return "Teleport [" + request.Source + "]" + (string.IsNullOrEmpty(request.Note) ? "" : " " + request.Note);
        }
    }
}
