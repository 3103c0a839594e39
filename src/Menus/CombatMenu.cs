using System.Collections.Generic;
using NativeUI;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>The items behind the main menu's **Combat** entry.</summary>
    internal sealed class CombatMenu
    {
        public readonly Menu Root;

        /// <summary>Adds the pages that belong under combat.</summary>
        public CombatMenu(MenuBuilder ui, IDictionary<string, Menu> tabs)
        {
            Root = ui.NewMenu("section.combat");
            // Pages are added in the order of MainMenuLayout.Combat. A key missing from tabs
            // throws KeyNotFoundException.
            foreach (string key in MainMenuLayout.Combat)
            {
                ui.Section(Root, tabs[key], key);
            }
        }
    }
}
