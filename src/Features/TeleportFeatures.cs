using System;
using GTA;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Spawning;

namespace JalraNix.IVVaultMenu.Features
{
    // Every teleport path, kept separate from the spawn flow: a teleport is not a spawn and never
    // despawns anything. All moves go through SafeTeleport.
    internal sealed class TeleportFeatures
    {
        // Teleport length, radius of the "nearest vehicle" search and the height above the current
        // position the "ground" probe starts from.
        private const float ForwardMeters = 5f;
        private const float UpMeters = 10f;
        private const float NearestVehicleRadius = 50f;
        private const float GroundProbeAbove = 2f;

        // Fixed on-screen notice length.
        private const int NoticeMs = 3000;

        private readonly Toast _toast;
        private readonly SurfaceProbe _probe;
        private readonly SafeTeleport _teleport;

        public TeleportFeatures(MenuSettings settings, Toast toast, SurfaceProbe probe, SafeTeleport teleport)
        {
            // settings is accepted, but no teleport rule currently depends on a setting.
            _toast = toast;
            _probe = probe;
            _teleport = teleport;
        }

        public SafeTeleport Teleport { get { return _teleport; } }

        public void ToWaypoint()
        {
            Vector3 target;
            string note;
            if (!MapBlips.TryGetWaypoint(out target, out note))
            {
                _toast.Say("toast.nowaypoint");
                // The search note is logged even when no waypoint is found.
                Log.Write("Teleport [waypoint] refused: no waypoint set (" + note + ")");
                return;
            }
            // Only X and Y are given here, unlike ToSpot, so the landing height is not fixed by
            // this request.
            _teleport.Go(new TeleportRequest {
                X = target.X, Y = target.Y, Source = "waypoint", Note = "waypoint found by " + note,
                Done = Strings.T("toast.teleported") });
        }

        public void ToObjective()
        {
            var player = GameHelpers.PlayerPed();
            // With no player ped the call does nothing and shows no notice.
            if (player == null) return;

            Vector3 target;
            string note;
            if (!MapBlips.TryGetObjective(player.Position, out target, out note))
            {
                _toast.Say("toast.noobjective");
                Log.Write("Teleport [objective] refused: no mission objective on the map");
                return;
            }
            _teleport.Go(new TeleportRequest {
                X = target.X, Y = target.Y, Source = "objective", Note = note,
                Done = Strings.T("toast.tp.objective") });
        }

        // A stored menu destination: an explicit height and heading, so the spot is exact rather than
        // probed. Source and name travel in the request so a failure names the place.
        public void ToSpot(string source, string name, float x, float y, float z, float heading)
        {
            _teleport.Go(new TeleportRequest {
                X = x, Y = y, Z = z, Heading = heading,
                Source = source, Note = name, Done = Strings.T("toast.tp.place", name) });
        }

        // Undo one step. The snapshot being restored is consumed; going back does not push itself
        // onto the history, so "Back to previous" twice in a row keeps stepping further back.
        public void ToPrevious()
        {
            SavedSpot spot;
            // An empty history shows a notice for a fixed NoticeMs rather than going through Say.
            if (!_teleport.History.TryPop(out spot))
            {
                _toast.Show(Strings.T("toast.tp.noprevious"), NoticeMs);
                return;
            }

            _teleport.Go(new TeleportRequest {
                X = spot.X, Y = spot.Y, Z = spot.Z, Heading = spot.Heading,
                Source = "previous", SkipHistory = true, Done = Strings.T("toast.tp.previous") });
        }

        public void MoveUp()
        {
            var me = GameHelpers.PlayerPed();
            if (me == null) return;

            // The driven vehicle's position is used when there is one, so the height is measured
            // from what actually moves.
            Vector3 here = MoverPosition(me);
            // The target is ten metres above the measured feet height, so feet at 10.0 give
            // 20.0. ExactZ is set because this height is already decided here.
            _teleport.Go(new TeleportRequest {
                X = here.X, Y = here.Y, Z = _probe.FeetHeight(here) + UpMeters,
                Source = "up", Local = true, ExactZ = true, Done = Strings.T("toast.tp.up") });
        }

        // Starts GroundProbeAbove above the current position, so a player standing on a slope lands
        // on the ground below.
        public void ToGround()
        {
            var me = GameHelpers.PlayerPed();
            if (me == null) return;

            Vector3 here = MoverPosition(me);
            // No ExactZ here, so the height is only where the search starts. At Z 50 it starts at
            // 52.
            _teleport.Go(new TeleportRequest {
                X = here.X, Y = here.Y, Z = here.Z + GroundProbeAbove,
                Source = "ground", Local = true, Done = Strings.T("toast.tp.ground") });
        }

