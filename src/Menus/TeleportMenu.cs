/*
 * Builds the teleport menu: buttons that call TeleportFeatures directly, a locations folder filled
 * from the given entries with one sub-folder per group, and a "mine" folder exposed as Mine. Group
 * names and place labels are passed as delegates, so they follow Strings.Current when evaluated
 * rather than being fixed when the menu is built.
 */
using System.Collections.Generic;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    /// Teleport: the waypoint and the objective, the bundled locations by group, and the
    /// small moves around the player.
    /// </summary>
    internal sealed class TeleportMenu
    {
        public readonly NativeUI.Menu Root;
        public readonly NativeUI.Menu Mine;

        public TeleportMenu(MenuBuilder ui, TeleportFeatures teleport, List<LocationEntry> builtIn)
        {
            Root = ui.NewMenu("section.teleport");
            NativeUI.Menu root = Root;

            ui.Button(root, "teleport.waypoint", teleport.ToWaypoint);
            ui.Button(root, "teleport.objective", teleport.ToObjective);

            // The locations, one folder per group
            NativeUI.Menu locations = ui.NewMenu("teleport.locations");
            ui.Section(root, locations, "teleport.locations");
            BuildLocations(ui, locations, teleport, builtIn);
            // Mine is created and stored in one expression; nothing is added to it here.
            ui.Section(root, Mine = ui.NewMenu("teleport.mine"), "teleport.mine");

            ui.Button(root, "teleport.previous", teleport.ToPrevious);
            ui.Button(root, "teleport.forward", teleport.Forward);
            ui.Button(root, "teleport.up", teleport.MoveUp);
            ui.Button(root, "teleport.ground", teleport.ToGround);
            ui.Button(root, "teleport.vehicle", teleport.IntoNearestVehicle);
        }

        /// <summary>
        /// One folder per group, and within it that group's places.
        /// </summary>
        private static void BuildLocations(MenuBuilder ui, NativeUI.Menu parent, TeleportFeatures teleport,
            List<LocationEntry> entries)
        {
            // With no entries the folder gets a single note and no groups.
            if (entries.Count == 0) { ui.Note(parent, "teleport.locations.none"); return; }

            foreach (string category in LocationFile.Categories(entries))
            {
                NativeUI.Menu group = ui.NewMenu(delegate() { return CategoryName(category); });
                ui.Section(parent, group, delegate() { return CategoryName(category); }, "teleport.category.desc");

                foreach (LocationEntry entry in entries)
                {
                    // Each group scans every entry; an entry whose category differs from the group
                    // name only in letter case lands in this group too.
                    if (!string.Equals(entry.Category, category, System.StringComparison.OrdinalIgnoreCase)) continue;
                    // Each button's delegates capture spot, the entry that button stands for.
                    LocationEntry spot = entry;
                    // DisplayName is read again when pressed, so the teleport is reported under
                    // the name in the language current at that moment.
                    ui.Button(group, delegate() { return spot.DisplayName(Strings.Current); }, "teleport.location.desc",
                        delegate() { teleport.ToSpot("location", spot.DisplayName(Strings.Current), spot.X, spot.Y, spot.Z, spot.Heading); });
                }
            }
        }

        /// <summary>A group's name in the player's language when there is one, otherwise as the file has it.</summary>
        public static string CategoryName(string category)
        {
            // Example: a group whose key has a text in Strings shows that text; otherwise the
            // category as written in the file is shown.
            string key = LocationFile.CategoryKey(category);
            return Strings.Has(key) ? Strings.T(key) : category;
        }
    }
}
