/*
 * Decides how the spawn marker looks and what it says. ColorFor turns a preview state and spawn
 * kind into a MarkerColor, Paint turns that into a see-through Color, and ReasonKey turns a
 * placement Verdict into a text key. ColorFor returns null for any state it does not list, such as
 * Idle, which leaves no colour to draw.
 */
using System;
using System.Drawing;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// The arrow's colour and the reason it gives, decided in one place.
    /// </summary>
    internal static class MarkerRules
    {
        /// <summary>
        /// Alpha 110 out of 255 is shared by all four colours below, so every marker is drawn
        /// partly see-through.
        /// </summary>
        public const int Alpha = 110;

        public static readonly Color Green = Color.FromArgb(Alpha, 70, 200, 100);
        public static readonly Color Red = Color.FromArgb(Alpha, 225, 60, 50);
        public static readonly Color Blue = Color.FromArgb(Alpha, 60, 140, 235);
        public static readonly Color Amber = Color.FromArgb(Alpha, 224, 165, 72);

        /// <summary>
        /// True only when all four hold: the marker is enabled, a session is running, the player is
        /// on foot and nothing is finished.
        /// </summary>
        public static bool ShouldShow(bool enabled, bool inSession, bool inVehicle, bool finished)
            => enabled && inSession && !inVehicle && !finished;

        public static MarkerColor? ColorFor(PreviewState state, SpawnKind kind)
        {
            switch (state)
            {
                case PreviewState.Debounce:
                case PreviewState.Loading:
                    return MarkerColor.Checking;
                case PreviewState.Showing:
                    // A boat that fits shows Water, painted blue; every other kind shows Safe,
                    // painted green.
                    return kind == SpawnKind.Boat ? MarkerColor.Water : MarkerColor.Safe;
                case PreviewState.Blocked:
                    return MarkerColor.Blocked;
                default:
                    return null;
            }
        }

        public static Color Paint(MarkerColor color)
        {
            switch (color)
            {
                case MarkerColor.Safe: return Green;
                case MarkerColor.Water: return Blue;
                case MarkerColor.Blocked: return Red;
                // Checking lands here, as does any value without its own case, so waiting shows
                // amber.
                default: return Amber;
            }
        }

        public static string ReasonKey(Verdict verdict)
        {
            switch (verdict)
            {
                case Verdict.OnWater: return "marker.onwater";
                case Verdict.NeedsWater: return "marker.needwater";
                case Verdict.NoHelicopterSpace: return "marker.noheli";
                case Verdict.VehicleInWay: return "marker.vehicle";
                case Verdict.NoGround: return "marker.noground";
                case Verdict.TooSteep: return "marker.steep";
                // Any verdict not listed above, NoRoom included, maps to the no-room key.
                default: return "marker.noroom";
            }
        }

        /// <summary>The circle round the car: its length or width, whichever is longer.</summary>
        public static float Radius(Footprint footprint)
            => Math.Max(footprint.HalfLength, footprint.HalfWidth);
    }
}
