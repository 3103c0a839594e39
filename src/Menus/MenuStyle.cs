using NativeUI;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Menus;

/// <summary>
/// Applies the vault palette and typefaces to menus and their rows.
/// </summary>
internal static class MenuStyle
{
    /// <summary>Vault style for a popup: the description strip, the selected index and the
    /// "no items" line in the same amber, ivory ink, charcoal surfaces and chosen typefaces.</summary>
    public static void Apply(Menu menu)
    {
        // Read once so every font set in this call comes from the same typeface set.
        var f = Theme.Current;
        menu.DescriptionBackColor = Theme.Charcoal;
        menu.DescriptionTextColor = Theme.Ivory;
        menu.DescriptionTextFont = f.Item;
        menu.SelectedIndexTextColor = Theme.Amber;
        menu.SelectedIndexTextFont = f.Item;
        menu.NoItemsBackColor = Theme.CharcoalGlass;
        menu.NoItemsTextColor = Theme.Ivory;
        menu.NoItemsTextFont = f.Item;

        // The up/down arrow strip uses the same charcoal glass as the rows.
        menu.ArrowsUpDownBackColor = Theme.CharcoalGlass;
    }

    /// <summary>
    /// Vault style for one row. Each colour and font field takes two pairs of states; the last slot
    /// of the second pair is the greyed-out look.
    /// </summary>
    public static void Apply(Item item)
    {
        var f = Theme.Current;
        var title = f.Item;
        var hint = f.Description;

        // Rows sit on the charcoal menu panel. Focus is an amber bar with dark ink;
        // muted ink is reserved for greyed-out rows.
        item.TitleBackColors = (
            (Theme.Amber, Theme.CharcoalGlass),
            (Theme.Amber, Theme.CharcoalGlass));

        // Only the greyed-out slot differs, using Muted ink. Focused rows always get OnAmber on
        // the amber bar.
        item.TitleTextColors = (
            (Theme.OnAmber, Theme.Ivory),
            (Theme.OnAmber, Theme.Muted));

        item.TitleTextFonts = (
            (title, title),
            (title, title));

        // The description strip is charcoal in every state, so it doesn't change colour as focus
        // moves.
        item.DescriptionBackColors = (
            (Theme.Charcoal, Theme.Charcoal),
            (Theme.Charcoal, Theme.Charcoal));

        item.DescriptionTextColors = (
            (Theme.Ivory, Theme.Ivory),
            (Theme.Ivory, Theme.Ivory));

        item.DescriptionTextFonts = (
            (hint, hint),
            (hint, hint));

        // The rule above the description strip is drawn in amber.
        item.DescriptionLineColors = (
            (Theme.Amber, Theme.Amber),
            (Theme.Amber, Theme.Amber));

        // Slider rows get the same dark-fill/amber-ink pair as the selection bar.
        if (item is Item.Slider slider)
        {
            // The track keeps OnAmber and Muted while the fill turns amber in the second slot.
            slider.SliderBackColors = (
                (Theme.OnAmber, Theme.Muted),
                (Theme.OnAmber, Theme.Muted));
            slider.SliderForeColors = (
                (Theme.Ivory, Theme.Amber),
                (Theme.Ivory, Theme.Amber));
        }
    }
}
