/*
 * Models a rotated rectangle on the map, a center, a unit-length facing axis and half sizes, and
 * turns it into point tests, corners and sampling grids. Each local point (along, across) maps to
 * the map as X = CenterX + AxisX·along + AxisY·across, Y = CenterY + AxisY·along − AxisX·across,
 * and Contains applies the inverse projection.
 */
using System;
using System.Collections.Generic;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// The vehicle spawned at the marker as seen above the map: a box around its center,
    /// turned along its axis.
    /// </summary>
    internal sealed class Footprint
    {
        public float CenterX;
        public float CenterY;
        public float AxisX;
        public float AxisY;
        public float HalfLength;
        public float HalfWidth;

        /// <summary>Whether a map point lies inside the footprint, padded by <paramref name="margin"/>.</summary>
        public bool Contains(float x, float y, float margin)
        {
            // Projects the offset onto the axis and its perpendicular; with center (0,0), axis
            // (1,0), half sizes 2 and 1 and margin 0.5, point (2.5, 0.5) gives along 2.5 and
            // across −0.5, so it lies inside.
            var dx = x - CenterX;
            var dy = y - CenterY;
            var alongLocal = dx * AxisX + dy * AxisY;
            var acrossLocal = dx * AxisY - dy * AxisX;
            return Math.Abs(alongLocal) <= HalfLength + margin && Math.Abs(acrossLocal) <= HalfWidth + margin;
        }

        /// <summary>The four corners: two at the front, then two at the rear.</summary>
        public Point2[] Corners()
        {
            var result = new[] { new Point2(), new Point2(), new Point2(), new Point2() };
            // The signs walk the rectangle in order (front +across, front −across, rear −across,
            // rear +across), so the corners form an outline without crossings.
            var along = new[] { 1f, 1f, -1f, -1f };
            var across = new[] { 1f, -1f, -1f, 1f };
            for (int i = 0; i < 4; i++)
            {
                var x = HalfLength * along[i];
                var y = HalfWidth * across[i];
                result[i] = new Point2
                {
                    X = CenterX + AxisX * x + AxisY * y,
                    Y = CenterY + AxisY * x - AxisX * y,
                };
            }
            return result;
        }

        /// <summary>Columns along the width, one more than the spacing suggests so none is lost.</summary>
        public int Columns(float spacing)
        {
            // With HalfWidth 1 and spacing 0.5 this is ceil(4) + 1 = 5; the Max keeps at least 1
            // before adding 1.
            return Math.Max(1, (int)Math.Ceiling(HalfWidth * 2f / spacing)) + 1;
        }

        /// <summary>Grid points across the footprint at about the given spacing, edges included.</summary>
        public List<Point2> Points(float spacing)
        {
            // Counts are rounded up, so the real step is never wider than the spacing; with half
            // sizes 2 and 1 and spacing 1.5 this gives 3 and 2 steps, 4 × 3 = 12 points spaced
            // about 1.33 and 1.
            var columns = Math.Max(1, (int)Math.Ceiling(HalfLength * 2f / spacing));
            var rows = Math.Max(1, (int)Math.Ceiling(HalfWidth * 2f / spacing));
            var result = new List<Point2>((columns + 1) * (rows + 1));
            for (int i = 0; i <= columns; i++)
            {
                var x = -HalfLength + HalfLength * 2f * i / columns;
                for (int j = 0; j <= rows; j++)
                {
                    var y = -HalfWidth + HalfWidth * 2f * j / rows;
                    result.Add(new Point2
                    {
                        X = CenterX + AxisX * x + AxisY * y,
                        Y = CenterY + AxisY * x - AxisX * y,
                    });
                }
            }
            return result;
        }
    }
}
