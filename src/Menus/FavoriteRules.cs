using System.Collections.Generic;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>Which kind of row a favorite is.</summary>
    internal enum FavoriteAction
    {
        /// <summary>Not pinnable.</summary>
        None,

        /// <summary>A checkbox, so favoriting it is favoriting the cheat.</summary>
        Toggle,

        /// <summary>A button that only takes the player into a page.</summary>
        OpenMenu,

        /// <summary>A button that does something once.</summary>
        Press,

        /// <summary>A list, which pins the choice it is showing at the moment it is pinned.</summary>
        List,

        /// <summary>A list that spawns what it shows directly.</summary>
        Spawn
    }

    /// <summary>Which kind of favorite a row makes.</summary>
    internal static class FavoriteRules
    {
        /// <summary>What kind of thing the row favorites, or that it favorites nothing.</summary>
        public static FavoriteAction Resolve(MenuItemKind kind, bool opensMenu, bool spawnsDirectly, bool onlyInOwnMenu)
        {
            // This check comes before onlyInOwnMenu, so a list that spawns directly can be pinned
            // even if it otherwise works only in its own menu.
            if (kind == MenuItemKind.List && spawnsDirectly)
            {
                // A list that spawns directly is pinned as a spawn.
                return FavoriteAction.Spawn;
            }

            if (onlyInOwnMenu)
            {
                // A row that only works in its own menu cannot be pinned.
                return FavoriteAction.None;
            }

            // Kinds not named below make no favorite.
            switch (kind)
            {
                case MenuItemKind.CheckBox:
                    return FavoriteAction.Toggle;

                case MenuItemKind.List:
                    return FavoriteAction.List;

                case MenuItemKind.Button:
                    // A button that opens a page is pinned as navigation. Any other button is
                    // pinned as a one-time press.
                    return opensMenu ? FavoriteAction.OpenMenu : FavoriteAction.Press;

                default:
                    return FavoriteAction.None;
            }
        }
    }
}
