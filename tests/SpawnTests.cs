/*
 * Runs the spawner end to end in the game world: a Session opens menu paths and waits in game
 * milliseconds, and the asserts read vehicles and the player through Seen. One Admiral already
 * stands in the world, so a preview or a spawned Admiral is picked out as the one that isn't
 * Seen.Admiral. Marker checks take a screenshot and count strongly green and strongly red pixels
 * in the part of the frame right of the menu.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using GTA;
using Xunit;

namespace IVVaultMenu.Tests
{
    /// <summary>Reads of the stand-in world shared by the tests of jobs 13 to 23.</summary>
    internal static class Seen
    {
        public static Ped Me { get { return Game.LocalPlayer.Character; } }

        public static Vehicle[] Vehicles(string model)
        {
            // Matches on the upper-case model name.
            return World.AllVehicles.Where(v => v.Model.Name == model).ToArray();
        }

        /// <summary>
        /// The first Admiral found: the one already standing in the world.
        /// </summary>
        public static Vehicle Admiral { get { return Vehicles("ADMIRAL")[0]; } }

        /// <summary>Pixels of the marker's green and red lines on the frame, right of the menu.</summary>
        public static int[] MarkerPixels(Session session)
        {
            // Each call overwrites the same file.
            string file = Path.Combine(Session.Folder, "marker.png");
            session.Run("shot " + file);
            int green = 0, red = 0;
            using (var bitmap = new Bitmap(file))
            {
                // Starting at x = 520 skips the menu. Stepping by 2 both ways samples one pixel in
                // four.
                for (int x = 520; x < bitmap.Width; x += 2)
                    for (int y = 0; y < bitmap.Height; y += 2)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        // A pixel counts as green when green beats red by over 40 and blue by over
                        // 20; red uses 40 and 30.
                        if (c.G - c.R > 40 && c.G - c.B > 20) green++;
                        if (c.R - c.G > 40 && c.R - c.B > 30) red++;
                    }
            }
            return new[] { green, red };
        }
    }

    public class SpawnTests
    {
        [Fact]
        public void OnFootTheHighlightedVehicleIsPreviewedEnterSpawnsItAndBringLastFetchesIt()
        {
            var session = new Session();
            session.Open("Vehicles", "Spawner", "Spawn vehicle");
            // 800 ms covers the debounce and the model load.
            session.Run("wait 800");

            Vehicle preview = Seen.Vehicles("ADMIRAL").Single(v => v != Seen.Admiral);
            // The preview stands frozen with no collision, and the player stays on foot.
            Assert.True(preview.FreezePosition);
            Assert.False(preview.Collision);
            Assert.Null(Seen.Me.CurrentVehicle);

            session.Press("Enter");
            session.Run("wait 200");
            // Still two Admirals: Enter turned the preview itself into the car instead of creating
            // another.
            Assert.Equal(2, Seen.Vehicles("ADMIRAL").Length);
            Assert.False(preview.FreezePosition);
            Assert.True(preview.Collision);
            Assert.Equal(preview, Seen.Me.CurrentVehicle);
            Assert.Contains("Admiral spawned", session.Screen);

            // Vehicles › Spawner › Bring last vehicle: 5 m ahead of the player (facing east as the car did), who sits in it.
            Seen.Me.Position = new Vector3(500f, 500f, 21f);
            session.Press("F5", "Back");
            session.Choose("Bring last vehicle");
            Assert.Equal(preview, Seen.Me.CurrentVehicle);
            // Brought 5 m east of (500, 500), at z 20.5, with the player seated in it.
            Assert.True(preview.Position.DistanceTo(new Vector3(505f, 500f, 20.5f)) < 0.1f, "at " + preview.Position);
        }

        [Fact]
        public void ABlockedVehicleSaysWhyOnEnterAndShiftEnterSpawnsItAnyway()
        {
            var session = new Session();
            // Vehicles on every spot a car may take ahead of and behind the player.
            World.CreateVehicle(new Model("BANSHEE"), new Vector3(100f, 206.5f, 20.5f));
            World.CreateVehicle(new Model("BANSHEE"), new Vector3(100f, 195f, 20.5f));
            session.Open("Vehicles", "Spawner", "Spawn vehicle");
            session.Run("wait 800");
            // Still one Admiral.
            Assert.Single(Seen.Vehicles("ADMIRAL"));

            session.Press("Enter");
            // Enter reports the reason instead of spawning.
            Assert.Contains("A vehicle is in the way", session.Screen);
            session.Run("wait 300");
            Assert.Single(Seen.Vehicles("ADMIRAL"));

            // Indoors the next car is refused, and Shift+Enter does not force that refusal: it only says why.
            Seen.Me.Interior = 7;
            session.Press("Right");
            session.Run("wait 2800");
            session.Press("Shift+Enter");
            session.Run("wait 600");
            // Indoors, Shift+Enter forces nothing: no Ambulance appears and the reason is shown.
            Assert.Empty(Seen.Vehicles("AMBULANCE"));
            Assert.Contains("Go outside to spawn a vehicle.", session.Screen);
            Seen.Me.Interior = 0;
            session.Press("Left");
            session.Run("wait 800");

            // Outdoors again, Shift+Enter gets past the vehicles in the way.
            session.Press("Shift+Enter");
            session.Run("wait 600");
            Vehicle spawned = Seen.Vehicles("ADMIRAL").Single(v => v != Seen.Admiral);
            Assert.Equal(spawned, Seen.Me.CurrentVehicle);
            Assert.Contains("Admiral spawned", session.Screen);
        }

        [Fact]
        public void InAVehicleEnterOffersBesideAndReplace()
        {
            var session = new Session();
            Vehicle first = Seen.Admiral;
            Seen.Me.WarpIntoVehicle(first, VehicleSeat.Driver);
            session.Open("Vehicles", "Spawner", "Spawn vehicle");
            session.Run("wait 200");
            // No preview from a vehicle.
            Assert.Single(Seen.Vehicles("ADMIRAL"));

            session.Press("Enter");
            session.Run("wait 200");
            session.Select("Spawn beside me");
            session.Run("wait 200");
            session.Press("Enter");
            session.Run("wait 900");
            Vehicle beside = Seen.Vehicles("ADMIRAL").Single(v => v != first);
            Assert.True(first.Exists());
            Assert.Equal(beside, Seen.Me.CurrentVehicle);
            // Placed 3.5 m from the first car with the same heading, while the first car stays.
            Assert.Equal(3.5f, beside.Position.DistanceTo(first.Position), 1);
            Assert.Equal(first.Heading, beside.Heading, 1);

            // The menu opens again on the list; Replace swaps the vehicle the player sits in.
            Vector3 at = beside.Position;
            session.Press("F5");
            session.Run("wait 200");
            session.Press("Enter");
            session.Run("wait 200");
            session.Select("Replace current vehicle");
            session.Run("wait 200");
            session.Press("Enter");
            session.Run("wait 900");
            // Replace deletes the car the player sat in.
            Assert.False(beside.Exists());
            Vehicle replaced = Seen.Me.CurrentVehicle;
            Assert.NotNull(replaced);
            Assert.NotEqual(beside, replaced);
            // The new car stands at the old one's x and y; height is left out of the check.
            Assert.Equal(0f, replaced.Position.DistanceTo(new Vector3(at.X, at.Y, replaced.Position.Z)), 1);
            Assert.Equal(2, Seen.Vehicles("ADMIRAL").Length);
        }

        [Fact]
        public void TheMarkerDrawsTheFootprintInTheVerdictColourAndTheReasonWhenBlocked()
        {
            // With the setting off, the previewed vehicle stands and nothing is drawn.
            var session = new Session(ini: "[General]\nSpawnMarker=False\n");
            session.Open("Vehicles", "Spawner", "Spawn vehicle");
            session.Run("wait 800");
            // With the marker off, the preview still stands, so there are two Admirals.
            Assert.Equal(2, Seen.Vehicles("ADMIRAL").Length);
            Assert.Equal(new[] { 0, 0 }, Seen.MarkerPixels(session));
            session.Press("Back", "Back", "Back");
            session.Choose("Settings");
            session.Choose("Show spawn marker");
            session.Press("Back");
            foreach (string row in new[] { "Vehicles", "Spawner", "Spawn vehicle" })
                session.Choose(row);
            session.Run("wait 800");
            int[] safe = Seen.MarkerPixels(session);
            // With the marker on, a safe spot draws green and no red.
            Assert.True(safe[0] > 100, "green pixels: " + safe[0]);
            Assert.Equal(0, safe[1]);

            // A boat on land is blocked: red, with its reason.
            session.Press("Down", "Down", "Down");
            // Three rows down is a boat, which is blocked on land.
            session.Run("wait 800");
            int[] blocked = Seen.MarkerPixels(session);
            Assert.True(blocked[1] > 100, "red pixels: " + blocked[1]);
            Assert.Equal(0, blocked[0]);
            Assert.Contains("Boats need water", session.Screen);

            // Nothing from a vehicle.
            Seen.Me.WarpIntoVehicle(Seen.Admiral, VehicleSeat.Driver);
            session.Run("wait 300");
            // In a vehicle nothing is drawn and the reason text is gone.
            Assert.Equal(new[] { 0, 0 }, Seen.MarkerPixels(session));
            Assert.DoesNotContain("Boats need water", session.Screen);
        }

        [Fact]
        public void ATypedModelNameSpawnsAnUnknownOneIsRefusedAndTheLastIsKept()
        {
            var session = new Session();
            session.Open("Vehicles", "Spawner", "Type a model name");
            session.Run("type zzz");
            session.Press("Enter");
            // An unknown name is refused with the name quoted.
            Assert.Contains("No vehicle model called zzz", session.Screen);

            session.Press("Back", "Back", "Back");
            session.Run("type infernus");
            session.Press("Enter");
            session.Run("wait 600");
            // The typed model spawns with the player in it.
            Assert.Equal(Seen.Vehicles("INFERNUS").Single(), Seen.Me.CurrentVehicle);
            // The typed name is saved for the next entry.
            Assert.Contains("LastTypedModel=infernus", File.ReadAllText(Session.IniPath));

            session.Run("wait 100");
            session.Press("F5");
            session.Choose("Type a model name");
            // Reopening starts from the saved name.
            Assert.Contains("Model: infernus_", session.Screen);
        }
    }
}
