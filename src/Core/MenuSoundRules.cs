namespace JalraNix.IVVaultMenu.Core
{
    /// <summary>
    /// The cue each committed keypress gets, decided from role and state rather than recomputed
    /// at every call site. Null means no sound: no keybind match, a menu that cannot
    /// take the key right now, or an item that ignores it.
    /// </summary>
    internal static class MenuSoundRules
    {
        public static MenuSoundKind? For(System.Windows.Forms.Keys key, MenuSnapshot menu)
        {
            if (!menu.Open || key == System.Windows.Forms.Keys.None) return null;

            // Moving in an empty menu is silent.
            if (key == menu.Up || key == menu.Down)
            {
                if (menu.ItemCount <= 0) return null;
                return MenuSoundKind.Highlight;
            }

            if (key == menu.Left) return Slide(menu, MenuSoundKind.SliderDown);
            if (key == menu.Right) return Slide(menu, MenuSoundKind.SliderUp);

            if (key == menu.Accept) return Accept(menu);

            if (key == menu.Back)
            {
                // Back on the root menu is silent, since there is nowhere to go back to.
                if (!menu.HasParent) return null;
                return MenuSoundKind.Back;
            }

            return null;
        }

        private static MenuSoundKind? Slide(MenuSnapshot menu, MenuSoundKind sound)
        {
            // A disabled list or slider is silent on Left and Right, while Accept on it plays the
            // Error cue.
            if (menu.ItemCount == 0 || !menu.Enabled) return null;
            if (menu.Kind == MenuItemKind.List)
            {
                if (menu.ListCount <= 0) return null;
                return sound;
            }
            if (menu.Kind == MenuItemKind.Slider) return sound;
            return null;
        }

        private static MenuSoundKind? Accept(MenuSnapshot menu)
        {
            // Read-only items give no sound at all, unlike disabled ones.
            if (menu.ItemCount == 0 || menu.ReadOnly) return null;
            switch (menu.Kind)
            {
                case MenuItemKind.Button:
                case MenuItemKind.Slider:
                    return menu.Enabled ? MenuSoundKind.Select : MenuSoundKind.Error;
                case MenuItemKind.CheckBox:
                    // A disabled checkbox plays Error, as the other kinds do.
                    if (!menu.Enabled) return MenuSoundKind.Error;
                    // The snapshot is from before the press, so a checked box is about to turn off.
                    return menu.Checked ? MenuSoundKind.ToggleOff : MenuSoundKind.ToggleOn;
                case MenuItemKind.List:
                    return menu.Enabled && menu.ListCount > 0 ? MenuSoundKind.Select : MenuSoundKind.Error;
                default:
                    return null;
            }
        }
    }
}
