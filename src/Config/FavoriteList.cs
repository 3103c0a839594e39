using System; using System.Collections.Generic;
namespace JalraNix.IVVaultMenu.Config
{
    internal static class FavoriteList
    {
        public const int Max = 15;
        // Item ids retired in a later version.
        public static readonly string[] Retired = { "settings.reloadlang", "settings.exportlang", "settings.openlang", "vehicles.burst", "vehicles.fixtires", "teleport.mine", "teleport.record", "vehicles.replace", "vehicles.beside" };
        /// <summary>
        /// Exact, case-sensitive match against Retired; a null id returns false.
        /// </summary>
        public static bool IsRetired(string id) { return Array.IndexOf(Retired, id) >= 0; }
        /// <summary>Adds or removes an item. Returns true if added, false if removed or full.</summary>
        public static bool Toggle(List<string> favorites, string id, out bool full)
        {
            full = false;
            // Removal is tried first, so an existing favorite can still be removed when the list
            // already holds Max items.
            if (favorites.Remove(id)) return false;
            if (favorites.Count >= Max) { full = true; return false; }
            favorites.Add(id);
            return true;
        }
    }
}
