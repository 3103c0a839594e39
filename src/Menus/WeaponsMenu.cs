using System;
using NativeUI;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Menus {
    // Loadouts, single weapons, ammo and keeping them between missions.
    internal sealed class WeaponsMenu {
        // "Remove all" needs a second press; the first only asks for confirmation.
        private readonly ConfirmStep _removeAllStep = new ConfirmStep();

        public readonly Menu Root;

        public WeaponsMenu(MenuBuilder ui, MenuSettings settings, Toast toast, WeaponFeatures weapons) {
            Root = ui.NewMenu("section.weapons");
            var m = Root;

            ui.Button(m, "weapons.standard", () => weapons.GiveLoadout(false));
            ui.Button(m, "weapons.heavy", () => weapons.GiveLoadout(true));
            ui.Button(m, "player.allweapons", weapons.GiveAll);

            // One level down: the weapons themselves, as a submenu per category.
            var categories = ui.NewMenu("weapons.categories");
            ui.Section(m, categories, "weapons.categories");
            // The weapon table depends on the running episode, so the categories and weapons shown
            // can differ between episodes.
            var choices = WeaponTable.For(WeaponFeatures.CurrentEpisode());
            // Submenus appear in the enum's order; a category with no weapons in this episode gets
            // no submenu.
            foreach (WeaponCategory category in Enum.GetValues(typeof(WeaponCategory))) {
                var inCategory = choices.FindAll(w => w.Category == category);
                if (inCategory.Count == 0) continue;
                // The caption is translated each time it is asked for.
                string key = WeaponTable.CategoryKey(category);
                var sub = ui.NewMenu(key);
                ui.Section(categories, sub, () => Strings.T(key), "weapons.category.desc");
                foreach (var choice in inCategory) {
                    // Captured per iteration, for the handler.
                    WeaponChoice chosen = choice;
                    // The weapon's key is used as the button's caption key.
                    ui.Button(sub, chosen.Key, "weapon.give.desc",
                        () => weapons.GiveOne(chosen));
                }
            }

            // The toggle applies nothing at the moment it changes; only the stored setting moves.
            ui.Cheat(m, "player.ammo",
                () => settings.InfiniteAmmo, v => settings.InfiniteAmmo = v, _ => { },
                "toast.ammo.on", "toast.ammo.off");
            ui.Button(m, "player.maxammo", weapons.RefillCurrent);
            ui.Button(m, "weapons.refillall", weapons.RefillAll);
            ui.Button(m, "weapons.removecurrent", weapons.RemoveCurrent);
            ui.Button(m, "weapons.removeall", () => {
                // The tick count is the time of this press. A false answer means this press only
                // armed the step, so nothing is removed and the prompt shows for the confirm window.
                if (!_removeAllStep.Press(Environment.TickCount)) {
                    toast.Show(Strings.T("toast.weapons.removeconfirm"), ConfirmStep.WindowMs);
                    return;
                }
                weapons.RemoveEvery();
            });
            ui.Cheat(m, "weapons.keep",
                () => settings.KeepWeapons, v => settings.KeepWeapons = v, weapons.SetKeepWeapons,
                "toast.keep.on", "toast.keep.off");
        }
    }
}
