using System;
using GTALibrary = GTA;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// Finding the points that were put down on the map.
    /// </summary>
    internal static class MapBlips
    {
        /// <summary>The kinds of blip an objective can be.</summary>
        private static readonly GTALibrary.BlipType[] ObjectiveTypes =
        {
            GTALibrary.BlipType.Coord,
            GTALibrary.BlipType.Car,
            GTALibrary.BlipType.Char,
            GTALibrary.BlipType.Object,
            GTALibrary.BlipType.Pickup,
        };

        /// <summary>
        /// The map's waypoint. Game.GetWaypoint is asked first; only when it
        /// finds none is a coordinate blip with the waypoint icon looked for.
        /// </summary>
        public static bool TryGetWaypoint(out GTALibrary.Vector3 target, out string how)
        {
            target = new GTALibrary.Vector3();
            GTALibrary.Blip blip = null;
            how = "Game.GetWaypoint";
            // A failing GetWaypoint is logged and the code falls through to the blip search.
            try { blip = GTALibrary.Game.GetWaypoint(); }
            catch (Exception exception) { Log.Write("Game.GetWaypoint failed: " + exception.Message); }

            // A blip that is null or no longer exists counts as no waypoint.
            if (!Usable(blip))
            {
                how = "coordinate blip with the waypoint icon";
                blip = null;
                // The first waypoint-icon blip found is taken. Distance does not matter here.
                foreach (GTALibrary.Blip b in Blips(GTALibrary.BlipType.Coord))
                    if (Usable(b) && b.Icon == GTALibrary.BlipIcon.Misc_Waypoint) { blip = b; break; }
            }
            if (blip == null) { how = "none found"; return false; }
            target = blip.Position;
            // A blip at 0,0 has no real position; teleporting there is not
            // what was asked.
            if (target.X == 0f && target.Y == 0f) { how = "blip at 0,0"; return false; }
            return true;
        }

        /// <summary>
        /// A mission objective. The waypoint is skipped. A blip with an
        /// objective icon is preferred, and a yellow or orange one is taken
        /// otherwise, the nearest one either way.
        /// </summary>
        public static bool TryGetObjective(GTALibrary.Vector3 from, out GTALibrary.Vector3 target, out string how)
        {
            target = new GTALibrary.Vector3();
            how = null;
            GTALibrary.Blip best = null;
            GTALibrary.Blip fallback = null;
            float bestDistance = float.MaxValue;
            float fallbackDistance = float.MaxValue;
            foreach (GTALibrary.BlipType type in ObjectiveTypes)
                foreach (GTALibrary.Blip blip in Blips(type))
                {
                    // The waypoint is excluded, so an objective search never returns it.
                    if (!Usable(blip) || Safe(() => blip.Icon) == GTALibrary.BlipIcon.Misc_Waypoint) continue;
                    GTALibrary.Vector3 position = blip.Position;
                    if (position.X == 0f && position.Y == 0f) continue;

                    float distance = position.DistanceTo(from);
                    // A blip can count in both lists. An icon match always wins, even when a
                    // yellow or orange blip is nearer. Ties keep the one found first, following
                    // the order of ObjectiveTypes.
                    if (IsObjectiveIcon(Safe(() => blip.Icon)) && distance < bestDistance) { bestDistance = distance; best = blip; }
                    GTALibrary.BlipColor colour = Safe(() => blip.Color);
                    if ((colour == GTALibrary.BlipColor.Yellow || colour == GTALibrary.BlipColor.Orange)
                        && distance < fallbackDistance) { fallbackDistance = distance; fallback = blip; }
                }
            GTALibrary.Blip chosen = best ?? fallback;
            if (chosen == null) return false;
            target = chosen.Position;
            how = (best != null ? "objective icon " + chosen.Icon : "yellow blip") + ", " + chosen.Type;
            return true;
        }

        // The destination and objective icons.
        private static bool IsObjectiveIcon(GTALibrary.BlipIcon icon)
        {
            return icon == GTALibrary.BlipIcon.Misc_Destination
                || icon == GTALibrary.BlipIcon.Misc_Destination1
                || icon == GTALibrary.BlipIcon.Misc_Destination2
                || icon == GTALibrary.BlipIcon.Misc_Objective
                || icon == GTALibrary.BlipIcon.Misc_Objective1
                || icon == GTALibrary.BlipIcon.Misc_Objective2;
        }

        private static GTALibrary.Blip[] Blips(GTALibrary.BlipType type)
        {
            // A null result becomes an empty array, so the loops need no null check.
            try { return GTALibrary.Blip.GetAllBlipsOfType(type) ?? new GTALibrary.Blip[0]; }
            catch (Exception exception) { Log.Write("Reading " + type + " blips failed: " + exception.Message); return new GTALibrary.Blip[0]; }
        }

        private static bool Usable(GTALibrary.Blip blip)
        {
            return blip != null && blip.Exists();
        }

        private static T Safe<T>(Func<T> read)
        {
            // A read that throws gives default(T) instead of stopping the whole search.
            try { return read(); }
            catch (Exception) { return default(T); }
        }
    }
}
