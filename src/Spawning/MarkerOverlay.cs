/*
 * Holds the colors, label, outline, box, probe hits and debug lines for one drawing of the spawn
 * marker.
 */
using System.Collections.Generic;
using System.Drawing;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>Draw data for the marker overlay.</summary>
    internal sealed class MarkerOverlay
    {
        public Color Color;
        public string Label;
        public float LabelWidth;
        public PointF LabelAt;
        public List<PointF[]> Outline = new List<PointF[]>();
        public readonly List<PointF[]> Box = new List<PointF[]>();
        /// <summary>
        /// Each hit pairs a screen point with a flag.
        /// </summary>
        public readonly List<KeyValuePair<PointF, bool>> Hits = new List<KeyValuePair<PointF, bool>>();
        public readonly List<string> DebugLines = new List<string>();
    }
}