        // Moves ForwardMeters ahead at the player's own level; see TeleportRules.Ahead for the
        // refusals.
        public void Forward()
        {
            var me = GameHelpers.PlayerPed();
            if (me == null) return;

            Vehicle mine = GameHelpers.DrivenVehicle(me);
            Vector3 from = mine != null ? mine.Position : me.Position;
            // OneAhead is an offset in the mover's own frame, so this point lies one unit in front
            // of the vehicle or ped.
            Vector3 ahead = mine != null ? mine.GetOffsetPosition(OneAhead) : me.GetOffsetPosition(OneAhead);

            float fx, fy;
            // When no flat direction comes out of the two points, the call ends with no notice and
            // no log.
            if (!GameHelpers.FlatDirection(from, ahead, out fx, out fy))
                return;

            // TeleportRules measures every step and fall from this feet height, not from the
            // body's position.
            float feetZ = _probe.FeetHeight(from);
            LandingResult landing = TeleportRules.Ahead(
                _probe, from.X, from.Y, feetZ, fx, fy, ForwardMeters);

            if (landing.Verdict != Landing.Ok)
            {
                _toast.Say(landing.MessageKey);
                Log.Write("Teleport [forward] refused (" + landing.Verdict + ") at "
                          + GameHelpers.Coordinates(from.X, from.Y));
                return;
            }

            // The target is five metres along the flat direction. From (100, 200) facing +X this
            // gives (105, 200), at the height TeleportRules chose.
            _teleport.Go(new TeleportRequest {
                X = from.X + fx * ForwardMeters, Y = from.Y + fy * ForwardMeters, Z = landing.Z,
                Source = "forward", Local = true, ExactZ = true, Done = Strings.T("toast.tp.forward") });
        }

        // Gathers vehicles near the player, picks the nearest usable one and a free seat in it, and
        // only then asks SafeTeleport to move.
        public void IntoNearestVehicle()
        {
            var me = GameHelpers.PlayerPed();
            if (me == null) return;

            // CurrentVehicle is used, not DrivenVehicle, so the vehicle the player sits in is
            // skipped even when riding as a passenger.
            Vehicle mine = GameHelpers.CurrentVehicle(me);
            Vector3 at = me.Position;

            Vehicle nearest = null;
            float nearestDist = float.MaxValue;
            // Only a strictly nearer vehicle replaces the current pick, so on a tie the first one
            // found stays.
            foreach (var candidate in World.GetVehicles(at, NearestVehicleRadius))
            {
                if (candidate == null || !candidate.Exists() || candidate == mine) continue;
                if (candidate.Model.isTrain) continue;

                float dist = candidate.Position.DistanceTo(at);
                if (dist >= nearestDist) continue;
                nearestDist = dist;
                nearest = candidate;
            }

            if (nearest == null)
            {
                _toast.Say("toast.tp.novehicle");
                return;
            }

            // The driver's seat is preferred. Only the nearest vehicle is tried, so when it is
            // full, no farther vehicle is considered.
            VehicleSeat seat = nearest.isSeatFree(VehicleSeat.Driver)
                ? VehicleSeat.Driver : nearest.GetFreePassengerSeat();
            if (seat == VehicleSeat.None)
            {
                _toast.Say("toast.tp.full");
                return;
            }

            _teleport.IntoVehicle(me, nearest, seat, Strings.T("toast.tp.vehicle"));
        }

        private readonly static Vector3 OneAhead = new Vector3(0f, 1f, 0f);

        // The vehicle the player drives moves along with them; otherwise the ped itself is moved.
        private static Vector3 MoverPosition(Ped me)
        {
            var mine = GameHelpers.DrivenVehicle(me);
            return mine != null ? mine.Position : me.Position;
        }

        public bool TryGetHere(out SavedSpot spot)
        {
            spot = default(SavedSpot);

            var me = GameHelpers.PlayerPed();
            if (me == null) return false;

            // In a car the car is the thing at the spot, so the car is what is recorded.
            var mine = GameHelpers.CurrentVehicle(me);
            Vector3 at = mine != null ? mine.Position : me.Position;

            spot = new SavedSpot {
                X = at.X,
                Y = at.Y,
                Z = _probe.FeetHeight(at),
                Heading = mine != null ? mine.Heading : me.Heading };

            // A position that cannot be written down is not a destination.
            return !float.IsNaN(spot.X) && Math.Abs(spot.X) < float.MaxValue;
        }
    }
}
