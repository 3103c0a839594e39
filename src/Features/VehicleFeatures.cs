/*
 * Runs the player's vehicle features: one-shot actions called from the menu, plus per-frame upkeep
 * driven by Tick. Tick reads the settings each frame to apply indestructibility, bike grip, the
 * speed boost, auto-repair and tire protection to whatever vehicle the player is in, then
 * refreshes the speedometer text. DrawSpeedometer only paints the text that Tick last left, so
 * nothing appears until Tick has run. The protected vehicle and the tire vehicle are tracked
 * separately, and each is released when the player changes vehicle or the option is turned off, so
 * only the current vehicle keeps these changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GTA;
using GTA.Native;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Spawning;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// Vehicle actions, protection and the speedometer.
    /// </summary>
    internal sealed class VehicleFeatures
    {
        /// <summary>
        /// Door order matches the first six entries of DoorKeys; the seventh key, "door.all", has
        /// no door and is handled as the all-doors case in ToggleDoor.
        /// </summary>
        public static readonly VehicleDoor[] Doors =
            { VehicleDoor.LeftFront, VehicleDoor.RightFront, VehicleDoor.LeftRear,
              VehicleDoor.RightRear, VehicleDoor.Hood, VehicleDoor.Trunk };

        public static readonly List<string> DoorKeys = new List<string>
        {
            "door.leftfront", "door.rightfront", "door.leftrear", "door.rightrear",
            "door.hood", "door.trunk", "door.all"
        };

        /// <summary>
        /// Parallel to LockKeys: each index picks both the lock applied and the label shown.
        /// </summary>
        public static readonly DoorLock[] Locks =
            { DoorLock.None, DoorLock.LockOutPlayer, DoorLock.CannotBeTriedToOpen };

        public static readonly List<string> LockKeys = new List<string>
        {
            "lock.none", "lock.inside", "lock.locked"
        };

        /// <summary>
        /// Indexed by the same position as LightKeys, so auto, on and off map to native modes 0, 2
        /// and 1.
        /// </summary>
        private static readonly int[] LightModes = { 0, 2, 1 };

        public static readonly List<string> LightKeys = new List<string>
        {
            "lights.auto", "lights.on", "lights.off"
        };

        public static readonly List<string> UnitKeys = new List<string>
        {
            "unit.auto", "unit.kmh", "unit.mph"
        };

        /// <summary>
        /// Model names checked by HasSiren; vehicles with other models report that they have no
        /// siren.
        /// </summary>
        private static readonly string[] SirenModels =
        {
            "POLICE", "POLICE2", "POLPATRIOT", "NOOSE", "NSTOCKADE", "PSTOCKADE", "FBI",
            "AMBULANCE", "FIRETRUK", "POLICEB", "NOOSEBIKE", "APC", "POLICEW"
        };

        private const float FlipSearch = 10f;
        private const float FlipLift = 1f;
        private const float DriverDoorOffset = -2.5f;
        private const float GroundProbeLift = 2f;
        /// <summary>
        /// Boost never raises the speed past this value, whatever the boost level adds.
        /// </summary>
        private const float BoostCap = 75f;                // m/s, about 270 km/h
        private const int BoostMs = 600;
        private const int BoostCooldownMs = 1000;
        private const int AutoRepairCooldownMs = 3000;
        private const int FullVehicleHealth = 1000;

        private const float MetersPerSecondToKmh = 3.6f;
        private const float MetersPerSecondToMph = 2.23694f;
        private const float SpeedoWidth = 180f;
        private const float SpeedoHeight = 40f;
        private const float SpeedoMargin = 24f;

        /// <summary>
        /// Tick count of the last auto-repair, used for the cooldown.
        /// </summary>
        private int _repairedAt;
        /// <summary>
        /// Vehicle whose tires were made unburstable by KeepTires, so they can be made burstable
        /// again when it is left.
        /// </summary>
        private Vehicle _tireVehicle;
        /// <summary>
        /// Last formatted speed, or null when no speedometer should be drawn.
        /// </summary>
        private string _speedText;
        /// <summary>
        /// Vehicle the hazard state below refers to; a different vehicle starts with hazards
        /// treated as off.
        /// </summary>
        private Vehicle _hazardVehicle;
        private bool _hazardsOn;
        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        private readonly VehicleSpawner _spawner;
        private readonly SurfaceProbe _probe;
        private readonly Func<bool> _isMenuOpen;
        /// <summary>
        /// Vehicle made indestructible by Tick; released when the player leaves it or the option is
        /// cleared.
        /// </summary>
        private Vehicle _protectedVehicle;
        /// <summary>
        /// Key state from the previous tick, so a boost starts only on the press, not while the key
        /// is held.
        /// </summary>
        private bool _boostKeyDown;
        private int _boostUntil;
        private int _boostLastAt;
        private float _boostTarget;
        private bool _boosting;
        private readonly Random _random = new Random();
        /// <summary>
        /// Cleared after the headlight native throws once, so later requests report unsupported
        /// without calling it again.
        /// </summary>
        private bool _lightsWork = true;
        private readonly ConfirmStep _deleteStep = new ConfirmStep();

        public VehicleFeatures(MenuSettings settings, Toast toast, VehicleSpawner spawner,
                               SurfaceProbe probe, Func<bool> isMenuOpen)
        {
            _settings = settings;
            _toast = toast;
            _spawner = spawner;
            _probe = probe;
            _isMenuOpen = isMenuOpen;
        }

        /// <summary>
        /// Call once per frame. Protection runs before tire keeping, so if releasing the protected
        /// vehicle clears _tireVehicle, KeepTires picks the current vehicle up again in the same
        /// frame.
        /// </summary>
        public void Tick(Ped me)
        {
            if (_settings.IndestructibleVehicle)
            {
                Vehicle current = GameHelpers.CurrentVehicle(me);
                // Only acts on a change of vehicle, so a car is made proof once rather than every
                // frame; getting out (current null) releases the old one.
                if (current != _protectedVehicle)
                {
                    ReleaseProtectedVehicle();
                    if (current != null)
                    {
                        Protect(current, true);
                    }
                    _protectedVehicle = current;
                }
            }
            if (_settings.NeverFallOffBike)
            {
                me.CanBeKnockedOffBike = false;
            }
            if (_settings.SpeedBoost)
            {
                UpdateBoost(me);
            }
            if (_settings.AutoRepair)
            {
                AutoRepair(me);
            }
            if (_settings.UnburstableTires)
            {
                KeepTires(me);
            }
            UpdateSpeedometer(me);
        }

        /// <summary>
        /// Turning the option on needs no work here, as Tick applies it from the next frame.
        /// </summary>
        public void SetUnburstableTires(bool on)
        {
            if (!on)
            {
                ReleaseTires();
            }
        }

        public void SetSpeedometer(bool on)
        {
            if (!on)
            {
                // Clears the text at once so the box vanishes before the next Tick.
                _speedText = null;
            }
        }

        public void SetBoostLevel(int index)
        {
            _settings.BoostLevel = BoostLevel.Clamp(index);
            _settings.Save();
            _toast.Say("toast.boostlevel", Strings.T(BoostLevel.Keys[_settings.BoostLevel]));
        }

        public void SetSpeedUnit(int index)
        {
            // Clamp keeps the stored unit inside the three UnitKeys entries, so an index of 5
            // becomes 2 (mph).
            _settings.SpeedUnit = (SpeedUnit)Clamp(index, UnitKeys.Count);
            _settings.Save();
            _toast.Say("toast.unit", Strings.T(UnitKeys[(int)_settings.SpeedUnit]));
        }

        public void InstantStop()
        {
            Vehicle vehicle = GameHelpers.VehicleOrNotice(GameHelpers.PlayerPed(), _toast);
            if (vehicle == null)
            {
                return;
            }
            // Cancels a running boost, which would otherwise push the speed back up on the next
            // tick.
            _boosting = false;
            vehicle.Speed = 0f;
            vehicle.Velocity = new Vector3(0f, 0f, 0f);
            _toast.Say("toast.stopped");
        }

        public void ToggleDoor(int index)
        {
            Vehicle vehicle = GameHelpers.VehicleOrNotice(GameHelpers.PlayerPed(), _toast);
            if (vehicle == null)
            {
                return;
            }
            // Index 6 ("door.all") is at or past Doors.Length and takes the all-doors branch.
            int i = Clamp(index, DoorKeys.Count);
            if (i >= Doors.Length)
            {
                // If any one door is open all doors are closed; only when every door is shut are
                // they all opened.
                bool open = false;
                foreach (VehicleDoor door in Doors)
                {
                    open |= vehicle.Door(door).isOpen;
                }
                foreach (VehicleDoor door in Doors)
                {
                    if (open)
                    {
                        vehicle.Door(door).Close();
                    }
                    else
                    {
                        vehicle.Door(door).Open();
                    }
                }
                _toast.Say(open ? "toast.doors.closed" : "toast.doors.opened");
                return;
            }
            GTA.value.VehicleDoor selected = vehicle.Door(Doors[i]);
            bool wasOpen = selected.isOpen;
            if (wasOpen)
            {
                selected.Close();
            }
            else
            {
                selected.Open();
            }
            _toast.Say(wasOpen ? "toast.door.closed" : "toast.door.opened", Strings.T(DoorKeys[i]));
        }

        public void SetLock(int index)
        {
            Vehicle vehicle = GameHelpers.VehicleOrNotice(GameHelpers.PlayerPed(), _toast);
            if (vehicle == null)
            {
                return;
            }
            // Out-of-range indexes fall back to the nearest end, so the lock and its label always
            // come from the same entry.
            int i = Clamp(index, Locks.Length);
            vehicle.DoorLock = Locks[i];
            _toast.Say("toast.lock", Strings.T(LockKeys[i]));
        }

        public void ToggleEngine()
        {
            Vehicle vehicle = GameHelpers.VehicleOrNotice(GameHelpers.PlayerPed(), _toast);
            if (vehicle == null)
            {
                return;
            }
            bool on = !vehicle.EngineRunning;
            vehicle.EngineRunning = on;
            _toast.Say(on ? "toast.engine.on" : "toast.engine.off");
        }

        public void SetLights(int index)
        {
            Vehicle vehicle = GameHelpers.VehicleOrNotice(GameHelpers.PlayerPed(), _toast);
            if (vehicle == null)
            {
                return;
            }
            if (!_lightsWork)
            {
                _toast.Say("toast.unsupported");
                return;
            }
            int i = Clamp(index, LightModes.Length);
            try
            {
                // Headlight mode: 0 restores the default, 1 is off, 2 is on
                Function.Call("FORCE_CAR_LIGHTS", vehicle, LightModes[i]);
                _toast.Say("toast.lights", Strings.T(LightKeys[i]));
            }
            catch (Exception ex)
            {
                _lightsWork = false;
                Log.Write("FORCE_CAR_LIGHTS failed, headlights left out: " + ex.Message);
                _toast.Say("toast.unsupported");
            }
        }

        public void ToggleSiren()
        {
            Vehicle vehicle = GameHelpers.VehicleOrNotice(GameHelpers.PlayerPed(), _toast);
            if (vehicle == null)
            {
                return;
            }
            if (!HasSiren(vehicle))
            {
                _toast.Say("toast.siren.none");
                return;
            }
            bool on = !vehicle.SirenActive;
            vehicle.SirenActive = on;
            _toast.Say(on ? "toast.siren.on" : "toast.siren.off");
        }

        public void ToggleHazards()
        {
            Vehicle vehicle = GameHelpers.VehicleOrNotice(GameHelpers.PlayerPed(), _toast);
            if (vehicle == null)
            {
                return;
            }
            // Hazards start on when they were off or when the player is in another vehicle than
            // the one last toggled, since that vehicle's state is not tracked.
            bool on = !_hazardsOn || vehicle != _hazardVehicle;
            vehicle.HazardLightsOn = on;
            _hazardsOn = on;
            _hazardVehicle = vehicle;
            _toast.Say(on ? "toast.hazards.on" : "toast.hazards.off");
        }

        public void RandomPaint()
        {
            Vehicle vehicle = GameHelpers.VehicleOrNotice(GameHelpers.PlayerPed(), _toast);
            if (vehicle == null)
            {
                return;
            }
            // Random.Next excludes its upper bound, so indexes run from 0 to CarcolsCount - 1.
            vehicle.Color = new ColorIndex(_random.Next(0, VehicleColors.CarcolsCount));
            vehicle.FeatureColor1 = new ColorIndex(_random.Next(0, VehicleColors.CarcolsCount));
            _toast.Say("toast.paint.random");
        }

        public void BringLast()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me != null)
            {
                _spawner.BringLast(me);
            }
        }

        public void ReleaseTires()
        {
            // Leaves the protected vehicle alone so that disabling unburstable tires does not undo
            // the tire setting indestructibility applied.
            if (_tireVehicle != null && _tireVehicle.Exists() && _tireVehicle != _protectedVehicle)
            {
                _tireVehicle.CanTiresBurst = true;
            }
            _tireVehicle = null;
        }

        /// <summary>
        /// Draws a 180 by 40 box 24 pixels from the bottom-right corner; at 1920 by 1080 its
        /// top-left is at 1716, 1016.
        /// </summary>
        public void DrawSpeedometer(GTA.Graphics graphics)
        {
            string text = _speedText;
            if (text == null)
            {
                return;
            }
            graphics.Scaling = FontScaling.Pixel;
            Size size = Game.Resolution;
            RectangleF box = new RectangleF(size.Width - SpeedoWidth - SpeedoMargin,
                size.Height - SpeedoHeight - SpeedoMargin, SpeedoWidth, SpeedoHeight);
            graphics.DrawRectangle(box, Theme.CharcoalGlass);
            graphics.DrawText(text, box, TextAlignment.Center | TextAlignment.VerticalCenter | TextAlignment.SingleLine,
                Theme.Ivory, Theme.Current.Toast);
        }

        private void UpdateSpeedometer(Ped me)
        {
            // Turning the speedometer off or leaving the vehicle both end here with no text.
            Vehicle vehicle = _settings.Speedometer ? GameHelpers.CurrentVehicle(me) : null;
            if (vehicle == null)
            {
                _speedText = null;
                return;
            }
            bool kmh = _settings.UsesKmh;
            // Speed is in metres per second: 20 m/s shows as 72 km/h or, as 44.74 rounds to 45, 45
            // mph.
            float speed = vehicle.Speed * (kmh ? MetersPerSecondToKmh : MetersPerSecondToMph);
            _speedText = Strings.Number((int)Math.Round(speed)) + " " + Strings.T(kmh ? "speedo.kmh" : "speedo.mph");
        }

        private void AutoRepair(Ped me)
        {
            Vehicle vehicle = GameHelpers.CurrentVehicle(me);
            if (vehicle == null)
            {
                return;
            }
            // Tick counts are subtracted rather than compared, so the cooldown still works when
            // Environment.TickCount wraps.
            int now = Environment.TickCount;
            // Repairs at most once every 3000 ms: a repair at 10000 blocks further repairs until
            // 13000.
            if (now - _repairedAt < AutoRepairCooldownMs)
            {
                return;
            }
            // Full vehicle, engine and tank health all count as done
            if (vehicle.Health >= FullVehicleHealth && vehicle.EngineHealth >= FullVehicleHealth &&
                vehicle.PetrolTankHealth >= FullVehicleHealth)
            {
                return;
            }
            _repairedAt = now;
            vehicle.Repair();
        }

        private void KeepTires(Ped me)
        {
            Vehicle vehicle = GameHelpers.CurrentVehicle(me);
            // Only acts when the vehicle changes, releasing the old one before taking the new one;
            // on foot this leaves _tireVehicle null.
            if (vehicle == _tireVehicle)
            {
                return;
            }
            ReleaseTires();
            _tireVehicle = vehicle;
            if (vehicle != null)
            {
                vehicle.CanTiresBurst = false;
            }
        }

        private static bool HasSiren(Vehicle vehicle)
        {
            Model model = vehicle.Model;
            foreach (string sirenModel in SirenModels)
            {
                if (model == new Model(sirenModel))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pins an index into 0 to count - 1: with a count of 3, -1 gives 0 and 5 gives 2.
        /// </summary>
        private static int Clamp(int index, int count)
        {
            if (index < 0)
            {
                return 0;
            }
            if (index < count)
            {
                return index;
            }
            return count - 1;
        }

        public void Fix()
        {
            Vehicle vehicle = GameHelpers.VehicleOrNotice(GameHelpers.PlayerPed(), _toast);
            if (vehicle == null)
            {
                return;
            }
            vehicle.Repair();
            vehicle.Wash();
            // Wash is followed by setting dirt to zero directly, so the vehicle also reports as
            // clean.
            vehicle.Dirtyness = 0f;
            _toast.Say("toast.repaired");
        }

        public void SetIndestructible(bool on)
        {
            if (!on)
            {
                ReleaseProtectedVehicle();
            }
        }

        public void SetNeverFallOffBike(bool on)
        {
            Ped me = GameHelpers.PlayerPed();
            if (!on && me != null)
            {
                me.CanBeKnockedOffBike = true;
            }
        }

        public void StopBoost()
        {
            _boosting = false;
        }

        public void Paint(int index, bool primary)
        {
            Vehicle vehicle = GameHelpers.VehicleOrNotice(GameHelpers.PlayerPed(), _toast);
            if (vehicle == null)
            {
                return;
            }
            // Out-of-range palette indexes snap to the first or last colour, keeping the colour
            // and its label in step.
            int i = Math.Max(0, Math.Min(index, VehicleColors.Palette.Length - 1));
            if (primary)
            {
                vehicle.Color = VehicleColors.Palette[i];
            }
            else
            {
                vehicle.FeatureColor1 = VehicleColors.Palette[i];
            }
            _toast.Say("toast.color", Strings.T(VehicleColors.Keys[i]));
        }

        /// <summary>
        /// Works on the vehicle the player is in or, on foot, on the last vehicle if it still
        /// exists within 10 m.
        /// </summary>
        public void Flip()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null)
            {
                return;
            }
            Vehicle vehicle = GameHelpers.CurrentVehicle(me);
            if (vehicle == null)
            {
                Vehicle last = Game.LocalPlayer.LastVehicle;
                if (last != null && last.Exists() && last.Position.DistanceTo(me.Position) <= FlipSearch)
                {
                    vehicle = last;
                }
            }
            if (vehicle == null)
            {
                _toast.Say("toast.noflip");
                return;
            }
            // Heading is saved first because zeroing the rotation also resets it; the 1 m lift
            // gives room to right the vehicle before it is settled on the ground.
            float heading = vehicle.Heading;
            Vector3 position = vehicle.Position;
            vehicle.Position = new Vector3(position.X, position.Y, position.Z + FlipLift);
            vehicle.Rotation = new Vector3(0f, 0f, 0f);
            vehicle.Heading = heading;
            vehicle.PlaceOnGroundProperly();
            _toast.Say("toast.flipped");
        }

        /// <summary>
        /// Needs two presses within ConfirmStep's window; any refusal resets the step so an old
        /// first press can never confirm a later delete.
        /// </summary>
        public void DeleteCurrent()
        {
            Ped me = GameHelpers.PlayerPed();
            Vehicle vehicle = GameHelpers.CurrentVehicle(me);
            if (vehicle == null)
            {
                _deleteStep.Reset();
                _toast.Say("toast.onfoot");
                return;
            }
            // Mission vehicles are refused unless the spawner created them.
            if (vehicle.isRequiredForMission && !_spawner.Owns(vehicle))
            {
                _deleteStep.Reset();
                _toast.Say("toast.delete.mission");
                return;
            }
            if (!_deleteStep.Press(Environment.TickCount))
            {
                // The prompt stays up for the confirm window.
                _toast.Show(Strings.T("toast.delete.confirm"), ConfirmStep.WindowMs);
                return;
            }
            // Player is placed 2.5 m out along the vehicle's side axis; the ground is probed from
            // 2 m above that spot, and the player lands 1 m above the ground found, or 1 m above
            // door height when no ground is found.
            Vector3 door = vehicle.GetOffsetPosition(new Vector3(DriverDoorOffset, 0f, 0f));
            float? ground = _probe.Ground(door.X, door.Y, door.Z + GroundProbeLift);
            float exitZ = ground.HasValue ? ground.Value + 1f : door.Z + 1f;
            Natives.WarpOutOfVehicle(me, door.X, door.Y, exitZ);
            vehicle.PassengersLeaveVehicle(true);
            // The spawner forgets the vehicle before deletion, so it no longer tracks a handle
            // that will stop existing.
            _spawner.Forget(vehicle);
            GameHelpers.DeleteOwned(vehicle);
            _toast.Say("toast.deleted");
            Log.Write("Deleted the player's vehicle");
        }

        public void ResetDeleteStep()
        {
            _deleteStep.Reset();
        }

        /// <summary>
        /// Same routine applies and removes protection: on blocks damage, visible damage and tire
        /// bursts and sets all five proofs; off reverses each of them.
        /// </summary>
        private static void Protect(Vehicle vehicle, bool on)
        {
            vehicle.CanBeDamaged = !on;
            vehicle.CanBeVisiblyDamaged = !on;
            vehicle.CanTiresBurst = !on;
            vehicle.MakeProofTo(on, on, on, on, on);
        }

        private void ReleaseProtectedVehicle()
        {
            if (_protectedVehicle != null && _protectedVehicle.Exists())
            {
                Protect(_protectedVehicle, false);
            }
            // Releasing protection also made the tires burstable, so KeepTires must treat this
            // vehicle as untaken and set it again if the option is on.
            if (_tireVehicle == _protectedVehicle)
            {
                _tireVehicle = null;
            }
            _protectedVehicle = null;
        }

        private void UpdateBoost(Ped me)
        {
            // Key state is read before the vehicle checks, so a press made on foot or with the
            // menu open is consumed and does not start a boost later.
            bool held = Game.isKeyPressed(_settings.SpeedBoostKey);
            bool pressed = held && !_boostKeyDown;
            _boostKeyDown = held;
            int now = Environment.TickCount;
            Vehicle vehicle = GameHelpers.CurrentVehicle(me);
            // Boost only applies to the driver of a non-helicopter vehicle while the menu is
            // closed; any other case cancels it.
            if (vehicle == null || vehicle.Model.isHelicopter || vehicle.GetPedOnSeat(VehicleSeat.Driver) != me ||
                _isMenuOpen())
            {
                _boosting = false;
                return;
            }
            // Cooldown of 1000 ms from the last start; each boost lasts 600 ms.
            if (pressed && now - _boostLastAt >= BoostCooldownMs)
            {
                _boostLastAt = now;
                _boostUntil = now + BoostMs;
                // Target is the current speed plus the level's addition, capped at 75 m/s, so a
                // car at 70 m/s can gain only 5 m/s.
                _boostTarget = Math.Min(vehicle.Speed + BoostLevel.Added[BoostLevel.Clamp(_settings.BoostLevel)], BoostCap);
                _boosting = true;
            }
            if (!_boosting)
            {
                return;
            }
            // Tick difference keeps the expiry test correct across TickCount wraparound.
            if (now - _boostUntil > 0)
            {
                _boosting = false;
                return;
            }
            // Only raises the speed, so braking or a crash during the boost is overridden but a
            // faster vehicle is never slowed.
            if (vehicle.Speed < _boostTarget)
            {
                vehicle.Speed = _boostTarget;
            }
        }
    }
}
