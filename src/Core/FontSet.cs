using System.Drawing.Text;
using GTA;

namespace JalraNix.IVVaultMenu.Core
{
    /// <summary>
    /// The fonts the menu draws with: one family at fixed sizes for items, descriptions, toasts, titles and small
    /// text, each with a measurer over the same family so fitting text can ask GDI for its width.
    /// </summary>
    internal sealed class FontSet
    {
        public readonly Font Item;
        public readonly Font Description;
        public readonly Font Toast;
        public readonly Font Title;
        public readonly Font Small;

        public readonly TextFit ItemFit;
        public readonly TextFit DescriptionFit;
        public readonly TextFit TitleFit;
        public readonly TextFit SmallFit;

        public FontSet(string gdiFamily, System.Drawing.FontFamily measureFamily)
        {
            // Each drawn size must equal its measurer's size (26, 24, 32, 20), or fitted text will
            // be measured at one size and drawn at another. Toast has no measurer.
            Item = NewFont(gdiFamily, Theme.ItemHeight, FontEffect.None);
            Description = NewFont(gdiFamily, Theme.DescriptionHeight, FontEffect.None);
            Toast = NewFont(gdiFamily, 26f, FontEffect.Shadow);
            Title = NewFont(gdiFamily, Theme.TitleHeight, FontEffect.None);
            Small = NewFont(gdiFamily, Theme.SmallHeight, FontEffect.None);

            ItemFit = new TextFit(measureFamily, Theme.ItemHeight);
            DescriptionFit = new TextFit(measureFamily, Theme.DescriptionHeight);
            TitleFit = new TextFit(measureFamily, Theme.TitleHeight);
            SmallFit = new TextFit(measureFamily, Theme.SmallHeight);
        }

        private static Font NewFont(string family, float height, FontEffect effect)
        {
            return new Font(family, height, FontScaling.FontSize, false, false) { Effect = effect };
        }
    }
}
