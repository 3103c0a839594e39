/*
 * Builds the vehicles section: a spawner submenu, a current-vehicle submenu, doors, colour and
 * boost submenus, plus speedometer rows on the section menu itself. The constructor wires each row
 * to a setting or to a VehicleFeatures, VehicleSpawner or WorldFeatures method. Spawn and Typed
 * are kept as public fields alongside Root.
 */
using System;
using System.Collections.Generic;
using GTA;
using NativeUI;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;
using JalraNix.IVVaultMenu.Spawning;

namespace JalraNix.IVVaultMenu.Menus {
    // Spawning, the listed spawner and the current-vehicle cheats.
    internal sealed class VehiclesMenu {
        public readonly Menu Root;
        public readonly SpawnList Spawn;
        public readonly TypedSpawn Typed;

        public VehiclesMenu(Script script, MenuBuilder ui, MenuSettings settings,
            Toast toast, VehicleSpawner spawner, VehicleFeatures vehicles, WorldFeatures world,
            System.Action<bool> setFastTicks) {
            Root = ui.NewMenu("section.vehicles");
            var m = Root;

            // One level down: spawning is a list per category, after which the only thing
            // left to do is say where it goes.
            var spawnMenu = ui.NewMenu("vehicles.spawner");
            ui.Section(m, spawnMenu, "vehicles.spawner");
            // SpawnList receives the spawner submenu plus two new menus, the category list and the
            // replace-or-beside choice; the list menu is then linked under the spawner, and the
            // choice menu is filled by the two buttons further down.
            Spawn = new SpawnList(script, spawner, spawnMenu,
                ui.NewMenu("vehicles.spawn"), ui.NewMenu("vehicles.choice"));
            ui.Section(spawnMenu, Spawn.ListMenu, "vehicles.spawn");
            // The typed spawner gets the fast-tick switch passed into this constructor.
            Typed = new TypedSpawn(ui, spawnMenu, settings, toast, spawner, setFastTicks);
            ui.Button(spawnMenu, "world.clear", world.ClearArea);
            Spawn.AddRow(ui, VehicleCategory.Cars, "vehicles.cars");
            Spawn.AddRow(ui, VehicleCategory.Bikes, "vehicles.bikes");
            Spawn.AddRow(ui, VehicleCategory.Helicopters, "vehicles.helicopters");
            Spawn.AddRow(ui, VehicleCategory.Boats, "vehicles.boats");
            ui.LocalButton(Spawn.ChoiceMenu, "vehicles.replace",
                () => Spawn.ChooseDirect(DirectSpawn.Replace));
            ui.LocalButton(Spawn.ChoiceMenu, "vehicles.beside",
                () => Spawn.ChooseDirect(DirectSpawn.Beside));
            ui.SettingToggle(spawnMenu, "vehicles.enter", settings.SpawnEnterVehicle,
                v => settings.SpawnEnterVehicle = v);

            ui.Button(spawnMenu, "vehicles.bringlast", vehicles.BringLast);

            var current = ui.NewMenu("vehicles.current");
            ui.Section(m, current, "vehicles.current");

            ui.Button(current, "vehicles.fix", vehicles.Fix);

            // Auto repair's apply action does nothing; switching it only stores the setting.
            ui.Cheat(current, "vehicles.autorepair",
                () => settings.AutoRepair, v => settings.AutoRepair = v, _ => { },
                "toast.autorepair.on", "toast.autorepair.off");
            ui.Cheat(current, "vehicles.indestructible",
                () => settings.IndestructibleVehicle, v => settings.IndestructibleVehicle = v,
                vehicles.SetIndestructible,
                "toast.indestructible.on", "toast.indestructible.off");
            ui.Cheat(current, "vehicles.tires",
                () => settings.UnburstableTires, v => settings.UnburstableTires = v,
                vehicles.SetUnburstableTires,
                "toast.tires.on", "toast.tires.off");

            ui.Button(current, "vehicles.flip", vehicles.Flip);
            ui.Button(current, "vehicles.engine", vehicles.ToggleEngine);
            ui.Cheat(current, "vehicles.bike",
                () => settings.NeverFallOffBike, v => settings.NeverFallOffBike = v,
                vehicles.SetNeverFallOffBike,
                "toast.bike.on", "toast.bike.off");
            ui.Button(current, "vehicles.delete", vehicles.DeleteCurrent);

            var doorsMenu = ui.NewMenu("vehicles.doors");
            ui.Section(m, doorsMenu, "vehicles.doors");
            // Each of these three items is declared as null first so the click lambda can capture
            // the variable and read SelectedIndex from the row actually created, at click time.
            NativeUI.Item.List doorItem = null;
            // The values are given as a function that translates each key through Strings.T, and
            // the chosen index is passed to VehicleFeatures, so the keys' order decides which
            // door, lock or light state an index means.
            doorItem = ui.TextList(doorsMenu, "vehicles.door",
                () => VehicleFeatures.DoorKeys.ConvertAll(Strings.T),
                () => vehicles.ToggleDoor(doorItem.SelectedIndex));
            NativeUI.Item.List lockItem = null;
            lockItem = ui.TextList(doorsMenu, "vehicles.lock",
                () => VehicleFeatures.LockKeys.ConvertAll(Strings.T),
                () => vehicles.SetLock(lockItem.SelectedIndex));
            NativeUI.Item.List lightItem = null;
            lightItem = ui.TextList(doorsMenu, "vehicles.lights",
                () => VehicleFeatures.LightKeys.ConvertAll(Strings.T),
                () => vehicles.SetLights(lightItem.SelectedIndex));
            ui.Button(doorsMenu, "vehicles.siren", vehicles.ToggleSiren);
            ui.Button(doorsMenu, "vehicles.hazards", vehicles.ToggleHazards);

            var colorMenu = ui.NewMenu("vehicles.color");
            ui.Section(m, colorMenu, "vehicles.color");
            // One name source serves both paint rows; they pass null as the click handler and an
            // index handler instead, with true for the primary colour and false for the secondary.
            Func<List<string>> paintNames = () => VehicleColors.Keys.ConvertAll(Strings.T);
            ui.TextList(colorMenu, "vehicles.primary", paintNames, null,
                i => vehicles.Paint(i, true));
            ui.TextList(colorMenu, "vehicles.secondary", paintNames, null,
                i => vehicles.Paint(i, false));
            ui.Button(colorMenu, "vehicles.randompaint", vehicles.RandomPaint);

            var boostMenu = ui.NewMenu("vehicles.boostmenu");
            ui.Section(m, boostMenu, "vehicles.boostmenu");
            // Toggling either way stops a running boost.
            ui.Cheat(boostMenu, "vehicles.boost",
                () => settings.SpeedBoost, v => settings.SpeedBoost = v,
                _ => vehicles.StopBoost(),
                "toast.boost.on", "toast.boost.off",
                () => KeyBindings.Name(settings.SpeedBoostKey));
            // The row starts on the saved boost level, passed through BoostLevel.Clamp before it
            // is used as an index.
            ui.TextList(boostMenu, "vehicles.boostlevel",
                () => new List<string>(BoostLevel.Keys).ConvertAll(Strings.T),
                null, vehicles.SetBoostLevel).SelectedIndex = BoostLevel.Clamp(settings.BoostLevel);
            ui.Button(boostMenu, "vehicles.stop", vehicles.InstantStop);
            // The speedometer and unit rows sit on the section menu itself, not in the boost
            // submenu.
            ui.Cheat(m, "vehicles.speedo",
                () => settings.Speedometer, v => settings.Speedometer = v, vehicles.SetSpeedometer,
                "toast.speedo.on", "toast.speedo.off");
            // The saved unit enum is cast straight to an index, so UnitKeys must list the units in
            // the enum's order.
            ui.TextList(m, "vehicles.unit",
                () => VehicleFeatures.UnitKeys.ConvertAll(Strings.T),
                null, vehicles.SetSpeedUnit).SelectedIndex = (int)settings.SpeedUnit;
        }
    }
}
