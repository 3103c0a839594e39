/*
 * Checks the World page: the clock, weather, freezing time, slow motion, traffic and pedestrian
 * density, putting out fires and gravity. It also checks the free camera, which flies with W,
 * hides the HUD, freezes the player, and hands back control when the player teleports to it.
 */
using System;
using GTA;
using Xunit;

namespace IVVaultMenu.Tests
{
    public class WorldTests
    {
        [Fact]
        public void TheWorldRowsSetTheClockWeatherDensitiesAndGravity()
        {
            var session = new Session();
            // The counter is read first, so only the one call the row makes is counted.
            int fires = World.FiresPutOut;
            session.Open("World");
            session.Select("Time of day");
            // One Right step lands on 13:00, and the toast shows the same time.
            session.Press("Right");
            Assert.Equal(new TimeSpan(13, 0, 0), World.CurrentDayTime);
            Assert.Contains("Time set to 13:00", session.Screen);

            session.Select("Weather");
            session.Press("Right", "Right", "Enter");
            Assert.Equal(Weather.SunnyAndWindy, World.Weather);

            session.Choose("Freeze time");
            session.Run("wait 200");
            Assert.True(World.DayTimeLocked);
            // The clock is frozen after being set, so it still reads 13:00 after a 200 ms tick.
            Assert.Equal(new TimeSpan(13, 0, 0), World.CurrentDayTime);

            session.Choose("Slow motion");
            session.Select("Traffic");
            session.Press("Right");
            session.Select("Pedestrians");
            session.Press("Left");
            session.Choose("Put out fires");
            session.Choose("Zero gravity");
            session.Run("wait 200");
            // One Right step on Traffic gives 2 and one Left step on Pedestrians gives 0.3. Slow
            // motion sets the time scale to 0.4, each compared to three decimals.
            Assert.Equal(0.4f, Game.TimeScale, 3);
            Assert.Equal(2f, World.CarDensity);
            Assert.Equal(0.3f, World.PedDensity, 3);
            Assert.Equal(fires + 1, World.FiresPutOut);
            Assert.False(World.GravityEnabled);
        }

        [Fact]
        public void TheFreeCameraFliesHidesTheHudAndTakesThePlayerToItsSpot()
        {
            var session = new Session();
            Camera gameplay = Game.CurrentCamera;
            session.Open("World", "Free camera");
            session.Run("wait 200");
            Camera free = Game.CurrentCamera;
            Assert.True(free.isActive);
            Assert.True(Seen.Me.FreezePosition);
            Assert.False(Game.HudShown);
            // The free camera starts where the gameplay camera was, compared to one decimal.
            Assert.Equal(gameplay.Position.Y, free.Position.Y, 1);

            // W flies along the view: north and down a little.
            session.Run("hold W 300");
            Vector3 at = free.Position;
            // Holding W for 300 ms must carry the camera more than 1 m north while it also sinks.
            Assert.True(at.Y > gameplay.Position.Y + 1f, "camera at " + at);
            Assert.True(at.Z < gameplay.Position.Z);

            session.Press("F5");
            // With the camera still active, the menu reopens. Teleporting to the camera drops the
            // player to ground under it at Z 21 and restores the HUD and the freeze.
            session.Choose("Teleport to camera");
            session.Run("wait 300");
            Assert.False(free.isActive);
            Assert.True(Game.HudShown);
            Assert.False(Seen.Me.FreezePosition);
            Assert.True(Seen.Me.Position.DistanceTo(new Vector3(at.X, at.Y, 21f)) < 0.05f, "player at " + Seen.Me.Position);
            Assert.Contains("Teleported to the camera", session.Screen);
        }
    }
}
