/*
 * Runs the feature rules against supplied worlds and hosts. FakeGround gives floor, sea and
 * overhead-slab heights as functions of position, and FakeCamHost records the calls the
 * free-camera machine makes. Clock, density, camera motion, name entry and location parsing take
 * plain values. The MyLocations test uses a real file under Session.Folder to check what survives
 * a reload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;
using Xunit;

namespace IVVaultMenu.Tests
{
    public class FeatureRuleTests
    {
        /// <summary>Forward 5 m north from the origin, feet at 0: "Ok" with the landing height, or the refusal.</summary>
        private static string Forward(FakeGround ground)
        {
            LandingResult r = TeleportRules.Ahead(ground, 0f, 0f, 0f, 0f, 1f, 5f);
            // Invariant culture keeps the expected text the same whatever the machine's locale.
            return r.Verdict == Landing.Ok ? "Ok " + r.Z.ToString(CultureInfo.InvariantCulture) : r.Verdict.ToString();
        }

        /// <summary>
        /// Flat ground at 0 up to y 4.5, then the given floor, or none for null, around the 5 m
        /// landing spot.
        /// </summary>
        private static FakeGround Target(float? floor) { return new FakeGround { Floor = (x, y) => y > 4.5f ? floor : 0f }; }

        [Fact]
        public void ForwardLandsOnAStepOrAShortDropAndRefusesWallsCeilingsAndDeepFalls()
        {
            // A rise of 1.4 lands and 1.6 is Blocked. A drop to -4 lands, while -4.1 or no floor
            // gives NoGround.
            Assert.Equal("Ok 0", Forward(new FakeGround()));
            Assert.Equal("Ok 1.4", Forward(Target(1.4f)));
            Assert.Equal("Blocked", Forward(Target(1.6f)));
            Assert.Equal("Ok -4", Forward(Target(-4f)));
            Assert.Equal("NoGround", Forward(Target(-4.1f)));
            Assert.Equal("NoGround", Forward(Target(null)));
            // A wall on the way, though the target is clear; water over the seabed is the landing.
            Assert.Equal("Blocked", Forward(new FakeGround { Floor = (x, y) => y > 1.5f && y < 2.5f ? 3f : 0f }));
            var sea = Target(-3f);
            // Sea at 0.5 over a seabed at -3 makes the landing height 0.5.
            sea.Sea = (x, y) => y > 4.5f ? 0.5f : (float?)null;
            Assert.Equal("Ok 0.5", Forward(sea));

            // A ceiling over the path stops a player in the open, not one already under a roof.
            var open = new FakeGround();
            // The open player has no slab overhead at the start, so the 6 m slab over y 1.5 to 3.5
            // blocks. The covered player starts under slab cover and is let through.
            open.Slabs.Add((x, y) => y > 1.5f && y < 3.5f ? 6f : (float?)null);
            Assert.Equal("Blocked", Forward(open));
            var covered = new FakeGround();
            covered.Slabs.Add((x, y) => y < 3.5f ? 6f : (float?)null);
            Assert.Equal("Ok 0", Forward(covered));
            Assert.Equal("toast.tp.blocked", new LandingResult { Verdict = Landing.Blocked }.MessageKey);
            Assert.Equal("toast.tp.noground", new LandingResult { Verdict = Landing.NoGround }.MessageKey);
        }

        /// <summary>The minute the clock forces at this time, or -1 when it holds nothing.</summary>
        private static int Hold(ClockRules clock, int now, int gameMinute)
        {
            return clock.Tick(now, gameMinute, out int forced) ? forced : -1;
        }

        [Fact]
        public void TheClockHoldRunsAtItsRateFreezesFollowsRealTimeAndLetsGo()
        {
            var clock = new ClockRules();
            Assert.Equal(-1, Hold(clock, 0, 600));
            clock.Speed = TimeSpeed.Fast;
            // Nothing is forced until a speed is set. Fast holds the game's 600 at its first tick,
            // then adds a minute per 200 ms and ignores the game's 999, so 1000 ms later it forces
            // 605.
            Assert.Equal(600, Hold(clock, 1000, 600));
            Assert.Equal(605, Hold(clock, 2000, 999));
            // A clock that goes back adds nothing; slow is 8 s a minute.
            Assert.Equal(605, Hold(clock, 1500, 999));
            clock.Speed = TimeSpeed.Slow;
            // After the backwards tick at 1500, 8000 ms to 9500 is one Slow minute.
            Assert.Equal(606, Hold(clock, 9500, 999));
            // Timelapse overrides the speed: x10 is 200 ms a minute.
            clock.Timelapse = true;
            clock.TimelapseIndex = 2;
            // 2000 ms at 200 ms a minute adds 10, giving 616.
            Assert.Equal(616, Hold(clock, 11500, 999));
            clock.Frozen = true;
            Assert.Equal(616, Hold(clock, 20000, 999));

            clock.Reset();
            // Reset clears every mode, so nothing is forced.
            Assert.Equal(-1, Hold(clock, 21000, 100));
            // A new hold starts from the game's minute and wraps past midnight.
            clock.Speed = TimeSpeed.Fast;
            Hold(clock, 30000, 1439);
            // The hold starts at 1439, and 400 ms of Fast is two minutes, wrapping to 1.
            Assert.Equal(1, Hold(clock, 30400, 0));
            clock.Reset();
            clock.RealTime = true;
            clock.RealMinutes = 1440 + 65;
            // RealMinutes is taken modulo 1440, so 1505 forces 65.
            Assert.Equal(65, Hold(clock, 40000, 0));
        }

        [Fact]
        public void EachChoiceListHasATextPerValueAndBadSavedIndexesFallBack()
        {
            // Multiplier treats 9 as the top level and -1 as the bottom, while Clamp replaces 4
            // with Normal. BoostLevel.Clamp turns -1 and 3 into 1, FreeCamSpeed gives 0 and 2, and
            // ClampTimelapse turns 3 into 0.
            Assert.Equal(new[] { 0f, 0.3f, 1f, 2f, 2f, 0f }, new[] { 0, 1, Density.Normal, 3, 9, -1 }.Select(Density.Multiplier));
            Assert.Equal(new[] { Density.Normal, 3 }, new[] { 4, 3 }.Select(Density.Clamp));
            Assert.Equal(new[] { 1, 1, 2 }, new[] { -1, 3, 2 }.Select(BoostLevel.Clamp));
            Assert.Equal(new[] { 0, 2 }, new[] { -1, 5 }.Select(FreeCamSpeed.Clamp));
            Assert.Equal(0, ClockRules.ClampTimelapse(3));
            // Each value array must match its key list in length, and every palette index must lie
            // below CarcolsCount.
            Assert.Equal(BoostLevel.Keys.Length, BoostLevel.Added.Length);
            Assert.Equal(FreeCamSpeed.Keys.Count, FreeCamSpeed.MetresPerSecond.Length);
            Assert.Equal(VehicleColors.Keys.Count, VehicleColors.Palette.Length);
            Assert.All(VehicleColors.Palette, c => Assert.InRange(c.Index, 0, VehicleColors.CarcolsCount - 1));
            var keys = Density.Keys.Concat(BoostLevel.Keys).Concat(FreeCamSpeed.Keys).Concat(VehicleColors.Keys);
            Assert.All(keys, key => Assert.True(Strings.Has(key), key));
        }

        [Fact]
        public void TheFreeCameraMovesAlongItsViewTurnsAndCapsItsFrame()
        {
            float x = 0f, y = 0f, z = 0f, pitch = 0f, heading = 0f;
            // At heading 0, 12 m/s for 0.05 s moves 0.6 m along y.
            FreeCamMotion.Step(ref x, ref y, ref z, ref pitch, ref heading, new FreeCamInput { Forward = 1f }, 0.05f, 12f);
            Assert.Equal(0.6f, y, 3);
            // Fast is four times; a long frame counts as 0.1 s; up is straight up.
            FreeCamMotion.Step(ref x, ref y, ref z, ref pitch, ref heading, new FreeCamInput { Right = 1f, Fast = true }, 1f, 12f);
            // The 1 s frame counts as 0.1 s, so 12 × 4 × 0.1 = 4.8 m along x.
            Assert.Equal(4.8f, x, 3);
            FreeCamMotion.Step(ref x, ref y, ref z, ref pitch, ref heading, new FreeCamInput { Up = 1f, Fast = true, Slow = true }, 0.05f, 12f);
            // Fast and Slow together leave the plain 12 × 0.05 = 0.6 m.
            Assert.Equal(0.6f, z, 3);

            // Turning right lowers the heading and wraps; heading 90 looks west; pitch stops short of vertical.
            heading = 10f;
            // Turns apply even with no frame time, so 10 - 20 wraps to 350.
            FreeCamMotion.Step(ref x, ref y, ref z, ref pitch, ref heading, new FreeCamInput { TurnRight = 20f }, 0f, 12f);
            Assert.Equal(350f, heading, 3);
            x = z = 0f;
            heading = 90f;
            // At heading 90, forward is -x. Pitched 30 degrees down, the 1 m step (10 × 0.1)
            // splits into cos 30 ≈ 0.866 along -x and 0.5 down.
            FreeCamMotion.Step(ref x, ref y, ref z, ref pitch, ref heading, new FreeCamInput { LookUp = -30f, Forward = 1f }, 0.1f, 10f);
            Assert.Equal(-(float)Math.Cos(Math.PI / 6), x, 3);
            Assert.Equal(-0.5f, z, 3);
            FreeCamMotion.Step(ref x, ref y, ref z, ref pitch, ref heading, new FreeCamInput { LookUp = 200f }, 0f, 10f);
            Assert.Equal(FreeCamMotion.MaxPitch, pitch);
            // Usable refuses a key set that uses E twice.
            Assert.False(FreeCamMotion.Usable(Keys.E, Keys.E, Keys.F));
        }

        /// <summary>
        /// Records each host call in order. After clears the record, runs the action and returns
        /// its result followed by the calls it caused.
        /// </summary>
        private sealed class FakeCamHost : IFreeCamHost
        {
            public readonly List<string> Calls = new List<string>();
            public bool Creates = true;

            public bool CreateCamera() { Calls.Add("create"); return Creates; }
            public void DestroyCamera() { Calls.Add("destroy"); }
            public void SetPlayerHeld(bool held) { Calls.Add("held " + held); }
            public void SetHudHidden(bool hidden) { Calls.Add("hud hidden " + hidden); }

            public string After(Func<bool> act) { Calls.Clear(); return act() + ": " + string.Join(", ", Calls); }
        }

        [Fact]
        public void TheFreeCameraHoldsThePlayerOnlyWhileItRunsAndGivesEverythingBackOnStop()
        {
            var host = new FakeCamHost { Creates = false };
            var machine = new FreeCamMachine(host);
            // A failed create makes no further call. A successful start holds the player and hides
            // the HUD after creating the camera, and Stop destroys the camera before giving both
            // back. A second Stop does nothing and keeps Death as LastExit.
            Assert.Equal("False: create", host.After(() => machine.Start(true)));
            host.Creates = true;
            Assert.Equal("True: create, held True, hud hidden True", host.After(() => machine.Start(true)));
            Assert.Equal("True: destroy, held False, hud hidden False", host.After(() => machine.Stop(FreeCamExit.Death)));
            Assert.Equal("False: ", host.After(() => machine.Stop(FreeCamExit.ToggledOff)));
            Assert.Equal(FreeCamExit.Death, machine.LastExit);
            // While stopped, asking to hide the HUD changes nothing.
            machine.SetHideHud(true);
            Assert.False(machine.HudHidden);

            // A false first flag gives PlayerGone ahead of all else, and then the second flag
            // gives Death. Otherwise the third picks Cutscene over Arrest, and clearing the fourth
            // turns that Cutscene into null.
            Assert.Equal(FreeCamExit.PlayerGone, FreeCamMachine.ExitReason(false, true, false, true));
            Assert.Equal(FreeCamExit.Death, FreeCamMachine.ExitReason(true, true, false, true));
            Assert.Equal(FreeCamExit.Arrest, FreeCamMachine.ExitReason(true, false, false, true));
            Assert.Equal(FreeCamExit.Cutscene, FreeCamMachine.ExitReason(true, false, true, true));
            Assert.Null(FreeCamMachine.ExitReason(true, false, true, false));
        }

        [Fact]
        public void ALocationNameTakesLettersDigitsAndSingleSpacesUpToThirtyTwo()
        {
            // Type returns false for each refused key: a leading space, a digit with the flag set,
            // a second space in a row, and punctuation. Text keeps the trailing space but Value
            // trims it. Typing stops at MaxNameLength, and Begin starts empty again.
            var entry = new NameEntry();
            entry.Begin();
            Assert.False(entry.Type(Keys.Space, false));
            entry.Type(Keys.H, true);
            Assert.False(entry.Type(Keys.D1, true));
            entry.Type(Keys.NumPad2, false);
            entry.Type(Keys.Space, false);
            Assert.False(entry.Type(Keys.Space, false));
            Assert.False(entry.Type(Keys.OemMinus, false));
            Assert.Equal("H2 ", entry.Text);
            Assert.Equal("H2", entry.Value);
            for (int i = 0; i < 40; i++) entry.Type(Keys.A, false);
            Assert.Equal(MyLocations.MaxNameLength, entry.Text.Length);
            entry.Begin();
            Assert.Equal("", entry.Text);
        }

        /// <summary>
        /// Five fields are name;x;y;z;heading with category Other. Six fields add a category after
        /// the name, and seven and eight add the French and Russian names. Fields are trimmed, an
        /// empty category becomes Other, and heading -90 is kept as 270.
        /// </summary>
        [Theory]
        [InlineData("Pier;10;20;5;90", "Pier|Other|10|20|5|90||")]
        [InlineData(" Pier ; Docks ; 10.5 ; -20 ; 5 ; -90 ", "Pier|Docks|10.5|-20|5|270||")]
        [InlineData("Pier;;1;2;3;4;Quai;Пирс", "Pier|Other|1|2|3|4|Quai|Пирс")]
        [InlineData("Pier;1;2;3", "missing fields (4 of at least 5)")]
        [InlineData("Pier;a;1;2;3;4;5;6;7", "too many fields (9)")]
        [InlineData(";1;2;3;4", "no name")]
        [InlineData("Pier;1,5;2;3;4", "x uses a comma (\"1,5\"): numbers need a dot")]
        [InlineData("Pier;6000.1;2;3;4", "x or y outside the map")]
        [InlineData("Pier;1;2;-100.5;4", "z outside -100 to 1500")]
        [InlineData("Pier;1;2;3;361", "heading outside -360 to 360")]
        public void ALocationLineReadsItsFieldsOrSaysWhyNot(string line, string expected)
        {
            LocationEntry entry = LocationFile.ParseLine(line, out string why);
            string got = entry == null ? why : string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
                entry.Name, entry.Category, entry.X, entry.Y, entry.Z, entry.Heading, entry.NameFr, entry.NameRu);
            Assert.Equal(expected, got);
        }

        [Fact]
        public void ALocationsFileSkipsCommentsBadLinesAndLaterDuplicatesAndWritesBackWhatItRead()
        {
            var warnings = new List<string>();
            // Parse skips the BOM, # comments and blank lines. It warns with file and line for a
            // broken line and for a name repeated in any case, keeping the first entry. Line
            // counts every input line from 1, so Pier's Line is 6. Categories merge regardless of
            // case under the first spelling.
            List<LocationEntry> entries = LocationFile.Parse(new[]
            {
                "\uFEFFHome ; Safe Houses ; 1 ; 2 ; 3 ; 4",
                "# a comment", "", "Broken;1;2",
                "home ; Other ; 5 ; 6 ; 7 ; 8",
                "Pier ; safe houses ; 9 ; 10 ; 11 ; 12 ; Quai",
            }, "test.txt", warnings);
            Assert.Equal(new[] { "Home", "Pier" }, entries.Select(e => e.Name));
            Assert.Equal(new[] { 1, 6 }, entries.Select(e => e.Line));
            Assert.Equal(2, warnings.Count);
            Assert.StartsWith("test.txt line 4: ", warnings[0]);
            Assert.StartsWith("test.txt line 5: duplicate name", warnings[1]);
            Assert.Equal(new[] { "Safe Houses" }, LocationFile.Categories(entries));
            // CategoryKey lowercases the category and drops spaces and punctuation after the
            // loccat prefix.
            Assert.Equal("loccat.safehouses", LocationFile.CategoryKey("Safe Houses!"));

            // A semicolon in a name cannot split the line written back; a Russian name alone stays Russian.
            var odd = new LocationEntry { Name = "A;B", X = 1.234f, Heading = 4.56f, NameRu = "Р" };
            // Format turns the semicolon into a comma and rounds x to two places and heading to
            // one, so 1.234 gives 1.23 and 4.56 gives 4.6.
            LocationEntry back = LocationFile.ParseLine(LocationFile.Format(odd), out string why);
            Assert.Equal("A,B|1.23|4.6||Р", string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3}|{4}",
                back.Name, back.X, back.Heading, back.NameFr, back.NameRu));
        }

        [Fact]
        public void MyLocationsKeepsUniqueNamesNewestFirstAndMovesOldSlotsUnderFreeNames()
        {
            string path = Path.Combine(Session.Folder, "rules", "mine.txt");
            if (File.Exists(path)) File.Delete(path);
            // Load creates the missing file. Add trims names and refuses a repeat in any case, a
            // blank, or a name over MaxNameLength. With Slot 1 taken, NextAutoName gives Slot 2.
            var store = new MyLocations(path);
            store.Load();
            Assert.True(File.Exists(path));
            Assert.True(store.Add(" Home ", new SavedSpot { X = 1f }));
            Assert.False(store.Add("HOME", new SavedSpot()));
            Assert.False(store.Add("  ", new SavedSpot()));
            Assert.False(store.Add(new string('a', MyLocations.MaxNameLength + 1), new SavedSpot()));
            Assert.True(store.Add("Slot 1", new SavedSpot()));
            Assert.Equal("Slot 2", store.NextAutoName("Slot {0}"));

            // Slot 1's name is taken, slot 2 is unreadable, slot 3 keeps its number; slot 1 comes first.
            Assert.Equal(2, store.Migrate(new[] { "10,20,30,40", "1;2", "5,6,7,8", "", "" }, "Slot {0}"));
            // Delete matches in any case and returns false once the name is gone.
            Assert.True(store.Delete("home"));
            Assert.False(store.Delete("home"));
            var reread = new MyLocations(path);
            reread.Load();
            // A fresh store reading the same file sees the migrated slots ahead of the earlier
            // Slot 1, no Home, and slot 1's x, y, z and heading intact.
            Assert.Equal(new[] { "Slot 2", "Slot 3", "Slot 1" }, reread.Entries.Select(e => e.Name));
            Assert.Equal(new[] { 10f, 20f, 30f, 40f }, new[] { reread.Entries[0].X, reread.Entries[0].Y, reread.Entries[0].Z, reread.Entries[0].Heading });
            Assert.Equal(5f, reread.Find("slot 3").X);
        }
    }
}
