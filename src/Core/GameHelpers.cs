using System;
using System.Globalization;
using GTA;

namespace JalraNix.IVVaultMenu.Core
{
    /// <summary>
    /// Small accessors for the player's ped, the vehicle they are in, flat directions and coordinates.
    /// <para>
    /// The accessors return null rather than throwing when there is no controllable character or vehicle.
    /// </para>
    /// </summary>
    internal static class GameHelpers
    {
        /// <summary>Full health and armor values.</summary>
        public const int FullHealth = 100;
        public const int FullArmor = 100;

        /// <summary>Below one centimetre there is no honest facing left, and a normalized vector that small is noise.</summary>
        private const float MinDirection = 0.01f;

        /// <summary>The local player's ped, or null while there is no controllable character.</summary>
        public static Ped PlayerPed()
        {
            Player player = Game.LocalPlayer;
            if (player == null) return null;

            Ped ped = player.Character;
            return ped == null || !ped.Exists() ? null : ped;
        }

        /// <summary>The vehicle the ped is sitting in, or null on foot.</summary>
        public static Vehicle CurrentVehicle(Ped me)
        {
            if (me == null || !me.isInVehicle()) return null;

            Vehicle vehicle = me.CurrentVehicle;
            return vehicle == null || !vehicle.Exists() ? null : vehicle;
        }

        /// <summary>The vehicle the player is driving, or null when a passenger or on foot.</summary>
        public static Vehicle DrivenVehicle(Ped me)
        {
            Vehicle vehicle = CurrentVehicle(me);
            // A passenger gets null even though CurrentVehicle returns the vehicle.
            return vehicle != null && vehicle.GetPedOnSeat(VehicleSeat.Driver) == me ? vehicle : null;
        }

        /// <summary>The current vehicle, or null with a toast saying the player is on foot.</summary>
        public static Vehicle VehicleOrNotice(Ped me, Toast toast)
        {
            Vehicle vehicle = CurrentVehicle(me);
            if (vehicle == null) toast.Say("toast.onfoot");
            return vehicle;
        }

        /// <summary>
        /// The 2D direction from one point to another, normalized; false when they coincide and there is
        /// nothing to face.
        /// </summary>
        public static bool FlatDirection(Vector3 from, Vector3 ahead, out float x, out float y)
        {
            x = ahead.X - from.X;
            y = ahead.Y - from.Y;
            // Height is ignored. For example, a difference of (3, 4) has length 5 and gives (0.6,
            // 0.8).
            float length = (float)Math.Sqrt(x * x + y * y);
            if (length < MinDirection) return false;

            x /= length;
            y /= length;
            return true;
        }

        /// <summary>Marks the vehicle as the script's own so it can be deleted, then deletes it.</summary>
        public static void DeleteOwned(Vehicle vehicle)
        {
            // ClearArea filters out mission entities before calling this, since the flag is set
            // here only to allow the delete.
            vehicle.isRequiredForMission = true;
            vehicle.Delete();
        }

        /// <summary>Marks the ped as the script's own so it can be deleted, then deletes it.</summary>
        public static void DeleteOwned(Ped ped)
        {
            ped.isRequiredForMission = true;
            ped.Delete();
        }

        /// <summary>The vehicles within the radius that exist and are required for a mission.</summary>
        public static System.Collections.Generic.List<Vehicle> MissionVehiclesNear(Vector3 centre, float radius)
        {
            var found = new System.Collections.Generic.List<Vehicle>();
            foreach (Vehicle vehicle in World.GetVehicles(centre, radius))
            {
                if (vehicle != null && vehicle.Exists() && vehicle.isRequiredForMission) found.Add(vehicle);
            }
            return found;
        }

        /// <summary>A coordinate for display: whole metres, because a decimal is never more precise than the player's aim.</summary>
        public static string Coordinates(float x, float y)
        {
            // The invariant culture keeps a decimal comma from clashing with the ", " separator.
            // "0" rounds to whole metres, e.g. 12.6 shows as "13".
            return x.ToString("0", CultureInfo.InvariantCulture) + ", " + y.ToString("0", CultureInfo.InvariantCulture);
        }
    }
}
