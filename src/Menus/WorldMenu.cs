/*
 * Builds the World submenu, with each item wired to a `WorldFeatures` action, a setting, or the
 * free camera. Toggles read and write their settings through lambdas. The time-speed and three
 * density lists are kept as fields, so that they can later be set from the saved settings, put
 * back to their defaults, or have only their settings cleared. `RefreshFromGame` is meant to run
 * before the submenu opens, so that the hour slider shows the game clock.
 */
using NativeUI;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    /// The World submenu.
    /// </summary>
    internal sealed class WorldMenu
    {
        /// <summary>
        /// The hour slider covers 0 to 23.
        /// </summary>
        private const int LastHour = 23;

        public readonly Menu Root;

        private readonly MenuSettings _settings;
        private readonly WorldFeatures _world;
        private readonly Item.Slider _timeItem;
        private readonly Item.List _timeSpeedItem;
        private readonly Item.List _trafficItem;
        private readonly Item.List _pedItem;
        private readonly Item.List _parkedItem;

        public WorldMenu(MenuBuilder ui, MenuSettings settings, WorldFeatures world, FreeCamera freeCam)
        {
            _settings = settings;
            _world = world;
            Root = ui.NewMenu("section.world");

            // Starts at the game's hour at construction time, and `RefreshFromGame` updates it
            // later.
            _timeItem = ui.Slider(Root, "world.time", 0, LastHour, WorldFeatures.CurrentHour, world.SetHour);

            // Declared first so that the lambda can read the item that the same statement creates.
            // It is read only when a weather is chosen, after it has been assigned.
            Item.List weatherItem = null;
            weatherItem = ui.TextList(Root, "world.weather", () => WorldFeatures.WeatherKeys.ConvertAll(Strings.T),
                () => world.SetWeather(weatherItem.SelectedIndex));
            ui.Button(Root, "world.randomweather", world.RandomWeather);

            // The stored enum value is used directly as the list index.
            ui.TextList(Root, "world.weatherchange", () => WorldFeatures.WeatherChangeKeys.ConvertAll(Strings.T),
                onChange: world.SetWeatherChange).SelectedIndex = (int)settings.WeatherChange;

            ui.Cheat(Root, "world.freeze", () => settings.FreezeTime, on => settings.FreezeTime = on,
                     world.SetFreezeTime, "toast.timefreeze.on", "toast.timefreeze.off");
            _timeSpeedItem = ui.TextList(Root, "world.speed", () => WorldFeatures.SpeedKeys.ConvertAll(Strings.T),
                onChange: world.SetTimeSpeed);
            // Index 1 is the default speed, which is also the value that `HasRememberedLists`,
            // `ResetLists` and `ClearListSettings` treat as default.
            _timeSpeedItem.SelectedIndex = 1;

            ui.Cheat(Root, "world.timelapse", () => settings.Timelapse, on => settings.Timelapse = on,
                     world.SetTimelapse, "toast.timelapse.on", "toast.timelapse.off");
            // Labels come from the factors. Example: a factor of 10 is shown as "×10". A saved
            // speed outside the list is clamped before it is used as the index.
            ui.TextList(Root, "world.timelapsespeed",
                () => { var names = new System.Collections.Generic.List<string>(); foreach (int factor in ClockRules.TimelapseFactors) names.Add("×" + factor); return names; },
                onChange: world.SetTimelapseSpeed).SelectedIndex = ClockRules.ClampTimelapse(settings.TimelapseSpeed);
            ui.Cheat(Root, "world.syncclock", () => settings.SyncClock, on => settings.SyncClock = on,
                     world.SetSyncClock, "toast.syncclock.on", "toast.syncclock.off");

            ui.Cheat(Root, "world.slowmo", () => settings.SlowMotion, on => settings.SlowMotion = on,
                     world.SetSlowMotion, "toast.slowmo.on", "toast.slowmo.off");

            _trafficItem = ui.TextList(Root, "world.traffic", () => Density.Keys.ConvertAll(Strings.T),
                onChange: world.SetTraffic);
            // All three density lists start at `Density.Normal`, which is the default that the
            // reset methods use.
            _trafficItem.SelectedIndex = Density.Normal;
            _pedItem = ui.TextList(Root, "world.peds", () => Density.Keys.ConvertAll(Strings.T),
                onChange: world.SetPeds);
            _pedItem.SelectedIndex = Density.Normal;
            _parkedItem = ui.TextList(Root, "world.parked", () => Density.Keys.ConvertAll(Strings.T),
                onChange: world.SetParked);
            _parkedItem.SelectedIndex = Density.Normal;

            ui.Button(Root, "world.extinguish", world.Extinguish);

            ui.Cheat(Root, "world.gravity", () => settings.ZeroGravity, on => settings.ZeroGravity = on,
                     world.SetZeroGravity, "toast.gravity.on", "toast.gravity.off");

            // The wanted state lives in `freeCam`, and the apply action is empty. `Stopped` is
            // pointed at `Untick`, so the box clears when the camera stops without the menu.
            CheatToggle freeCamToggle = ui.Cheat(Root, "world.freecam", () => freeCam.Wanted,
                on => freeCam.Wanted = on, _ => { }, "toast.freecam.on", "toast.freecam.off");
            freeCam.Stopped = freeCamToggle.Untick;

            ui.TextList(Root, "world.freecam.speed",
                () => FreeCamSpeed.Keys.ConvertAll(Strings.T),
                onChange: index =>
                {
                    // The index is clamped, then saved at once, unlike the reset methods below,
                    // which only change the settings in memory.
                    settings.FreeCamSpeed = FreeCamSpeed.Clamp(index);
                    settings.Save();
                }).SelectedIndex = FreeCamSpeed.Clamp(settings.FreeCamSpeed);
            ui.SettingToggle(Root, "world.freecam.hud", settings.FreeCamHideHud,
                             on => settings.FreeCamHideHud = on, freeCam.SetHideHud);
            ui.Button(Root, "world.freecam.teleport", freeCam.RequestTeleport);
        }

        /// <summary>
        /// True when any of the four remembered settings differs from its default: time speed 1, or
        /// `Density.Normal` for traffic, peds and parked cars.
        /// </summary>
        public bool HasRememberedLists =>
            _settings.TimeSpeed != 1 || _settings.TrafficDensity != Density.Normal
            || _settings.PedDensity != Density.Normal || _settings.ParkedDensity != Density.Normal;

        /// <summary>Shows the game's own clock before the submenu opens.</summary>
        public void RefreshFromGame()
        {
            _timeItem.CurrentValue = WorldFeatures.CurrentHour;
        }

        /// <summary>
        /// Moves each kept list to its saved index, and after the time-speed list, has
        /// `WorldFeatures` apply the saved clock speed.
        /// </summary>
        public void RestoreLists()
        {
            _timeSpeedItem.SelectedIndex = _settings.TimeSpeed;
            _world.RestoreClockSpeed();
            _trafficItem.SelectedIndex = _settings.TrafficDensity;
            _pedItem.SelectedIndex = _settings.PedDensity;
            _parkedItem.SelectedIndex = _settings.ParkedDensity;
        }

        /// <summary>
        /// Puts the settings, the list items and the game clock back to their defaults. Nothing is
        /// saved here.
        /// </summary>
        public void ResetLists()
        {
            _settings.TimeSpeed = 1;
            _timeSpeedItem.SelectedIndex = 1;
            _world.ResetClock();
            _settings.TrafficDensity = _settings.PedDensity = _settings.ParkedDensity = Density.Normal;
            _trafficItem.SelectedIndex = _pedItem.SelectedIndex = _parkedItem.SelectedIndex = Density.Normal;
        }

        /// <summary>
        /// Changes only the four settings in memory. The list items and the game keep their current
        /// values.
        /// </summary>
        public void ClearListSettings()
        {
            _settings.TimeSpeed = 1;
            _settings.TrafficDensity = _settings.PedDensity = _settings.ParkedDensity = Density.Normal;
        }
    }
}
