/*
 * Exercises the spawning rules without the game world, except the catalogue test, which asks
 * GTA.Model about boats. It covers the placement search, the preview state machine, marker colours
 * and refusal texts, footprint geometry, typed model names, the catalogue and the screen
 * projection. FakeGround answers IPlacementProbe from plain functions, so each test builds its
 * terrain in a line or two and reads the Verdict and Footprint that PlacementRules.Find returns.
 * FakeHost records each call PreviewMachine makes as a string, so one assertion checks both which
 * host calls happened and their order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Spawning;
using Xunit;

namespace IVVaultMenu.Tests
{
    /// <summary>A made-up terrain: a floor, slabs (roofs, walls) over parts of it, a sea, vehicles at points.</summary>
    internal sealed class FakeGround : IPlacementProbe
    {
        /// <summary>
        /// Floor gives a height everywhere by default, so Ground is null only where a test's own
        /// Floor returns null. Sea's default null means no water anywhere.
        /// </summary>
        public Func<float, float, float?> Floor = (x, y) => 0f;
        public Func<float, float, float?> Sea = (x, y) => null;
        /// <summary>
        /// Each slab returns a height where it covers the point and null elsewhere; Ground weighs
        /// all of them against Floor.
        /// </summary>
        public readonly List<Func<float, float, float?>> Slabs = new List<Func<float, float, float?>>();
        /// <summary>
        /// Only X and Y matter: EntityIn tests these points against a footprint and ignores height.
        /// </summary>
        public readonly List<Point2> Vehicles = new List<Point2>();

        /// <summary>
        /// Takes the highest layer strictly below fromZ, so a slab at or above the starting height
        /// is passed over. With floor 0 and a slab at 2.5, fromZ 3 gives 2.5 and fromZ 2 gives 0.
        /// Null when no layer is below fromZ.
        /// </summary>
        public float? Ground(float x, float y, float fromZ)
        {
            float? best = null;
            // Wraps Floor in an array so it and the slabs go through one loop.
            foreach (var layer in new[] { Floor }.Concat(Slabs))
            {
                float? z = layer(x, y);
                // The strict < keeps a layer exactly at fromZ out, and the null checks let a layer
                // that doesn't cover the point drop out.
                if (z != null && z < fromZ && (best == null || z > best)) best = z;
            }
            return best;
        }

        /// <summary>
        /// Ignores z: water depends only on x and y here.
        /// </summary>
        public float? Water(float x, float y, float z) { return Sea(x, y); }

        /// <summary>
        /// Ignores z; a vehicle counts when its point lies inside the footprint widened by the 1.3
        /// m margin that Contains takes as its third argument.
        /// </summary>
        public bool EntityIn(Footprint footprint, float z)
        {
            return Vehicles.Any(v => footprint.Contains(v.X, v.Y, 1.3f));
        }

        /// <summary>
        /// Never reports space as taken, so vehicles can block a spot only through EntityIn.
        /// </summary>
        public bool AreaOccupied(Footprint footprint, float bottom, float top) { return false; }
    }

    public class SpawningRuleTests
    {
        /// <summary>
        /// SkipObstacles plays the part of holding Shift. Size comes from VehicleSize.Fallback for
        /// the kind, so every test uses the default size for that kind.
        /// </summary>
        private static PlacementQuery Query(SpawnKind kind = SpawnKind.Land, bool shift = false, float boatMeters = 30f)
        {
            // At the origin, feet at 0, facing north.
            return new PlacementQuery
            {
                Kind = kind, Size = VehicleSize.Fallback(kind), ForwardY = 1f,
                BoatSearchMeters = boatMeters, SkipObstacles = shift,
            };
        }

        /// <summary>
        /// Shorthand for a point.
        /// </summary>
        private static Point2 P(float x, float y) { return new Point2 { X = x, Y = y }; }

        [Fact]
        public void PlacementTakesTheFirstFreeSpotInOrderAndReportsTheFirstVerdictWhenNoneFits()
        {
            var ground = new FakeGround();
            // On flat, empty ground the first spot is taken: centred 5 m straight ahead at (0, 5).
            Placement front = PlacementRules.Find(Query(), ground);
            Assert.Equal(Verdict.Ok, front.Verdict);
            Assert.Equal(0f, front.Footprint.CenterX, 2);
            Assert.Equal(5f, front.Footprint.CenterY, 2);
            // Broadside to the player.
            Assert.Equal(270f, PlacementRules.HeadingOf(front.Footprint), 1);

            // A vehicle on the front spot: the front-left one is next.
            ground.Vehicles.Add(P(3f, 5f));
            // The vehicle at (3, 5) sits inside the front footprint's widened edge, so Find moves
            // on to the next spot, which lies ahead and to the left.
            Footprint left = PlacementRules.Find(Query(), ground).Footprint;
            Assert.True(left.CenterX < -2f && left.CenterY > 3f);

            // Vehicles everywhere: the front spot's verdict; Shift skips the vehicles.
            ground.Vehicles.AddRange(new[] { P(0f, 5f), P(0f, 8f), P(0f, -5f) });
            // With vehicles on every spot, Find fails. It still returns the first spot's footprint
            // and verdict, not the last one tried.
            Placement none = PlacementRules.Find(Query(), ground);
            Assert.Equal(Verdict.VehicleInWay, none.Verdict);
            Assert.Equal(5f, none.Footprint.CenterY, 2);
            // Shift gets past the vehicles entirely.
            Assert.Equal(Verdict.Ok, PlacementRules.Find(Query(shift: true), ground).Verdict);
            // A helicopter facing the same vehicles gets its own verdict, NoHelicopterSpace, not
            // VehicleInWay.
            Assert.Equal(Verdict.NoHelicopterSpace, PlacementRules.Find(Query(SpawnKind.Helicopter), ground).Verdict);
        }

        [Fact]
        public void PlacementRefusesWaterNoGroundWallsSlopesAndRoofs()
        {
            // Water everywhere but under the player.
            var sea = new FakeGround { Sea = (x, y) => Math.Abs(y) > 2f ? 0.5f : (float?)null };
            // Water counts as no ground for a land vehicle: every spot lies beyond |y| = 2 and is
            // refused as NoGround.
            Assert.Equal(Verdict.NoGround, PlacementRules.Find(Query(), sea).Verdict);
            // A helicopter is refused over the same sea with its own verdict.
            Assert.Equal(Verdict.NoHelicopterSpace, PlacementRules.Find(Query(SpawnKind.Helicopter), sea).Verdict);

            // A drop of 10 m all round the player.
            var cliff = new FakeGround { Floor = (x, y) => Math.Abs(x) < 1f && Math.Abs(y) < 1f ? 0f : -10f };
            // Ground 10 m below the feet is refused as NoGround rather than taken as a lower
            // floor.
            Assert.Equal(Verdict.NoGround, PlacementRules.Find(Query(), cliff).Verdict);

            // 1 m steps every 2 m.
            var wall = new FakeGround { Floor = (x, y) => Math.Abs(Math.Floor(x / 2f)) % 2 == 1 ? 1f : 0f };
            // A step under a footprint is reported as NoRoom, not TooSteep.
            Assert.Equal(Verdict.NoRoom, PlacementRules.Find(Query(), wall).Verdict);

            // A side slope of 35 degrees.
            var slope = new FakeGround { Floor = (x, y) => 0.7f * x };
            Assert.Equal(Verdict.TooSteep, PlacementRules.Find(Query(), slope).Verdict);

            // A roof 2.5 m up over a band that crosses every spot but none of their centres.
            var roof = new FakeGround();
            // The slab covers 5.5 < |y| < 7.5, so it misses the centres at 5 and -5. The NoRoom
            // verdict shows that points away from the centre are checked for headroom too.
            roof.Slabs.Add((x, y) => Math.Abs(y) > 5.5f && Math.Abs(y) < 7.5f ? 2.5f : (float?)null);
            Assert.Equal(Verdict.NoRoom, PlacementRules.Find(Query(), roof).Verdict);
        }

        [Fact]
        public void ABoatWalksAlongTheNoseToOpenWaterWithinTheSearchRange()
        {
            // Land up to y = 10, then sea with its bed 10 m down.
            var coast = new FakeGround
            {
                Floor = (x, y) => y > 10f ? -10f : 0f,
                Sea = (x, y) => y > 10f ? 0f : (float?)null,
            };
            // Land ends at y = 10, so the boat is placed past the coast over the sea. The asserted
            // centre is 13.2, and SurfaceZ is the 0 that Sea returns.
            Placement boat = PlacementRules.Find(Query(SpawnKind.Boat), coast);
            Assert.Equal(Verdict.Ok, boat.Verdict);
            Assert.Equal(13.2f, boat.Footprint.CenterY, 1);
            Assert.Equal(0f, boat.SurfaceZ);

            // An 8 m search ends before the water at y = 10, so the boat gets NeedsWater.
            Assert.Equal(Verdict.NeedsWater, PlacementRules.Find(Query(SpawnKind.Boat, boatMeters: 8f), coast).Verdict);
            // Water seen but taken: a vehicle is in the way; Shift skips only that check.
            for (float y = 13f; y < 30f; y += 2f) coast.Vehicles.Add(P(0f, y));
            // Vehicles every 2 m from y = 13 to 29 take all the water in range. The boat gets
            // VehicleInWay, not NeedsWater, because water was found.
            Assert.Equal(Verdict.VehicleInWay, PlacementRules.Find(Query(SpawnKind.Boat), coast).Verdict);
            // Shift skips only the vehicle check, so the same water is accepted.
            Assert.Equal(Verdict.Ok, PlacementRules.Find(Query(SpawnKind.Boat, shift: true), coast).Verdict);
        }

        /// <summary>
        /// Loaded and Outcome are set by the test before each step to script what the machine sees.
        /// Calls keeps the order of requests, shows, releases and deletes.
        /// </summary>
        private sealed class FakeHost : IPreviewHost
        {
            public readonly List<string> Calls = new List<string>();
            public bool Loaded;
            public ShowOutcome Outcome = ShowOutcome.Shown;

            public void RequestModel(string model) { Calls.Add("request " + model); }
            public bool IsModelLoaded(string model) { return Loaded; }
            public void ReleaseModel(string model) { Calls.Add("release " + model); }
            public ShowOutcome Show(string model) { Calls.Add("show " + model); return Outcome; }
            public void DeletePreview() { Calls.Add("delete"); }
            public void LoadFailed(string model) { Calls.Add("failed " + model); }

            /// <summary>
            /// Clears first, so the string holds only the calls made by act, joined in order.
            /// </summary>
            public string After(Action act) { Calls.Clear(); act(); return string.Join(", ", Calls); }
        }

        [Fact]
        public void ThePreviewWaitsTheDebounceHoldsOneModelAndGivesEachBack()
        {
            var host = new FakeHost();
            var machine = new PreviewMachine(host);
            // Selected at 1000 ms, nothing happens by 1299, so the debounce lasts 300 ms.
            Assert.Equal("", host.After(() => { machine.Select("a", 1000); machine.Update(1299); }));
            // At exactly 1300 ms the model is requested.
            Assert.Equal("request a", host.After(() => machine.Update(1300)));
            host.Loaded = true;
            // Once the host reports the model loaded, the next Update shows it.
            Assert.Equal("show a", host.After(() => machine.Update(1310)));
            Assert.Equal(PreviewState.Showing, machine.State);
            // Another model drops the preview and the model first.
            Assert.Equal("delete, release a", host.After(() => machine.Select("b", 2000)));

            // A model that does not load in 3 s is given back and blocks.
            host.Loaded = false;
            // b is requested at 2300 ms. By 5299 it still hasn't loaded and nothing else has
            // happened.
            Assert.Equal("request b", host.After(() => { machine.Update(2300); machine.Update(5299); }));
            // At 5300 ms, 3000 ms after the request, the model is released before LoadFailed is
            // reported, and the machine blocks.
            Assert.Equal("release b, failed b", host.After(() => machine.Update(5300)));
            Assert.Equal(PreviewState.Blocked, machine.State);

            // Blocked by the host: the model goes back.
            host.Loaded = true;
            host.Outcome = ShowOutcome.Blocked;
            // Request and show happen in the same Update when the model is already loaded. A
            // Blocked outcome gives the model back at once.
            Assert.Equal("request c, show c, release c", host.After(() => { machine.Select("c", 6000); machine.Update(6300); }));
            Assert.Equal(PreviewState.Blocked, machine.State);

            // Consumed by a direct spawn: idle, and the same model may be chosen again.
            host.Outcome = ShowOutcome.Consumed;
            machine.Select("d", 7000);
            machine.Update(7300);
            // A consumed preview leaves the machine Idle.
            Assert.Equal(PreviewState.Idle, machine.State);
            machine.Select("d", 8000);
            // Choosing d again starts a fresh debounce, so a consumed model is not treated as
            // still selected.
            Assert.Equal(PreviewState.Debounce, machine.State);

            // Confirmed: the preview became the car, so it is not deleted.
            host.Outcome = ShowOutcome.Shown;
            machine.Update(8300);
            // Confirmed releases the model but sends no delete, because the preview has become the
            // car.
            Assert.Equal("release d", host.After(machine.Confirmed));
            // Nothing is held at the end.
            Assert.Equal(0, machine.ModelsHeld + machine.Previews);
            // Peaks of 1 show that no more than one model and one preview were held at any point
            // in the run.
            Assert.Equal(new[] { 1, 1 }, new[] { machine.PeakModelsHeld, machine.PeakPreviews });
        }

        [Fact]
        public void TheMarkerColourFollowsThePreviewStateAndEachRefusalHasItsOwnText()
        {
            // Idle gives no colour, so no marker is drawn.
            Assert.Null(MarkerRules.ColorFor(PreviewState.Idle, SpawnKind.Land));
            Assert.Equal(MarkerColor.Checking, MarkerRules.ColorFor(PreviewState.Loading, SpawnKind.Land));
            Assert.Equal(MarkerColor.Safe, MarkerRules.ColorFor(PreviewState.Showing, SpawnKind.Land));
            // A shown boat gets the Water colour; the same state for a land vehicle gets Safe.
            Assert.Equal(MarkerColor.Water, MarkerRules.ColorFor(PreviewState.Showing, SpawnKind.Boat));
            Assert.Equal(MarkerColor.Blocked, MarkerRules.ColorFor(PreviewState.Blocked, SpawnKind.Boat));
            // Every verdict but Ok maps to a text key.
            var reasons = Enum.GetValues(typeof(Verdict)).Cast<Verdict>().Where(v => v != Verdict.Ok)
                .Select(MarkerRules.ReasonKey).ToList();
            // Each key must exist in Strings; the key itself is the failure message.
            Assert.All(reasons, key => Assert.True(Strings.Has(key), key));
            // No two refusals share a text.
            Assert.Equal(reasons.Count, reasons.Distinct().Count());
        }

        [Fact]
        public void AFootprintTurnsWithItsAxisAndSamplesItsEdges()
        {
            // 2 m either way along a north-east axis, 1 m across.
            float d = (float)Math.Sqrt(0.5);
            var footprint = new Footprint { CenterX = 10f, CenterY = 20f, AxisX = d, AxisY = d, HalfLength = 2f, HalfWidth = 1f };
            // Along the axis, 1.9 m is inside and 2.1 m outside the 2 m half length. A 0.2 m
            // margin takes 2.1 m in. 1.1 m across is outside the 1 m half width, so the margin
            // widens both directions.
            Assert.Equal(new[] { true, false, true, false }, new[] { footprint.Contains(10f + 1.9f * d, 20f + 1.9f * d, 0f),
                footprint.Contains(10f + 2.1f * d, 20f + 2.1f * d, 0f), footprint.Contains(10f + 2.1f * d, 20f + 2.1f * d, 0.2f),
                footprint.Contains(10f + 1.1f * d, 20f - 1.1f * d, 0f) });

            // On the edge; the first two at the front (along the axis), the last two at the rear.
            Point2[] corners = footprint.Corners();
            // Each corner sits on the boundary: inside with a +0.01 margin, outside with -0.01.
            Assert.All(corners, c => Assert.True(footprint.Contains(c.X, c.Y, 0.01f) && !footprint.Contains(c.X, c.Y, -0.01f)));
            // x + y > 30 means ahead of the centre (10, 20) along the north-east axis, so the
            // first two corners are the front.
            Assert.Equal(new[] { true, true, false, false }, corners.Select(c => c.X + c.Y > 30f));
            // A 4 m by 2 m box sampled every 1 m gives 5 points along and 3 across.
            Assert.Equal(5 * 3, footprint.Points(1f).Count);
            Assert.Equal(3, footprint.Columns(1f));
        }

        [Fact]
        public void AModelNameTakesLowerCaseDigitsAndUnderscoreUpToTwentyThree()
        {
            // D7 with the flag set gives no character; OemMinus with it gives the underscore.
            Assert.Equal('\0', ModelNameEntry.CharOf(Keys.D7, true));
            Assert.Equal('_', ModelNameEntry.CharOf(Keys.OemMinus, true));
            // The last name starts highlighted: a key replaces it, a refused key keeps it.
            var entry = new ModelNameEntry();
            // Begin trims and lowercases the last name and leaves it highlighted.
            entry.Begin(" Banshee ");
            // A refused key returns false and leaves both text and highlight as they were.
            Assert.False(entry.Type(Keys.Space, false));
            Assert.Equal("banshee", entry.Text);
            // An accepted key replaces the whole highlighted name.
            Assert.True(entry.Type(Keys.P, true));
            Assert.Equal("p", entry.Text);
            // Backspace empties the highlighted name and ends the highlight: later keys add.
            entry.Begin("pcj");
            // Backspace on a highlight clears the name, so the digits that follow append.
            entry.Backspace();
            entry.Type(Keys.NumPad4, false);
            entry.Type(Keys.NumPad2, false);
            Assert.Equal("42", entry.Text);
            // A null starting name begins empty.
            entry.Begin(null);
            for (int i = 0; i < 30; i++) entry.Type(Keys.A, false);
            // Thirty keys stop at MaxLength, which is 23 per the test name.
            Assert.Equal(ModelNameEntry.MaxLength, entry.Text.Length);
            // 24 letters is one over the limit, so the name is not well formed.
            Assert.False(ModelNameEntry.IsWellFormed(new string('a', 24)));
            Assert.True(ModelNameEntry.IsWellFormed("pcj_600"));
            // A space makes Clean return "" rather than strip the space.
            Assert.Equal("", ModelNameEntry.Clean("ad miral"));
        }

        [Fact]
        public void TheCatalogListsOnlyTheModelsTheGameHasWithTheirLabels()
        {
            // The list holds only models the game has: airtug is left out.
            List<VehicleChoice> cars = VehicleCatalog.Available(VehicleCategory.Cars);
            Assert.Contains(cars, c => c.ModelName == "admiral" && c.DisplayName == "Admiral");
            Assert.DoesNotContain(cars, c => c.ModelName == "airtug");
            List<VehicleChoice> boats = VehicleCatalog.Available(VehicleCategory.Boats);
            Assert.NotEmpty(boats);
            // Every boat is confirmed through the game's own isBoat flag.
            Assert.All(boats, c => Assert.True(new GTA.Model(c.ModelName).isBoat, c.ModelName));
        }

        [Fact]
        public void TheProjectionMapsTheViewAxisToTheCentreAndRefusesPointsBehind()
        {
            // At the origin looking north, 90 degrees, 1920 x 1080.
            ScreenProjection level = ScreenProjection.From(0f, 0f, 0f, 0f, 1f, 0f, 90f, 1920f, 1080f);
            Assert.True(level.TryProject(0f, 10f, 0f, out float x, out float y));
            // A point on the view axis lands at the centre.
            Assert.Equal(new[] { 960f, 540f }, new[] { x, y });
            Assert.True(level.TryProject(10f, 10f, 10f, out x, out y));
            // The pixel scale is half the screen height, 540 per unit of tangent, on both axes, so
            // the 90 degrees is the vertical field of view. Here x = 960 + 540 × (10 / 10) = 1500.
            Assert.Equal(1500f, x, 1);
            // Likewise y = 540 − 540 × (10 / 10) = 0, with screen y growing downward.
            Assert.Equal(0f, y, 1);
            // A point only 0.05 m ahead is refused, not just points behind.
            Assert.False(level.TryProject(0f, 0.05f, 0f, out x, out y));
            // A zero field of view projects nothing.
            Assert.False(ScreenProjection.From(0f, 0f, 0f, 0f, 1f, 0f, 0f, 1920f, 1080f).TryProject(0f, 10f, 0f, out x, out y));
            // Looking straight down: east is right, north is up.
            ScreenProjection down = ScreenProjection.From(0f, 0f, 10f, 0f, 0f, -1f, 90f, 1920f, 1080f);
            Assert.True(down.TryProject(2f, 2f, 0f, out x, out y));
            // Looking down, a point north-east of the camera lands right of and above the centre.
            Assert.True(x > 960f && y < 540f);
        }
    }
}
