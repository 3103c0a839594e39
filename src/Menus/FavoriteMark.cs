namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    /// Marks a row the player has pinned to the main menu.
    /// </summary>
    internal static class FavoriteMark
    {
        /// <summary>Set in front of a row's title while it is pinned to the main menu.</summary>
        public const string Marker = "* ";

        /// <summary>The title to show, marked when the row is pinned.</summary>
        public static string Title(string title, bool favorite)
        {
            if (!favorite)
            {
                return title;
            }

            // For example, "Godmode" becomes "* Godmode".
            return Marker + title;
        }

        /// <summary>
        /// The last line of a row's description, naming the key that would pin or unpin it.
        /// </summary>
        public static string Hint(bool favorite, string keyName)
        {
            // The key follows the current state, so the hint names the opposite action: remove
            // when pinned, add when not.
            return Localization.Strings.T(favorite ? "favorites.hint.remove" : "favorites.hint.add", keyName);
        }

        /// <summary>The wrapped description followed by the hint, on its own line.</summary>
        public static string Description(string wrapped, string hint)
        {
            // With no description, the hint stands alone instead of following a blank line.
            if (!string.IsNullOrEmpty(wrapped))
            {
                return wrapped + "\n" + hint;
            }
            return hint;
        }
    }
}
