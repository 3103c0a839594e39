using NativeUI;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>The items behind the main menu's **Credits** entry: the version and the maker.</summary>
    internal sealed class CreditsMenu
    {
        public readonly Menu Root;

        /// <summary>Adds the version line and the maker line.</summary>
        public CreditsMenu(MenuBuilder ui)
        {
            Root = ui.NewReadOnlyMenu("section.credits");

            // Text is passed as functions rather than strings, so it can be built again, in the
            // current language, whenever it is asked for.
            ui.Line(Root, () => Strings.T("credits.version", MenuVersion.Number), () => Strings.T("credits.version.desc"));
            ui.Line(Root, () => Strings.T("credits.made"), () => Strings.T("credits.made.desc"));
        }
    }
}
