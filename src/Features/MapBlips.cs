using System;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// Finding the points that were put down on the map.
    /// </summary>
    internal static class MapBlips
    {
        /// <summary>The kinds of blip an objective can be.</summary>
        private static readonly GTA.BlipType[] ObjectiveTypes =
        {
            GTA.BlipType.Coord,
            GTA.BlipType.Car,
            GTA.BlipType.Char,
            GTA.BlipType.Object,
            GTA.BlipType.Pickup,
        };

        /// <summary>
        /// The map's waypoint. Game.GetWaypoint is asked first; only when it
        /// finds none is a coordinate blip with the waypoint icon looked for.
        /// </summary>
        public static bool TryGetWaypoint(out GTA.Vector3 target, out string how)
        {
            target = new GTA.Vector3();
            GTA.Blip blip = null;
            how = "Game.GetWaypoint";
            // A failing GetWaypoint is logged and the code falls through to the blip search.
            try { blip = GTA.Game.GetWaypoint(); }
            catch (Exception exception) { Log.Write("Game.GetWaypoint failed: " + exception.Message); }

            // A blip that is null or no longer exists counts as no waypoint.
            if (!Usable(blip))
            {
                how = "coordinate blip with the waypoint icon";
                blip = null;
                // The first waypoint-icon blip found is taken. Distance does not matter here.
                foreach (GTA.Blip b in Blips(GTA.BlipType.Coord))
                    if (Usable(b) && b.Icon == GTA.BlipIcon.Misc_Waypoint) { blip = b; break; }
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
        public static bool TryGetObjective(GTA.Vector3 from, out GTA.Vector3 target, out string how)
        {
            target = new GTA.Vector3();
            how = null;
            GTA.Blip best = null;
            GTA.Blip fallback = null;
            float bestDistance = float.MaxValue;
            float fallbackDistance = float.MaxValue;
            foreach (GTA.BlipType type in ObjectiveTypes)
                foreach (GTA.Blip blip in Blips(type))
                {
                    // The waypoint is excluded, so an objective search never returns it.
                    if (!Usable(blip) || Safe(() => blip.Icon) == GTA.BlipIcon.Misc_Waypoint) continue;
                    GTA.Vector3 position = blip.Position;
                    if (position.X == 0f && position.Y == 0f) continue;

                    float distance = position.DistanceTo(from);
                    // A blip can count in both lists. An icon match always wins, even when a
                    // yellow or orange blip is nearer. Ties keep the one found first, following
                    // the order of ObjectiveTypes.
                    if (IsObjectiveIcon(Safe(() => blip.Icon)) && distance < bestDistance) { bestDistance = distance; best = blip; }
                    GTA.BlipColor colour = Safe(() => blip.Color);
                    if ((colour == GTA.BlipColor.Yellow || colour == GTA.BlipColor.Orange)
                        && distance < fallbackDistance) { fallbackDistance = distance; fallback = blip; }
                }
            GTA.Blip chosen = best ?? fallback;
            if (chosen == null) return false;
            target = chosen.Position;
            how = (best != null ? "objective icon " + chosen.Icon : "yellow blip") + ", " + chosen.Type;
            return true;
        }

        // The destination and objective icons.
        private static bool IsObjectiveIcon(GTA.BlipIcon icon)
        {
            return icon == GTA.BlipIcon.Misc_Destination
                || icon == GTA.BlipIcon.Misc_Destination1
                || icon == GTA.BlipIcon.Misc_Destination2
                || icon == GTA.BlipIcon.Misc_Objective
                || icon == GTA.BlipIcon.Misc_Objective1
                || icon == GTA.BlipIcon.Misc_Objective2;
        }

        private static GTA.Blip[] Blips(GTA.BlipType type)
        {
            // A null result becomes an empty array, so the loops need no null check.
            try { return GTA.Blip.GetAllBlipsOfType(type) ?? new GTA.Blip[0]; }
            catch (Exception exception) { Log.Write("Reading " + type + " blips failed: " + exception.Message); return new GTA.Blip[0]; }
        }

        private static bool Usable(GTA.Blip blip)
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
