/*
 * Tests teleporting in two ways: through menu rows in a Session, and by driving SafeTeleport
 * directly with a 500 ms timeout and a fresh Toast whose drawn text is read back. Go either lands
 * a local request at once, or moves and freezes the player. Update then finishes the landing when
 * SurfaceProbe finds ground, or puts the player back once the timeout passes. Every landing pushes
 * the spot left onto History, which TeleportFeatures.ToPrevious pops. In these tests a ground
 * landing leaves the player at Z 21, and at an X of 5000 no surface is found.
 */
using System.Linq;
using System.Threading;
using GTA;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using Xunit;

namespace IVVaultMenu.Tests
{
    public class TeleportTests
    {
        private static void At(float x, float y, float z, Vector3 position)
        {
            // Positions only need to match within 5 cm, so float rounding in the landing does not
            // fail a test. The message shows where the player really is.
            Assert.True(position.DistanceTo(new Vector3(x, y, z)) < 0.05f, "at " + position);
        }

        [Fact]
        public void EachTeleportRowMovesThePlayerWhereItSaysWithItsToast()
        {
            var session = new Session();
            // Without a waypoint the row only toasts, and the player stays at the start spot 100,
            // 200, 21.
            session.Open("Teleport", "Teleport to waypoint");
            Assert.Contains("Set a waypoint on the map first", session.Screen);
            At(100f, 200f, 21f, Seen.Me.Position);

            // The session command sets a map waypoint. The 300 ms wait lets the far teleport
            // finish before the check, and the log names the lookup that found the target.
            session.Run("waypoint 500 500");
            session.Choose("Teleport to waypoint");
            session.Run("wait 300");
            At(500f, 500f, 21f, Seen.Me.Position);
            Assert.Contains("Teleported to waypoint", session.Screen);
            Assert.Contains("Teleport [waypoint] waypoint found by Game.GetWaypoint landed at 500, 500", session.Log);

            // A yellow objective blip at 800, 100 is the target of the objective row.
            Blip.Create(new Vector3(800f, 100f, 0f), BlipType.Coord, BlipIcon.Misc_Objective, BlipColor.Yellow);
            session.Choose("Teleport to objective");
            session.Run("wait 300");
            At(800f, 100f, 21f, Seen.Me.Position);

            session.Choose("Locations");
            session.Choose("Landmarks");
            session.Choose("Clock tower");
            session.Run("wait 300");
            At(300f, 450f, 21f, Seen.Me.Position);
            Assert.Contains("Teleported to Clock tower", session.Screen);

            session.Press("Back", "Back");
            // Move up adds exactly 10 to Z and drop to ground brings Z back to 21. Forward 5 m
            // adds 5 to Y because the heading is 0.
            session.Choose("Move up 10 m");
            At(300f, 450f, 31f, Seen.Me.Position);
            Assert.Contains("Moved up 10 m", session.Screen);
            session.Choose("Drop to ground");
            At(300f, 450f, 21f, Seen.Me.Position);
            session.Choose("Teleport forward 5 m");
            At(300f, 455f, 21f, Seen.Me.Position);
            Assert.Contains("Moved forward 5 m", session.Screen);

            // Previous returns to 300, 450, the spot the forward move left.
            session.Choose("Back to previous position");
            session.Run("wait 300");
            At(300f, 450f, 21f, Seen.Me.Position);

            // The vehicle sits 10 m east, which makes it the nearest one, so the row must seat the
            // player in it.
            Vehicle near = World.CreateVehicle(new Model("BANSHEE"), new Vector3(310f, 450f, 20.5f));
            session.Choose("Into nearest vehicle");
            Assert.Equal(near, Seen.Me.CurrentVehicle);
            Assert.Contains("In the nearest vehicle", session.Screen);
        }

        // ---- SafeTeleport's branches, driven directly on the stand-in world ----

        private static SafeTeleport NewTeleport(out Toast toast)
        {
            // Each direct test starts from a reset world, with the player at 100, 200, 20. The
            // short timeout keeps the timeout case quick.
            Game.Reset();
            toast = new Toast();
            return new SafeTeleport(new MenuSettings { TeleportTimeoutMs = 500 }, toast, new SurfaceProbe());
        }

        /// <summary>The toast's text as it would be drawn now.</summary>
        internal static string Said(Toast toast)
        {
            Theme.Load(Session.Folder);
            var graphics = new GTA.Graphics(1920, 1080);
            toast.Draw(graphics);
            // Draws the toast on a 1920 by 1080 surface and joins every drawn string with spaces.
            return string.Join(" ", graphics.Texts.Select(t => t.Text));
        }

        private static TeleportRequest To(float x, float y, float? z = null)
        {
            // Done is the toast text shown on landing. A null Z makes the request wait for the
            // probe instead of using a stored height.
            return new TeleportRequest { X = x, Y = y, Z = z, Done = "done" };
        }

