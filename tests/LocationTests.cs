/*
 * Checks saved locations through a Session. A spot is recorded under a typed or numbered name, the
 * player teleports back to it, a second confirming press deletes it, and old ini slots are moved
 * into the locations file. After each step the file at Session.MyLocationsPath is read through
 * Saved to prove what was stored. Passing ini or myLocations text to the Session constructor fills
 * those files before the menus run.
 */
using System.IO;
using System.Linq;
using GTA;
using Xunit;

namespace IVVaultMenu.Tests
{
    public class LocationTests
    {
        private static string[] Saved()
        {
            // Skips lines that start with #, so each line that is kept is one saved location.
            return File.ReadAllLines(Session.MyLocationsPath).Where(l => !l.StartsWith("#")).ToArray();
        }

        [Fact]
        public void ARecordedSpotIsListedSavedTeleportedToAndDeletedOnTheSecondPress()
        {
            var session = new Session();
            session.Open("Teleport", "My locations", "Record location");
            session.Run("type Home");
            session.Press("Enter");
            Assert.Contains("Saved: Home", session.Screen);
            // A saved line reads name ; Mine ; x ; y ; z ; heading, with two decimals for
            // coordinates and one for heading. The values are the player's position when the spot
            // was recorded.
            Assert.Equal(new[] { "Home ; Mine ; 100.00 ; 200.00 ; 20.00 ; 0.0" }, Saved());

            // The player is moved far away first, so arriving near Home proves the teleport
            // happened.
            Seen.Me.Position = new Vector3(900f, 900f, 21f);
            session.Run("wait 100");
            session.Choose("Home");
            session.Run("wait 300");
            // The player is expected one unit above the saved height of 20.00, within 0.05.
            Assert.True(Seen.Me.Position.DistanceTo(new Vector3(100f, 200f, 21f)) < 0.05f, "at " + Seen.Me.Position);
            Assert.Contains("Teleported to Home", session.Screen);

            // Right turns the Home row to its next option, and Enter there only asks for
            // confirmation. The line stays in the file until the second Enter.
            session.Press("Right", "Enter");
            Assert.Contains("Press Enter again to delete Home", session.Screen);
            Assert.Single(Saved());
            session.Press("Enter");
            Assert.Empty(Saved());
            Assert.Contains("Nothing recorded yet", session.Screen);
        }

        [Fact]
        public void AnEmptyNameTakesTheNextNumberAndAUsedNameIsRefused()
        {
            // The file already holds Location 1, so a blank name becomes Location 2.
            var session = new Session(myLocations: "Location 1 ; Mine ; 1 ; 2 ; 20 ; 0\r\n");
            session.Open("Teleport", "My locations", "Record location");
            session.Run("wait 100");
            session.Press("Enter");
            Assert.Contains("Saved: Location 2", session.Screen);

            session.Run("wait 100");
            session.Choose("Record location");
            // A name that differs from Location 1 only in case still counts as taken.
            session.Run("type location 1", "wait 100");
            session.Press("Enter");
            Assert.Contains("location 1 already exists. Pick another name.", session.Screen);
            // The entry stays open to be mended.
            Assert.Contains("location 1_", session.Screen);
            // The file holds only the original entry and Location 2; the refused name added
            // nothing.
            Assert.Equal(2, Saved().Length);
        }

        [Fact]
        public void OldIniSlotsMoveToTheLocationsFileOnce()
        {
            // Slot2 cannot be read and is dropped. The two readable slots become Slot 1 and Slot
            // 3, keep their numbers, and are removed from the ini.
            new Session(ini: "[Teleport]\nSlot1=10,20,20,90\nSlot2=bad\nSlot3=30.5,40,20,0\n");
            string[] moved = Saved();
            Assert.Equal(new[] { "Slot 1 ; Mine ; 10.00 ; 20.00 ; 20.00 ; 90.0", "Slot 3 ; Mine ; 30.50 ; 40.00 ; 20.00 ; 0.0" }, moved);
            string ini = File.ReadAllText(Session.IniPath);
            Assert.DoesNotContain("Slot1", ini);

            // A second session over the moved files must not migrate again: the list is unchanged
            // and still shows in the menu.
            var again = new Session(ini: ini, myLocations: File.ReadAllText(Session.MyLocationsPath));
            Assert.Equal(moved, Saved());
            again.Open("Teleport", "My locations");
            Assert.Contains("Slot 3", again.Screen);
        }
    }
}
