using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using GTA;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// The spawn spot on screen: the footprint on the surface, the box the vehicle fills, the
    /// reason when blocked and, with spawn debug on, the probe hits and the machine's numbers.
    /// Update builds the overlay on the tick; DrawOverlay draws whatever was last published.
    /// </summary>
    internal sealed class SpawnMarker
    {
        private const float LineWidth = 2f;
        private const float HitSize = 4f;
        private const float LabelGap = 8f;
        private const float LabelPad = 6f;
        private const float DebugLeft = 20f;
        private const float DebugTop = 100f;
        private const float DebugWidth = 760f;
        private const int CircleSegments = 24;
        private const TextAlignment LeftMiddle = TextAlignment.Left | TextAlignment.VerticalCenter | TextAlignment.SingleLine;
        private const TextAlignment CenterMiddle = TextAlignment.Center | TextAlignment.VerticalCenter | TextAlignment.SingleLine;

        /// <summary>
        /// Replaced whole and never changed once published, so a draw always sees one complete
        /// overlay; null draws nothing.
        /// </summary>
        private MarkerOverlay _overlay;
        private bool _drawFailed;

        /// <summary>Builds and publishes the overlay for this view; the debug info may be null.</summary>
        public void Update(MarkerView view, SpawnDebugInfo debug)
        {
            MarkerOverlay overlay = new MarkerOverlay { Color = MarkerRules.Paint(view.Color) };
            Camera camera = Game.CurrentCamera;
            Vector3 at = camera.Position;
            Vector3 look = camera.Direction;
            Size screen = Game.Resolution;
            ScreenProjection projection = ScreenProjection.From(at.X, at.Y, at.Z, look.X, look.Y, look.Z,
                camera.FOV, screen.Width, screen.Height);

            Point2[] corners = view.Footprint.Corners();
            PointF?[] bottom = new PointF?[corners.Length];
            PointF?[] top = new PointF?[corners.Length];
            for (int i = 0; i < corners.Length; i++)
            {
                bottom[i] = Project(projection, corners[i].X, corners[i].Y, view.Z);
                top[i] = Project(projection, corners[i].X, corners[i].Y, view.Z + view.Height);
            }
            // An edge is kept only when both its ends project, so a refused corner drops its edges.
            for (int i = 0; i < corners.Length; i++)
            {
                int next = (i + 1) % corners.Length;
                AddEdge(overlay.Outline, bottom[i], bottom[next]);
                AddEdge(overlay.Box, top[i], top[next]);
                AddEdge(overlay.Box, bottom[i], top[i]);
            }
            // The circle round the car, on the surface, as a ring of short edges.
            float radius = MarkerRules.Radius(view.Footprint);
            PointF? previous = null;
            for (int i = 0; i <= CircleSegments; i++)
            {
                double angle = 2.0 * Math.PI * i / CircleSegments;
                PointF? point = Project(projection, view.Footprint.CenterX + radius * (float)Math.Cos(angle),
                    view.Footprint.CenterY + radius * (float)Math.Sin(angle), view.Z);
                AddEdge(overlay.Outline, previous, point);
                previous = point;
            }

            if (view.Reason != null)
                PlaceLabel(overlay, view.Reason, bottom, top);

            if (debug != null)
            {
                // The spawner keeps filling its own lists, so the overlay takes copies now.
                if (debug.Hits != null)
                {
                    foreach (ProbeHit hit in debug.Hits)
                    {
                        PointF? point = Project(projection, hit.X, hit.Y, hit.Z);
                        if (point != null)
                            overlay.Hits.Add(new KeyValuePair<PointF, bool>(point.Value, hit.IsWater));
                    }
                }
                overlay.DebugLines.Add("state " + debug.State);
                overlay.DebugLines.Add("models " + debug.ModelsHeld + " (peak " + debug.PeakModelsHeld + "), previews "
                    + debug.Previews + " (peak " + debug.PeakPreviews + ")");
                overlay.DebugLines.Add("feet " + Height(debug.FeetZ) + ", ground " + Height(debug.GroundZ)
                    + ", water " + Height(debug.WaterZ));
                if (debug.Checks != null)
                    overlay.DebugLines.AddRange(debug.Checks);
            }

            _overlay = overlay;
        }

        public void Hide()
        {
            _overlay = null;
        }

        /// <summary>Draws the published overlay, if any. No exception gets out.</summary>
        public void DrawOverlay(GTA.Graphics graphics)
        {
            // Read once, so the null check and the drawing use the same overlay.
            MarkerOverlay overlay = _overlay;
            // After one exception drawing stops for good, so the error is logged once instead of
            // every frame.
            if (overlay == null || _drawFailed) return;
            try
            {
                graphics.Scaling = FontScaling.Pixel;
                foreach (PointF[] edge in overlay.Outline)
                    graphics.DrawLine(edge[0].X, edge[0].Y, edge[1].X, edge[1].Y, LineWidth, overlay.Color);
                foreach (PointF[] edge in overlay.Box)
                    graphics.DrawLine(edge[0].X, edge[0].Y, edge[1].X, edge[1].Y, LineWidth, overlay.Color);
                foreach (KeyValuePair<PointF, bool> hit in overlay.Hits)
                {
                    graphics.DrawRectangle(new RectangleF(hit.Key.X - HitSize / 2f, hit.Key.Y - HitSize / 2f, HitSize, HitSize),
                        hit.Value ? MarkerRules.Blue : Theme.Ivory);
                }

                FontSet font = Theme.Current;
                if (overlay.Label != null)
                {
                    RectangleF box = new RectangleF(overlay.LabelAt.X - LabelPad, overlay.LabelAt.Y,
                        overlay.LabelWidth + LabelPad * 2f, Theme.SmallHeight);
                    graphics.DrawRectangle(box, Theme.CharcoalGlass);
                    graphics.DrawText(overlay.Label, box, CenterMiddle, Theme.Ivory, font.Small);
                }
                for (int i = 0; i < overlay.DebugLines.Count; i++)
                {
                    RectangleF row = new RectangleF(DebugLeft, DebugTop + i * Theme.SmallHeight, DebugWidth, Theme.SmallHeight);
                    graphics.DrawRectangle(row, Theme.CharcoalGlass);
                    graphics.DrawText(overlay.DebugLines[i], row, LeftMiddle, Theme.Ivory, font.Small);
                }
            }
            catch (Exception exception)
            {
                _drawFailed = true;
                Log.Write("Spawn marker could not be drawn: " + exception.Message);
            }
        }

        /// <summary>The label is centred over the projected points, its bottom a gap above the highest.</summary>
        private static void PlaceLabel(MarkerOverlay overlay, string label, PointF?[] bottom, PointF?[] top)
        {
            float left = float.MaxValue, right = float.MinValue, highest = float.MaxValue;
            foreach (PointF?[] level in new[] { bottom, top })
            {
                foreach (PointF? point in level)
                {
                    if (point == null) continue;
                    left = Math.Min(left, point.Value.X);
                    right = Math.Max(right, point.Value.X);
                    highest = Math.Min(highest, point.Value.Y);
                }
            }
            // No corner on screen leaves no place for the label.
            if (highest == float.MaxValue) return;
            overlay.Label = label;
            overlay.LabelWidth = Theme.Current.SmallFit.Width(label);
            overlay.LabelAt = new PointF((left + right - overlay.LabelWidth) / 2f, highest - LabelGap - Theme.SmallHeight);
        }

        private static PointF? Project(ScreenProjection projection, float x, float y, float z)
        {
            float screenX, screenY;
            if (!projection.TryProject(x, y, z, out screenX, out screenY)) return null;
            return new PointF(screenX, screenY);
        }

        private static void AddEdge(List<PointF[]> edges, PointF? from, PointF? to)
        {
            if (from != null && to != null)
                edges.Add(new[] { from.Value, to.Value });
        }

        private static string Height(float? z)
        {
            return z == null ? "none" : z.Value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
