using System;
using System.Collections.Generic;
using System.Globalization;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// The spawn placement as pure rules: candidate order, the gates and their order, the
    /// tolerances. No game calls — every answer comes from an <see cref="IPlacementProbe"/>.
    /// </summary>
    internal static class PlacementRules
    {
        private const float Gap = 2f;                       // from the car's edge to the nose
        private const float NearDistance = 5f;
        private const float FarDistance = 8f;
        private const float SideAngle = 35f;                // degrees clockwise from the nose
        private const float SampleSpacing = 1f;             // metres between ground samples
        private const float CorridorSpacing = 0.5f;         // metres walked toward the spot
        /// <summary>
        /// Added on each side: a 4.6 × 2.0 car gets half sizes 2.6 × 1.3.
        /// </summary>
        public const float Margin = 0.3f;                   // every footprint is this much larger
        private const float GroundProbeHigh = 50f;
        private const float GroundProbeLow = 3f;
        private const float MaxLevelDifference = 3f;        // above or below the player's feet
        private const float MaxSlopeDegrees = 25f;
        private const float SlopeSlack = 0.3f;
        private const float MaxJump = 0.7f;                 // step between neighbouring samples
        private const float MaxDrop = 2f;
        private const float MaxRise = 2.5f;
        private const float HighProbe = 60f;
        private const float HeadRoom = 0.5f;
        private const float HelicopterMargin = 4f;
        private const float HelicopterSkyTolerance = 1f;
        private const float MinimumDepth = 0.3f;
        private const float BoatSearchStep = 2f;
        private const float WaterProbeOffset = 2f;
        /// <summary>
        /// tan 25° ≈ 0.466, the height allowed per metre from the centre.
        /// </summary>
        private static readonly float TanMaxSlope = (float)Math.Tan(MaxSlopeDegrees * Math.PI / 180.0);

        public static Placement Find(PlacementQuery q, IPlacementProbe probe)
        {
            // Boats never use the land candidates. They walk straight along the nose instead.
            if (q.Kind == SpawnKind.Boat)
                return FindWater(q, probe);

            var candidates = Candidates(q);
            var trace = new List<string>();
            Placement firstRefusal = default;
            bool haveFirstRefusal = false;
            // The list order is the order of preference, and the first Ok wins. The trace collects
            // lines from every candidate tried.
            foreach (Candidate candidate in candidates)
            {
                Footprint footprint = FootprintAt(q, candidate);
                Placement result = CheckGround(q, footprint, true, probe, candidate.Name, trace);
                if (result.Verdict == Verdict.Ok)
                {
                    result.Trace = trace;
                    return result;
                }
                // when none fits, the first candidate's verdict is the one reported
                if (!haveFirstRefusal)
                {
                    firstRefusal = result;
                    haveFirstRefusal = true;
                }
            }
            // There are always five candidates, so firstRefusal is always set here.
            firstRefusal.Trace = trace;
            return firstRefusal;
        }

        /// <summary>The 5 m spot for the mini-map: the same candidate, without obstacle gates.</summary>
        public static Footprint Ahead(PlacementQuery q)
        {
            if (q.Kind == SpawnKind.Boat)
            {
                // The length axis points to the player's right, so the hull lies across the nose.
                // Half its width plus the gap is the distance: width 2.4 gives 3.2 m.
                float aheadBoat = q.Size.Width / 2f + Gap;
                return MakeFootprint(q, q.PlayerX + q.ForwardX * aheadBoat,
                    q.PlayerY + q.ForwardY * aheadBoat, q.ForwardY, -q.ForwardX);
            }
            return FootprintAt(q, Candidates(q)[0]);
        }

        /// <summary>Placement for a point the player walked out: ground and water, skipping the flags.</summary>
        public static Placement CheckAt(PlacementQuery q, float x, float y, float axisX, float axisY,
            IPlacementProbe probe)
        {
            Footprint footprint = MakeFootprint(q, x, y, axisX, axisY);
            var trace = new List<string>();
            Placement result = q.Kind == SpawnKind.Boat
                ? CheckWater(q, footprint, probe, out bool water)
                : CheckGround(q, footprint, false, probe, "spot", trace);
            result.Trace = trace;
            return result;
        }

        /// <summary>Compass bearing of the nose in degrees, 0 toward north clockwise.</summary>
        public static float HeadingOf(Footprint footprint)
        {
            // nose (-sin h, cos h)
            double heading = Math.Atan2(-footprint.AxisX, footprint.AxisY) * 180.0 / Math.PI;
            // Atan2 gives -180..180, and this shifts it to 0..360. Axis (1, 0) gives -90, which
            // becomes 270.
            return (float)(heading < 0 ? heading + 360.0 : heading);
        }

        private struct Candidate
        {
            public string Name;
            public float Angle;
            public float Distance;
        }

        private static List<Candidate> Candidates(PlacementQuery q)
        {
            float half = HalfSizes(q).Y;
            // Half the width plus margin plus gap. A car with half width 1.3 gets 3.3, raised to
            // 5. A helicopter with span 8 gets 10.
            float near = Math.Max(NearDistance, half + Gap);
            // The far spot is at least 3 m beyond the near one, so "front 8 m" never repeats
            // "front". The span-8 helicopter gets 13.
            float far = Math.Max(FarDistance, near + 3f);
            return new List<Candidate>
            {
                new Candidate { Name = "front", Angle = 0f, Distance = near },
                new Candidate { Name = "front-left", Angle = -SideAngle, Distance = near },
                new Candidate { Name = "front-right", Angle = SideAngle, Distance = near },
                new Candidate { Name = "behind", Angle = 180f, Distance = near },
                new Candidate { Name = "front 8 m", Angle = 0f, Distance = far },
            };
        }

        private static Footprint FootprintAt(PlacementQuery q, Candidate candidate)
        {
            // angle 0 is the nose; positive is clockwise as the player sees it (to the right)
            double angle = candidate.Angle * Math.PI / 180.0;
            // Forward turned a quarter clockwise: forward (0, 1) gives right (1, 0).
            float rightX = q.ForwardY;
            float rightY = -q.ForwardX;
            // Forward rotated by the candidate angle. At 35° this is cos 35° forward plus sin 35°
            // right.
            float dirX = (float)(q.ForwardX * Math.Cos(angle) + rightX * Math.Sin(angle));
            float dirY = (float)(q.ForwardY * Math.Cos(angle) + rightY * Math.Sin(angle));
            float x = q.PlayerX + dirX * candidate.Distance;
            float y = q.PlayerY + dirY * candidate.Distance;
            // Like the boat, the length axis is square to the direction, so the car lies broadside
            // to the player.
            return MakeFootprint(q, x, y, dirY, -dirX);
        }

        private static Point2 HalfSizes(PlacementQuery q)
        {
            if (q.Kind == SpawnKind.Helicopter)
            {
                // A square, so the rotor room holds for any heading. Length 12 and width 3 give
                // (12 + 4) / 2 = 8 each way.
                float span = (Math.Max(q.Size.Length, q.Size.Width) + HelicopterMargin) / 2f;
                return new Point2 { X = span, Y = span };
            }
            return new Point2 { X = q.Size.Length / 2f + Margin, Y = q.Size.Width / 2f + Margin };
        }

        private static Footprint MakeFootprint(PlacementQuery q, float x, float y, float axisX, float axisY)
        {
            Point2 half = HalfSizes(q);
            return new Footprint
            {
                CenterX = x, CenterY = y,
                AxisX = axisX, AxisY = axisY,
                HalfLength = half.X, HalfWidth = half.Y,
            };
        }

        private static Placement Refuse(Verdict verdict, Footprint footprint, List<string> trace,
            string name, string step)
        {
            // With a null trace the refusal only returns its verdict.
            trace?.Add(name + ": " + step + " FAILED -> " + verdict);
            return new Placement { Verdict = verdict, Footprint = footprint };
        }

        /// <summary>
        /// Land candidate: ground gate then the barriers. NoGround stands when the
        /// footprint's own centre has nothing near the player's feet.
        /// </summary>
        private static Placement CheckGround(PlacementQuery q, Footprint footprint, bool checkCorridor,
            IPlacementProbe probe, string name, List<string> trace)
        {
            bool helicopter = q.Kind == SpawnKind.Helicopter;
            // A helicopter reports a blocked spot and water beneath it as NoHelicopterSpace.
            Verdict blocked = helicopter ? Verdict.NoHelicopterSpace : Verdict.NoRoom;
            Verdict noGround = helicopter ? Verdict.NoHelicopterSpace : Verdict.NoGround;
            var steps = new List<string>();

            // ---- ground gate ----
            float carHeight = q.Size.Height + HeadRoom;
            // The highest ground a sample may have: feet plus 2.5 m rise plus height plus 0.5 m
            // headroom.
            float probeAbove = q.FeetZ + MaxRise + carHeight;
            var points = footprint.Points(SampleSpacing);

            // 1. water under the footprint
            foreach (Point2 p in points)
            {
                // Water is probed from 2 m above the feet. TeleportGround.WaterCounts weighs it
                // against the ground beneath.
                float? water = probe.Water(p.X, p.Y, q.FeetZ + WaterProbeOffset);
                if (water != null && TeleportGround.WaterCounts(probe.Ground(p.X, p.Y, probeAbove), water))
                    return Refuse(noGround, footprint, trace, name, "water");
            }
            steps.Add("water");

            // 2. ground at the centre, near the player's height
            float? centre = probe.Ground(footprint.CenterX, footprint.CenterY, q.FeetZ + GroundProbeHigh);
            bool centreIsRoof = false;
            // The first probe starts 50 m up. If it finds nothing, or something more than 3 m from
            // the feet, the centre is probed again from only 3 m up.
            if (centre == null || Math.Abs(centre.Value - q.FeetZ) > MaxLevelDifference)
            {
                // a flyover or bridge above the player's head is a roof, not the floor
                centreIsRoof = centre != null && centre.Value > q.FeetZ;
                centre = probe.Ground(footprint.CenterX, footprint.CenterY, q.FeetZ + GroundProbeLow);
            }
            // After both tries the centre must lie within 3 m of the feet, above or below.
            if (centre == null || Math.Abs(centre.Value - q.FeetZ) > MaxLevelDifference)
                return Refuse(Verdict.NoGround, footprint, trace, name, "ground");
            float surface = centre.Value;
            steps.Add($"ground {surface.ToString("0.00", CultureInfo.InvariantCulture)}");

            // the player under a cover is not charged with things above them
            bool covered = centreIsRoof || Covered(q.PlayerX, q.PlayerY, q.FeetZ, probe);

            // 3. the ground under every sample, probed from a car's height above the surface
            int columns = footprint.Columns(SampleSpacing);
            var sampled = new float[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                Point2 p = points[i];
                // Probing from a car's height above the surface ignores anything higher, such as a
                // bridge deck.
                float? ground = probe.Ground(p.X, p.Y, surface + carHeight);
                // nothing under this sample at all, or a much lower floor means off the edge
                if (ground == null || ground.Value < surface - MaxDrop)
                    return Refuse(Verdict.NoGround, footprint, trace, name, "edge");
                sampled[i] = ground.Value;
            }

            // 4. walls: no jump between neighbouring samples (skipped under Shift)
            if (!q.SkipObstacles)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    // Samples are read as rows of columns entries. With 5 columns, sample 7 is
                    // compared with 6 (its left) and 2 (the row before).
                    int column = i % columns;
                    bool leftJump = column > 0 && Math.Abs(sampled[i] - sampled[i - 1]) > MaxJump;
                    bool rowJump = i >= columns && Math.Abs(sampled[i] - sampled[i - columns]) > MaxJump;
                    if (leftJump || rowJump)
                        return Refuse(blocked, footprint, trace, name, "walls");
                }
                steps.Add("walls");
            }

            // 5. no sample further from the centre's height than the steepest slope allows
            for (int i = 0; i < points.Count; i++)
            {
                float dx = points[i].X - footprint.CenterX;
                float dy = points[i].Y - footprint.CenterY;
                float distance = (float)Math.Sqrt(dx * dx + dy * dy);
                // Two metres from the centre this allows 0.466 × 2 + 0.3 ≈ 1.23 m.
                float allowed = TanMaxSlope * distance + SlopeSlack;
                if (Math.Abs(sampled[i] - surface) > allowed)
                    return Refuse(Verdict.TooSteep, footprint, trace, name, "slope");
            }
            steps.Add("slope");

            if (!q.SkipObstacles)
            {
                // 6 and 7. nothing overhead: open sky for a helicopter, no low roof for a car
                for (int i = 0; i < points.Count; i++)
                {
                    // Probed from 60 m over the surface, so the top of anything overhead is found.
                    // With no hit the sample is open.
                    float? roof = probe.Ground(points[i].X, points[i].Y, surface + HighProbe);
                    if (roof == null)
                        continue;
                    float clearance = roof.Value - sampled[i];
                    if (helicopter)
                    {
                        // anything above the sampled ground stops the rotor
                        if (clearance > HelicopterSkyTolerance)
                            return Refuse(blocked, footprint, trace, name, "sky");
                    }
                    else if (clearance > carHeight && !covered)
                        return Refuse(blocked, footprint, trace, name, "roof");
                }
                steps.Add(helicopter ? "sky" : "roof");

                // 8. a roof between the player and the spot; a player inside the footprint passes
                if (checkCorridor && !CorridorClear(q, footprint, surface, covered, probe))
                    return Refuse(blocked, footprint, trace, name, "path");
                if (checkCorridor)
                    steps.Add("path");

                // 9. anything standing in the footprint
                Verdict collision = helicopter ? Verdict.NoHelicopterSpace : Verdict.VehicleInWay;
                // EntityIn is asked at the surface height. Shift skips this and the next two
                // gates.
                if (probe.EntityIn(footprint, surface))
                    return Refuse(collision, footprint, trace, name, "vehicles");
                steps.Add("vehicles");

                // 10. anything in the space the car will take up
                if (probe.AreaOccupied(footprint, surface + 0.5f, surface + q.Size.Height))
                    return Refuse(collision, footprint, trace, name, "objects");
                steps.Add("objects");
            }
            else
            {
                steps.Add("obstacles skipped (Shift)");
            }

            // The Ok line lists every gate passed, in order.
            trace?.Add(name + ": " + string.Join(", ", steps.ToArray()) + " -> Ok");
            return new Placement { Verdict = Verdict.Ok, Footprint = footprint, SurfaceZ = surface };
        }

        /// <summary>Is something of extra height overhead where the player stands.</summary>
        private static bool Covered(float x, float y, float feetZ, IPlacementProbe probe)
        {
            float? roof = probe.Ground(x, y, feetZ + HighProbe);
            // Only something more than 2.5 m above the feet counts as cover.
            return roof != null && roof.Value > feetZ + MaxRise;
        }

        /// <summary>
        /// Marching from the player to the footprint: a roof at character height met before
        /// the footprint stops the spawn. Holes between points are left to the surface samples.
        /// </summary>
        private static bool CorridorClear(PlacementQuery q, Footprint footprint, float surface, bool covered,
            IPlacementProbe probe)
        {
            float dx = footprint.CenterX - q.PlayerX;
            float dy = footprint.CenterY - q.PlayerY;
            float distance = (float)Math.Sqrt(dx * dx + dy * dy);
            // A roof must stand more than 2.5 m above the higher of the feet and the spot to stop
            // the spawn.
            float allowed = Math.Max(q.FeetZ, surface) + MaxRise;
            float probeAbove = allowed + q.Size.Height;
            // Points every 0.5 m, excluding both ends: 5 m gives 0.5 … 4.5. A zero distance skips
            // the loop and never divides.
            for (float walked = CorridorSpacing; walked < distance; walked += CorridorSpacing)
            {
                float x = q.PlayerX + dx / distance * walked;
                float y = q.PlayerY + dy / distance * walked;
                // Once the march enters the footprint, the rest belongs to the footprint's own
                // gates.
                if (footprint.Contains(x, y, 0f))
                    return true;
                float? roof = probe.Ground(x, y, probeAbove);
                if (roof != null && roof.Value > allowed)
                    return false;
                // out in the open, a roof found from higher up counts too
                if (!covered)
                {
                    float? higher = probe.Ground(x, y, q.FeetZ + HighProbe);
                    if (higher != null && higher.Value > allowed)
                        return false;
                }
            }
            return true;
        }

        /// <summary>Boat: 2 m steps along the nose until a footprint sits on water and a boat fits.</summary>
        private static Placement FindWater(PlacementQuery q, IPlacementProbe probe)
        {
            bool seenWater = false;
            // If BoatSearchMeters is below the first step, nothing is tried and the result is
            // NeedsWater.
            for (float ahead = q.Size.Width / 2f + Gap; ahead <= q.BoatSearchMeters; ahead += BoatSearchStep)
            {
                Footprint footprint = MakeFootprint(q, q.PlayerX + q.ForwardX * ahead,
                    q.PlayerY + q.ForwardY * ahead, q.ForwardY, -q.ForwardX);
                Placement result = CheckWater(q, footprint, probe, out bool water);
                if (result.Verdict == Verdict.Ok)
                {
                    result.Trace = new List<string> {"boat at " + ahead.ToString("0", CultureInfo.InvariantCulture) + " m: water ok -> Ok"};
                    return result;
                }
                // Water that fit but held an entity turns the final verdict into VehicleInWay
                // instead of NeedsWater.
                seenWater |= water;
            }
            return new Placement
            {
                Verdict = seenWater ? Verdict.VehicleInWay : Verdict.NeedsWater,
                Trace = new List<string> {"boat: " + (seenWater ? "water full" : "no water within range")},
            };
        }

        /// <summary>One boat footprint: water everywhere, ground 0.3 m under the surface, space.</summary>
        private static Placement CheckWater(PlacementQuery q, Footprint footprint, IPlacementProbe probe,
            out bool isWater)
        {
            isWater = false;
            // Water is probed from 2 m above the feet. No water at the centre ends the check
            // before any sample.
            float? surface = probe.Water(footprint.CenterX, footprint.CenterY, q.FeetZ + WaterProbeOffset);
            if (surface == null)
                return new Placement { Verdict = Verdict.NeedsWater, Footprint = footprint };

            // every sample must be water too, so a jetty cannot hold a boat mid-air
            foreach (Point2 p in footprint.Points(SampleSpacing))
            {
                float? sample = probe.Water(p.X, p.Y, q.FeetZ + WaterProbeOffset);
                if (sample == null)
                    return new Placement { Verdict = Verdict.NeedsWater, Footprint = footprint };
                float? ground = probe.Ground(p.X, p.Y, sample.Value + HighProbe);
                // Ground must lie at least 0.3 m under the water at every sample. Shallower counts
                // as no water.
                if (ground != null && ground.Value > sample.Value - MinimumDepth)
                    return new Placement { Verdict = Verdict.NeedsWater, Footprint = footprint };
            }

            // Set only after every sample passed, so a blocked footprint here still counts as
            // water seen.
            isWater = true;
            // Shift skips only the entity check. The water rules always apply.
            if (!q.SkipObstacles && probe.EntityIn(footprint, surface.Value))
                return new Placement { Verdict = Verdict.VehicleInWay, Footprint = footprint };

            return new Placement { Verdict = Verdict.Ok, Footprint = footprint, SurfaceZ = surface.Value };
        }
    }
}
