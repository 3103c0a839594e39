/*
 * Builds the utility section's menu: two cheat rows that hide the HUD and show coordinates, and a
 * button that switches every feature off. The constructor keeps the collaborators only so that
 * TurnOffAll, run from that button, can reset each of them in turn and then save and announce the
 * result.
 */
using NativeUI;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Spawning;

namespace JalraNix.IVVaultMenu.Menus {
    // Whole-menu extras and the one-click switch-off.
    internal sealed class UtilityMenu {
        private readonly MenuBuilder _ui;
        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        private readonly EngineState _engine;
        private readonly WorldMenu _worldMenu;
        private readonly VehicleFeatures _vehicles;
        private readonly VehicleSpawner _spawner;
        private readonly SafeTeleport _teleport;
        private readonly PoliceFeatures _police;
        private readonly FreeCamera _freeCam;

        public readonly Menu Root;

        /// <summary>
        /// The utility features object is used only while building the rows and is not kept; the
        /// other services are stored for TurnOffAll.
        /// </summary>
        public UtilityMenu(MenuBuilder ui, MenuSettings settings, Toast toast,
            EngineState engine, UtilityFeatures utility, WorldMenu worldMenu,
            VehicleFeatures vehicles, VehicleSpawner spawner, SafeTeleport teleport,
            PoliceFeatures police, FreeCamera freeCam) {
            _ui = ui;
            _settings = settings;
            _toast = toast;
            _engine = engine;
            _worldMenu = worldMenu;
            _vehicles = vehicles;
            _spawner = spawner;
            _teleport = teleport;
            _police = police;
            _freeCam = freeCam;

            Root = ui.NewMenu("section.utility");
            var m = Root;

            // Each cheat row reads and writes its setting through the two lambdas and hands over
            // the utility method for the new value, plus the toast keys for on and off.
            ui.Cheat(m, "utility.hud",
                () => settings.HideHud, v => settings.HideHud = v, utility.SetHideHud,
                "toast.hud.on", "toast.hud.off");
            ui.Cheat(m, "utility.coords",
                () => settings.ShowCoordinates, v => settings.ShowCoordinates = v,
                utility.SetShowCoordinates,
                "toast.coords.on", "toast.coords.off");

            ui.Button(m, "utility.reset", TurnOffAll);
        }

        private void TurnOffAll() {
            _freeCam.Stop(FreeCamExit.TurnOffAll);
            _ui.Cheats.TurnOffAll();
            _settings.FrozenWantedLevel = 0;
            _worldMenu.ResetLists();
            _vehicles.StopBoost();
            _vehicles.ReleaseTires();
            _engine.Reset(EngineState.AllFlags);
            _spawner.Cancel();
            _teleport.Cancel("turn off all cheats");
            _police.RestoreMaxWanted();
            _vehicles.ResetDeleteStep();
            // Saving comes after every reset above, so whatever it stores reflects the
            // switched-off state; the toast and log line follow only once all the steps have
            // returned.
            _settings.SaveIfRemembering();
            _toast.Say("toast.reset");
            Log.Write("All cheats turned off");
        }
    }
}
