/*
 * Checks the current-vehicle rows against a car the player sits in: the repair, the tyre and
 * indestructible toggles, the engine, and the two-press delete. It then checks that doors, lock
 * and paint act on a second vehicle after the player switches to it.
 */
using GTA;
using Xunit;

namespace IVVaultMenu.Tests
{
    public class VehicleTests
    {
        [Fact]
        public void TheCurrentVehicleRowsMendOpenLockAndDeleteOnTheSecondPress()
        {
            var session = new Session();
            Vehicle car = Seen.Admiral;
            Seen.Me.WarpIntoVehicle(car, VehicleSeat.Driver);
            // Health and engine health start below 1000, so the fix row has something to restore.
            // The same row also clears dirt to 0.
            car.Health = 300;
            car.EngineHealth = 100f;

            session.Open("Vehicles", "Current vehicle", "Fix and clean vehicle");
            Assert.Equal(1000, car.Health);
            Assert.Equal(1000f, car.EngineHealth);
            Assert.Equal(0f, car.Dirtyness);
            Assert.Contains("Vehicle repaired", session.Screen);

            // Turning indestructible off leaves the unburstable tyres on.
            session.Choose("Unburstable tires");
            // Indestructible is turned on and then, with Enter, off again, while the tyres must
            // stay unburstable. The waits let each toggle apply on a tick.
            session.Choose("Indestructible vehicle");
            session.Run("wait 150");
            session.Press("Enter");
            session.Run("wait 150");
            Assert.False(car.CanTiresBurst);

            session.Choose("Engine on/off");
            Assert.True(car.EngineRunning);

            // The first press only arms the delete and shows a prompt. The second press removes
            // the car and leaves the player on foot at Z 21.
            session.Choose("Delete current vehicle");
            Assert.True(car.Exists());
            Assert.Contains("Press Enter again to delete this vehicle", session.Screen);
            session.Press("Enter");
            Assert.False(car.Exists());
            Assert.Null(Seen.Me.CurrentVehicle);
            Assert.Equal(21f, Seen.Me.Position.Z, 1);

            // Doors, lock and paint act on the vehicle the player sits in.
            Vehicle other = Seen.Vehicles("BANSHEE")[0];
            Seen.Me.WarpIntoVehicle(other, VehicleSeat.Driver);
            session.Press("Back");
            session.Choose("Doors and lights");
            session.Choose("Door");
            Assert.True(other.Door(VehicleDoor.LeftFront).isOpen);
            session.Select("Lock");
            // Two Right steps from the current lock value reach CannotBeTriedToOpen, and Enter
            // applies it.
            session.Press("Right", "Right", "Enter");
            Assert.Equal(DoorLock.CannotBeTriedToOpen, other.DoorLock);
            session.Press("Back");
            session.Choose("Vehicle color");
            session.Select("Primary");
            // One Right step on Primary sets the colour index to 1.
            session.Press("Right");
            Assert.Equal(new ColorIndex(1), other.Color);
        }
    }
}
