/*
 * Holds the fixed list of weapons the menu can offer and answers which of them belong to one
 * episode. For walks All in table order and keeps each entry whose episode is either the shared
 * value All or the one asked for, so the result stays grouped by category as the table is.
 * StandardLoadout and HeavyLoadout are plain id arrays, and every id in them matches an entry
 * marked for all episodes, so either loadout is available in any episode. CategoryKey turns a
 * category into its display key from the enum member's name.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Native;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// The weapons offered in the menu, by game weapon id, with the display key (<c>weapon.*</c>), the
    /// episode that owns the weapon and its category.
    /// </summary>
    internal static class WeaponTable
    {
        /// <summary>
        /// The weapons available in an episode: those shared by every episode plus the episode's own.
        /// </summary>
        public static List<WeaponChoice> For(WeaponEpisode episode)
        {
            // A fresh list on each call, so a caller that adds to or removes from the result
            // leaves All unchanged.
            var list = new List<WeaponChoice>();
            // Passing WeaponEpisode.All matches only the shared rows, because the second test then
            // repeats the first; passing Lost keeps the shared rows and the Lost rows but no Tony
            // rows.
            foreach (WeaponChoice choice in All)
                if (choice.Episode == WeaponEpisode.All || choice.Episode == episode)
                    list.Add(choice);
            // Never empty, since the table has 15 shared rows; Lost adds its 6 rows for 21 in all,
            // and Tony adds its 10 for 25.
            return list;
        }

        /// <summary>
        /// Order within each category is the display order, and ids are not sorted. Id 21 has two
        /// rows, one for Lost and one for Tony, so For returns it once for either of those episodes
        /// and not at all for All alone, while a loop over this array itself meets it twice.
        /// </summary>
        public static readonly WeaponChoice[] All =
        {
            // Melee.
            new WeaponChoice { Id = 1,  Key = "weapon.bat", Episode = WeaponEpisode.All, Category = WeaponCategory.Melee },
            new WeaponChoice { Id = 3,  Key = "weapon.knife", Episode = WeaponEpisode.All, Category = WeaponCategory.Melee },
            new WeaponChoice { Id = 24, Key = "weapon.poolcue", Episode = WeaponEpisode.Lost, Category = WeaponCategory.Melee },
            // Pistols.
            new WeaponChoice { Id = 7,  Key = "weapon.pistol", Episode = WeaponEpisode.All, Category = WeaponCategory.Pistols },
            new WeaponChoice { Id = 9,  Key = "weapon.combatpistol", Episode = WeaponEpisode.All, Category = WeaponCategory.Pistols },
            new WeaponChoice { Id = 29, Key = "weapon.pistol44", Episode = WeaponEpisode.Tony, Category = WeaponCategory.Pistols },
            // Shotguns.
            new WeaponChoice { Id = 10, Key = "weapon.pumpshotgun", Episode = WeaponEpisode.All, Category = WeaponCategory.Shotguns },
            new WeaponChoice { Id = 26, Key = "weapon.sawnoff", Episode = WeaponEpisode.Lost, Category = WeaponCategory.Shotguns },
            new WeaponChoice { Id = 11, Key = "weapon.combatshotgun", Episode = WeaponEpisode.All, Category = WeaponCategory.Shotguns },
            new WeaponChoice { Id = 22, Key = "weapon.assaultshotgun", Episode = WeaponEpisode.Lost, Category = WeaponCategory.Shotguns },
            new WeaponChoice { Id = 31, Key = "weapon.autoshotgun", Episode = WeaponEpisode.Tony, Category = WeaponCategory.Shotguns },
            new WeaponChoice { Id = 30, Key = "weapon.explosiveshotgun", Episode = WeaponEpisode.Tony, Category = WeaponCategory.Shotguns },
            // Sub machine guns.
            new WeaponChoice { Id = 12, Key = "weapon.microsmg", Episode = WeaponEpisode.All, Category = WeaponCategory.Smgs },
            new WeaponChoice { Id = 27, Key = "weapon.auto9mm", Episode = WeaponEpisode.Lost, Category = WeaponCategory.Smgs },
            new WeaponChoice { Id = 13, Key = "weapon.smg", Episode = WeaponEpisode.All, Category = WeaponCategory.Smgs },
            new WeaponChoice { Id = 32, Key = "weapon.assaultsmg", Episode = WeaponEpisode.Tony, Category = WeaponCategory.Smgs },
            new WeaponChoice { Id = 33, Key = "weapon.goldsmg", Episode = WeaponEpisode.Tony, Category = WeaponCategory.Smgs },
            // Rifles.
            new WeaponChoice { Id = 14, Key = "weapon.assaultrifle", Episode = WeaponEpisode.All, Category = WeaponCategory.Rifles },
            new WeaponChoice { Id = 15, Key = "weapon.carbine", Episode = WeaponEpisode.All, Category = WeaponCategory.Rifles },
            new WeaponChoice { Id = 34, Key = "weapon.advancedmg", Episode = WeaponEpisode.Tony, Category = WeaponCategory.Rifles },
            // Snipers.
            new WeaponChoice { Id = 17, Key = "weapon.sniper", Episode = WeaponEpisode.All, Category = WeaponCategory.Snipers },
            new WeaponChoice { Id = 16, Key = "weapon.combatsniper", Episode = WeaponEpisode.All, Category = WeaponCategory.Snipers },
            new WeaponChoice { Id = 35, Key = "weapon.advancedsniper", Episode = WeaponEpisode.Tony, Category = WeaponCategory.Snipers },
            // Launchers.
            new WeaponChoice { Id = 18, Key = "weapon.rpg", Episode = WeaponEpisode.All, Category = WeaponCategory.Launchers },
            new WeaponChoice { Id = 21, Key = "weapon.grenadelauncher", Episode = WeaponEpisode.Lost, Category = WeaponCategory.Launchers },
            new WeaponChoice { Id = 21, Key = "weapon.grenadelauncher", Episode = WeaponEpisode.Tony, Category = WeaponCategory.Launchers },
            // Throwables.
            new WeaponChoice { Id = 5,  Key = "weapon.molotov", Episode = WeaponEpisode.All, Category = WeaponCategory.Throwables },
            new WeaponChoice { Id = 4,  Key = "weapon.grenade", Episode = WeaponEpisode.All, Category = WeaponCategory.Throwables },
            new WeaponChoice { Id = 28, Key = "weapon.pipebomb", Episode = WeaponEpisode.Lost, Category = WeaponCategory.Throwables },
            new WeaponChoice { Id = 36, Key = "weapon.stickybomb", Episode = WeaponEpisode.Tony, Category = WeaponCategory.Throwables },
            // Miscellaneous.
            new WeaponChoice { Id = 41, Key = "weapon.parachute", Episode = WeaponEpisode.Tony, Category = WeaponCategory.Other },
        };

        /// <summary>
        /// The standard loadout: pistol, SMG, pump shotgun, assault rifle and a grenade.
        /// </summary>
        public static readonly int[] StandardLoadout = { 7, 13, 10, 14, 4 };

        /// <summary>
        /// The heavier loadout: combat pistol, SMG, combat shotgun, carbine, a grenade, the sniper rifle and
        /// the rocket launcher.
        /// </summary>
        public static readonly int[] HeavyLoadout = { 9, 13, 11, 15, 4, 17, 18 };

        /// <summary>The weapon category's display key.</summary>
        public static string CategoryKey(WeaponCategory category)
        {
            // Builds the key from the enum member's name, lowercased with invariant casing so it
            // does not vary with the player's culture: WeaponCategory.Smgs gives weapons.cat.smgs.
            // Renaming a member therefore changes its key.
            return "weapons.cat." + category.ToString().ToLowerInvariant();
        }
    }
}
