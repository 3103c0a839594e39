using System;
using System.Collections.Generic;
using System.Globalization;
using GTA;
using GTA.Native;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Spawning;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// World settings: traffic, pedestrian and parked-car density, time of day, weather, slow motion,
    /// gravity and clearing the area around the player.
    /// </summary>
    internal sealed class WorldFeatures
    {
        /// <summary>The weather values in display order; indexes match the menu's choice list.</summary>
        public static readonly Weather[] WeatherChoices =
        {
            Weather.ExtraSunny, Weather.Sunny, Weather.SunnyAndWindy, Weather.Cloudy, Weather.Raining,
            Weather.Drizzle, Weather.Foggy, Weather.ThunderStorm,
        };

        /// <summary>Display keys for <see cref="WeatherChoices"/>.</summary>
        public static readonly string[] WeatherKeys =
        {
            "weather.extrasunny", "weather.sunny", "weather.windy", "weather.cloudy", "weather.rain",
            "weather.drizzle", "weather.fog", "weather.storm",
        };

        /// <summary>
        /// Display keys for <see cref="WeatherChange"/>. Instant is the first choice.
        /// </summary>
        public static readonly List<string> WeatherChangeKeys = new List<string> { "weather.instant", "weather.smooth" };

        /// <summary>A day is 24 hours, an hour is 60 minutes.</summary>
        private const int HoursPerDay = 24;
        /// <summary>
        /// Times pass to the clock rules as minutes of the day, e.g. 14:30 is 14 * 60 + 30 = 870.
        /// </summary>
        private const int MinutesPerHour = 60;

        /// <summary>Time-scale multiplier while Slow motion is on.</summary>
        private const float SlowMotionScale = 0.4f;

        /// <summary>
        /// Clear area's radius in metres.
        /// </summary>
        private const float ClearRadius = 40f;
        /// <summary>
        /// This is smaller than ClearRadius, so Extinguish reaches less far than Clear area does.
        /// </summary>
        private const float ExtinguishRadius = 30f;

        /// <summary>Display keys for the clock speeds Slow, Normal and Fast.</summary>
        public static readonly List<string> SpeedKeys = new List<string> { "speed.slow", "speed.normal", "speed.fast" };

        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        private readonly EngineState _engine;
        private readonly VehicleSpawner _spawner;
        private readonly ClockRules _clock = new ClockRules();
        private readonly Random _random = new Random();

        /// <summary><c>SET_PARKED_CAR_DENSITY_MULTIPLIER</c> either works or it has been seen to fail; the
        /// failure is noted once and the setting is left alone afterwards rather than raising every tick.</summary>
        private bool _parkedWorks = true;

        public WorldFeatures(MenuSettings settings, Toast toast, EngineState engine, VehicleSpawner spawner)
        {
            _settings = settings;
            _toast = toast;
            _engine = engine;
            _spawner = spawner;
        }

        /// <summary>The game's current hour.</summary>
        public static int CurrentHour => World.CurrentDayTime.Hours;

        /// <summary>
        /// Settings left at their neutral value are never written, so the game keeps control of
        /// them. Slow motion and zero gravity are only written while on; turning them off is done
        /// once in their setters.
        /// </summary>
        public void Tick()
        {
            // The clock runs before the other settings each tick.
            UpdateClock();

            if (_settings.SlowMotion) { Game.TimeScale = SlowMotionScale; _engine.Mark("timescale"); }
            // Index 2 is the neutral density. It is skipped here, so choosing it after another
            // level leaves the last written multiplier in place until the game changes it.
            if (_settings.TrafficDensity != Density.Normal) { World.CarDensity = Density.Multiplier(_settings.TrafficDensity); }
            if (_settings.PedDensity != Density.Normal) { World.PedDensity = Density.Multiplier(_settings.PedDensity); }
            if (_settings.ParkedDensity != Density.Normal) ApplyParked();
            if (_settings.ZeroGravity) World.GravityEnabled = false;
        }

        /// <summary>Pick any weather other than the current one, so pressing it always changes something.</summary>
        public void RandomWeather()
        {
            Weather current = World.Weather;
            int index;

            // At most one of the eight distinct choices can equal the current weather, so the loop
            // ends. If the current weather is not in the list, the first pick is kept.
            do
            {
                index = _random.Next(WeatherChoices.Length);
            }
            while (WeatherChoices[index] == current);

            SetWeather(index);
        }

        /// <summary>Synchronize clock: follow the real-world time.</summary>
        public void SetSyncClock(bool on)
        {
            _clock.RealTime = on;
        }

        /// <summary>Timelapse at the saved speed.</summary>
        public void SetTimelapse(bool on)
        {
            _clock.Timelapse = on;
            // Clamped because the saved speed indexes TimelapseFactors, and a stale or
            // out-of-range saved value would otherwise throw later.
            _clock.TimelapseIndex = ClockRules.ClampTimelapse(_settings.TimelapseSpeed);
        }

        /// <summary>Pick the timelapse speed and save it.</summary>
        public void SetTimelapseSpeed(int index)
        {
            _settings.TimelapseSpeed = ClockRules.ClampTimelapse(index);
            _clock.TimelapseIndex = _settings.TimelapseSpeed;
            _settings.Save();
            _toast.Say("toast.timelapse.speed", "×" + ClockRules.TimelapseFactors[_settings.TimelapseSpeed]);
        }

        /// <summary>
        /// Parked-car density through the native call.
        /// </summary>
        public void SetParked(int index)
        {
            _settings.ParkedDensity = Density.Clamp(index);
            ApplyParked();
            _settings.SaveIfRemembering();
            // On failure ApplyParked has already shown the unsupported toast, so this toast is
            // shown only while the native call works.
            if (_parkedWorks)
                _toast.Say("toast.parked", Strings.T(Density.Keys[_settings.ParkedDensity]));
        }

        /// <summary>Put out every fire within reach of the player.</summary>
        public void Extinguish()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null) return;

            World.ExtinguishFire(me.Position, ExtinguishRadius);
            // The player's own flames are put out too.
            if (me.isOnFire) me.isOnFire = false;
            _toast.Say("toast.extinguished");
        }

        public void SetZeroGravity(bool on)
        {
            // The flag is inverted: on means gravity disabled.
            World.GravityEnabled = !on;
            if (on) _engine.Mark("gravity");
        }

        public void SetHour(int hour)
        {
            // Clamped to 0–23, e.g. 25 becomes 23 and -1 becomes 0. The clock rules get the minute
            // of the day, e.g. 23 gives 1380, and the toast shows "07" for 7.
            int value = Math.Max(0, Math.Min(hour, HoursPerDay - 1));
            World.CurrentDayTime = new TimeSpan(value, 0, 0);
            _clock.SyncTo(value * MinutesPerHour);
            _toast.Say("toast.time", value.ToString("00", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Instant weather uses the native FORCE_WEATHER_NOW call and falls back to the ordinary change
        /// through <see cref="GTA.World.Weather"/> if that fails; Smooth always uses the ordinary change.
        /// </summary>
        public void SetWeather(int index)
        {
            // An out-of-range index picks the nearest end of the list, and the toast uses the same
            // clamped index.
            int clamped = Math.Max(0, Math.Min(index, WeatherChoices.Length - 1));
            Weather weather = WeatherChoices[clamped];
            if (_settings.WeatherChange == WeatherChange.Instant)
            {
                try
                {
                    Function.Call("FORCE_WEATHER_NOW", unchecked((int)weather));
                }
                catch (InvalidOperationException ex)
                {
                    Log.Write("FORCE_WEATHER_NOW failed, changing smoothly: " + ex.Message);
                    World.Weather = weather;
                }
            }
            else
            {
                World.Weather = weather;
            }

            _toast.Say("toast.weather", Strings.T(WeatherKeys[clamped]));
        }

        public void SetWeatherChange(int index)
        {
            // Any index other than 1 means Instant. This setting always saves, while the density
            // and clock-speed setters save only when remembering is on.
            _settings.WeatherChange = index == 1 ? WeatherChange.Smooth : WeatherChange.Instant;
            _settings.Save();
            Log.Write("Weather change: " + _settings.WeatherChange);
        }

        /// <summary>Freeze or release the clock.</summary>
        public void SetFreezeTime(bool on)
        {
            _clock.Frozen = on;
        }

        /// <summary>Pick one of Slow/Normal/Fast for the clock.</summary>
        public void SetTimeSpeed(int index)
        {
            // The clamped index is cast straight to TimeSpeed, so the enum's order must match
            // SpeedKeys: Slow, Normal, Fast.
            _settings.TimeSpeed = Math.Max(0, Math.Min(2, index));
            _clock.Speed = (TimeSpeed)_settings.TimeSpeed;
            _settings.SaveIfRemembering();
            _toast.Say("toast.timespeed", Strings.T(SpeedKeys[_settings.TimeSpeed]));
        }

        public void SetSlowMotion(bool on)
        {
            // Turning slow motion on writes nothing here; Tick applies the scale from the next
            // frame.
            if (!on) Game.TimeScale = 1f;
        }

        public void SetTraffic(int index)
        {
            _settings.TrafficDensity = Density.Clamp(index);
            World.CarDensity = Density.Multiplier(_settings.TrafficDensity);
            _engine.Mark("density");
            _settings.SaveIfRemembering();
            _toast.Say("toast.traffic", Strings.T(Density.Keys[_settings.TrafficDensity]));
        }

        /// <summary>Reapply the saved clock and timelapse speeds.</summary>
        public void RestoreClockSpeed()
        {
            _clock.Speed = (TimeSpeed)_settings.TimeSpeed;
            _clock.TimelapseIndex = ClockRules.ClampTimelapse(_settings.TimelapseSpeed);
        }

        /// <summary>Reset the clock rules' state.</summary>
        public void ResetClock()
        {
            _clock.Reset();
        }

        public void SetPeds(int index)
        {
            _settings.PedDensity = Density.Clamp(index);
            World.PedDensity = Density.Multiplier(_settings.PedDensity);
            _engine.Mark("density");
            _settings.SaveIfRemembering();
            _toast.Say("toast.peds", Strings.T(Density.Keys[_settings.PedDensity]));
        }

        public void ClearArea()
        {
            Ped me = GameHelpers.PlayerPed();
            if (me == null) return;

            Vector3 here = me.Position;
            Vehicle mine = GameHelpers.CurrentVehicle(me);
            // The last vehicle is kept even when it is empty.
            Vehicle lastVehicle = Game.LocalPlayer.LastVehicle; // the player's last vehicle stays

            int peds = 0;
            int vehicles = 0;

            // Peds go first. A vehicle is then kept only while its driver still exists, so drivers
            // spared here (mission characters, occupants of the player's vehicle) keep their
            // vehicles.
            foreach (Ped ped in World.GetPeds(here, ClearRadius))
            {
                if (ped == null || !ped.Exists() || ped == me || ped.isRequiredForMission) continue; // mission characters stay
                if (mine != null && ped.isInVehicle(mine)) continue;
                GameHelpers.DeleteOwned(ped);
                peds++;
            }

            foreach (Vehicle vehicle in World.GetVehicles(here, ClearRadius))
            {
                if (vehicle == null || !vehicle.Exists() || vehicle == mine) continue;
                if (lastVehicle != null && vehicle == lastVehicle) continue;
                if (_spawner.Tracks(vehicle)) continue; // the menu's own spawns stay
                if (vehicle.isRequiredForMission) continue;
                if (vehicle.GetPedOnSeat(VehicleSeat.Driver) != null && vehicle.GetPedOnSeat(VehicleSeat.Driver).Exists()) continue;
                GameHelpers.DeleteOwned(vehicle);
                vehicles++;
            }

            // Fires are cleared over the full clear radius, which is wider than Extinguish uses.
            World.ExtinguishFire(here, ClearRadius);
            _toast.Say("toast.area");
            Log.Write("Cleared area: " + peds + " peds, " + vehicles + " vehicles");
        }

        /// <summary>
        /// Writes the parked-car density through <c>SET_PARKED_CAR_DENSITY_MULTIPLIER</c>; if the call fails, the
        /// setting is left out from then on.
        /// </summary>
        private void ApplyParked()
        {
            // After one failure the call is never retried for the life of this instance, and the
            // setting is then silently skipped every tick.
            if (!_parkedWorks) return;
            try
            {
                Function.Call("SET_PARKED_CAR_DENSITY_MULTIPLIER", Density.Multiplier(_settings.ParkedDensity));
                if (_settings.ParkedDensity != Density.Normal) _engine.Mark("density");
            }
            catch (Exception ex)
            {
                _parkedWorks = false;
                Log.Write("SET_PARKED_CAR_DENSITY_MULTIPLIER failed, parked density left out: " + ex.Message);
                _toast.Say("toast.unsupported");
            }
        }

        /// <summary>
        /// Runs the clock rules: while they own the clock the game time is locked to their minute, and once
        /// they let go of a held clock it is unlocked.
        /// </summary>
        private void UpdateClock()
        {
            // The holding state is read before Tick changes it, so a clock released this frame is
            // still seen as held and gets unlocked.
            bool held = _clock.Holding;
            TimeSpan now = World.CurrentDayTime;
            int minutes;

            // Wall-clock time in local time as a minute of the day, e.g. 14:05 is 845.
            if (_clock.RealTime) { DateTime wall = DateTime.Now; _clock.RealMinutes = wall.Hour * MinutesPerHour + wall.Minute; }

            if (_clock.Tick(System.Environment.TickCount, now.Hours * MinutesPerHour + now.Minutes, out minutes))
            {
                // The minute of the day splits back into hours and minutes, e.g. 845 is 14:05.
                World.LockDayTime(new TimeSpan(minutes / MinutesPerHour, minutes % MinutesPerHour, 0));
                _engine.Mark("clock");
            }
            else if (held)
            {
                World.UnlockDayTime();
            }
        }
    }
}
