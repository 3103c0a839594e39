/*
 * Checks the Settings utility rows, the credits page, and how the script stops after an error. An
 * error is forced through reflection: a private field of the script is set to null, so the next
 * tick or key press throws. The tests then check the log line and the on-screen notice. They also
 * check that the camera, the freeze and the HUD are restored, and that the menu key no longer
 * opens the menu.
 */
using System.IO;
using System.Reflection;
using GTA;
using JalraNix.IVVaultMenu.Core;
using Xunit;

namespace IVVaultMenu.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void UtilityHidesTheHudShowsCoordinatesAndTurnsEveryCheatOff()
        {
            var session = new Session();
            session.Open("Settings", "Utility", "Hide HUD and radar");
            session.Choose("Show coordinates");
            session.Run("wait 200");
            Assert.False(Game.HudShown);
            // X, Y and Z show one decimal and the heading shows a whole number, with three spaces
            // between the parts.
            Assert.Contains("X 100.0   Y 200.0   Z 21.0   H 0", session.Screen);

            // Turning all cheats off also undoes the utility rows: the HUD comes back and the
            // coordinates go away.
            session.Choose("Turn off all cheats");
            session.Run("wait 200");
            Assert.True(Game.HudShown);
            string screen = session.Screen;
            Assert.DoesNotContain("X 100.0", screen);
            Assert.Contains("All cheats turned off", screen);
        }

        [Fact]
        public void CreditsShowTheVersionAndTheMakerAndCannotBePinned()
        {
            var session = new Session();
            session.Open("Settings", "Credits");
            string screen = session.Screen;
            Assert.Contains("IV Vault Menu v" + MenuVersion.Number, screen);
            Assert.Contains("Made by JalraNix", screen);

            // Pressing F on the credits row leaves the Favorites entry in the ini empty, and the
            // credits page stays open.
            session.Press("F", "Enter");
            Assert.Contains("Favorites=\r\n", File.ReadAllText(Session.IniPath));
            Assert.Contains("Made by JalraNix", session.Screen);
        }

        private static void Break(Session session, string field)
        {
            // The field is looked up by name among private instance fields. If the name does not
            // match, GetField returns null and the call throws before any assert runs.
            session.Host.Script.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(session.Host.Script, null);
        }

        [Fact]
        public void EventsAreLoggedAndAnErrorInATickOrAKeyStopsTheModCleanly()
        {
            var session = new Session();
            Assert.Contains("Menu built (F5 to open", session.Log);
            session.Open("World", "Free camera");
            session.Run("wait 200");
            Assert.Contains("Free camera on at", session.Log);

            // A tick fails: the camera is let go and the menu says so once, then stays off.
            Break(session, "_world");
            session.Run("wait 200");
            Assert.Contains("Error in tick, IV Vault Menu stopped", session.Log);
            Assert.Contains("IV Vault Menu hit an error", session.Screen);
            // The free camera that was on before the error must be inactive, with the player
            // unfrozen and the HUD shown.
            Assert.False(Game.CurrentCamera.isActive);
            Assert.False(Seen.Me.FreezePosition);
            Assert.True(Game.HudShown);
            session.Press("F5");
            Assert.DoesNotContain("Main menu", session.Screen);

            // A key fails.
            session = new Session();
            Break(session, "_worldMenu");
            session.Press("F5");
            Assert.Contains("Error in menu key, IV Vault Menu stopped", session.Log);
            Assert.Contains("IV Vault Menu hit an error", session.Screen);
            session.Press("F5");
            Assert.DoesNotContain("Main menu", session.Screen);
        }
    }
}