        [Fact]
        public void ALocalRequestLandsAtOnceOnTheSurfaceOrStaysAndSaysNoGround()
        {
            SafeTeleport teleport = NewTeleport(out Toast toast);
            TeleportRequest ground = To(300f, 200f, 50f);
            // A local request lands inside Go, with no Update needed. Starting from Z 50 at X 300
            // it still lands at 21.
            ground.Local = true;
            teleport.Go(ground);
            At(300f, 200f, 21f, Seen.Me.Position);
            Assert.Equal("done", Said(toast));
            // Over the sea the water surface is the landing, not the seabed.
            ground.X = -1000f;
            teleport.Go(ground);
            At(-1000f, 200f, 1f, Seen.Me.Position);
            // At X -1000 the water surface gives Z 1. At 5000 there is no surface, so the player
            // stays and the toast says so. Only the two landings were pushed, which makes the
            // History count 2.
            ground.X = 5000f;
            teleport.Go(ground);
            At(-1000f, 200f, 1f, Seen.Me.Position);
            Assert.Equal("No safe ground there", Said(toast));
            Assert.Equal(2, teleport.History.Count);

            // An exact height is the landing itself; a driven vehicle moves with the player in it.
            Vehicle car = Seen.Admiral;
            Seen.Me.WarpIntoVehicle(car, VehicleSeat.Driver);
            TeleportRequest exact = To(400f, 200f, 30f);
            // With ExactZ the given height is used without probing. The driven car ends at 30.5
            // and the player stays its driver.
            exact.ExactZ = true;
            teleport.Go(exact);
            At(400f, 200f, 30.5f, car.Position);
            Assert.Equal(car, Seen.Me.CurrentVehicle);
        }

        [Fact]
        public void AFarRequestHoldsSayingLoadingThenLandsOrAfterTheTimeoutPutsThePlayerBack()
        {
            SafeTeleport teleport = NewTeleport(out Toast toast);
            // A far request moves X at once, freezes the player, and shows the loading toast and a
            // debug line. Update then probes, lands at 21, unfreezes the player and clears the
            // line.
            teleport.Go(To(500f, 500f));
            Assert.Equal(500f, Seen.Me.Position.X);
            Assert.True(Seen.Me.FreezePosition);
            Assert.Equal("Loading the area…", Said(toast));
            Assert.NotNull(teleport.DebugLine);
            teleport.Update(false);
            At(500f, 500f, 21f, Seen.Me.Position);
            Assert.False(Seen.Me.FreezePosition);
            Assert.Equal("done", Said(toast));
            Assert.Null(teleport.DebugLine);
            // The pushed spot is where the player stood before Go, 100, 200, 20, and not the
            // landing point.
            Assert.True(teleport.History.TryPop(out SavedSpot left));
            Assert.Equal(new[] { 100f, 200f, 20f }, new[] { left.X, left.Y, left.Z });

            // No surface: held until the timeout, then back where it was.
            teleport.Go(To(5000f, 5000f));
            teleport.Update(false);
            Assert.Equal(5000f, Seen.Me.Position.X);
            // Sleeping 550 ms passes the 500 ms timeout, so the next Update gives up and restores
            // 500, 500, 21.
            Thread.Sleep(550);
            teleport.Update(false);
            At(500f, 500f, 21f, Seen.Me.Position);
            Assert.False(Seen.Me.FreezePosition);
            Assert.Equal("Can't find safe ground there. You stay where you are.", Said(toast));
            // Cancel puts back too; with nothing held it does nothing.
            teleport.Go(To(5000f, 5000f));
            // Cancel puts the player back just as the timeout does. A second Cancel with nothing
            // held changes nothing.
            teleport.Cancel("test");
            teleport.Cancel("nothing held");
            At(500f, 500f, 21f, Seen.Me.Position);
            Assert.False(Seen.Me.FreezePosition);

            // A stored height is searched from just above it, and its heading is taken.
            TeleportRequest spot = To(300f, 450f, 20f);
            // Probing from just above the stored Z of 20 finds the ground at 21, and heading 90 is
            // applied to the player.
            spot.Heading = 90f;
            teleport.Go(spot);
            teleport.Update(false);
            At(300f, 450f, 21f, Seen.Me.Position);
            Assert.Equal(90f, Seen.Me.Heading);
        }

        [Fact]
        public void PreviousWalksBackThroughTheLastFiveSpotsThenSaysThereIsNone()
        {
            SafeTeleport teleport = NewTeleport(out Toast toast);
            var features = new TeleportFeatures(new MenuSettings(), toast, new SurfaceProbe(), teleport);
            // Six exact hops, from 200 to 700, try to push 100, 200, 300, 400, 500 and 600.
            // History keeps only the last five, so 100 is dropped.
            for (int x = 200; x <= 700; x += 100)
            {
                TeleportRequest hop = To(x, 200f, 20f);
                hop.ExactZ = true;
                teleport.Go(hop);
            }
            foreach (float x in new[] { 600f, 500f, 400f, 300f, 200f })
            {
                // Going back pops the spots 600 down to 200 without pushing new ones, so History
                // ends empty. Update lets any held landing finish.
                features.ToPrevious();
                teleport.Update(false);
                At(x, 200f, 21f, Seen.Me.Position);
            }
            Assert.Equal(0, teleport.History.Count);
            // With History empty, ToPrevious leaves the player at 200 and only toasts.
            features.ToPrevious();
            At(200f, 200f, 21f, Seen.Me.Position);
            Assert.Equal("No previous position yet", Said(toast));
        }
    }
}
