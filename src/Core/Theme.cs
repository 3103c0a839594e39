/*
 * Holds the menu's shared look: the colour palette, the font set for the current language, fixed
 * column widths and row heights, and helpers that fit row titles and wrap descriptions to those
 * widths. Load must run before Current, FitTitle or Wrap is used, because the font sets stay null
 * until it does.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Core
{
    internal static class Theme
    {
        public static readonly Color Charcoal = Color.FromArgb(0xFF, 0x16, 0x18, 0x1D);
        /// <summary>
        /// The same colour as Charcoal but with alpha 0xEE, so what is behind shows faintly
        /// through.
        /// </summary>
        public static readonly Color CharcoalGlass = Color.FromArgb(0xEE, 0x16, 0x18, 0x1D);
        public static readonly Color Ivory = Color.FromArgb(255, 0xF4, 0xEF, 0xE6);
        public static readonly Color Muted = Color.FromArgb(255, 0x9A, 0xA0, 0xAE);
        public static readonly Color Amber = Color.FromArgb(0xFF, 0xE0, 0xA5, 0x48);
        public static readonly Color OnAmber = Color.FromArgb(0xFF, 0x1A, 0x12, 0x06);
        public static readonly Color Panel = Color.FromArgb(0xFF, 0x16, 0x16, 0x1A);
        public static readonly Color PanelBorder = Color.FromArgb(0xFF, 0x2A, 0x2A, 0x31);
        public static readonly Color KeyBox = Color.FromArgb(0xFF, 0x20, 0x20, 0x27);
        public static readonly Color CheckGreen = Color.FromArgb(0xFF, 0x6F, 0xCF, 0x7F);
        public static readonly Color LogoAmber = Color.FromArgb(0xFF, 0xC8, 0x91, 0x3A);   // welcome logo plate

        // Space Grotesk Medium for Latin text, Segoe UI when the language needs a Windows font.
        public static FontSet Current => JalraNix.IVVaultMenu.Localization.Strings.UsesWindowsFont
            ? _cyrillic
            : _latin;
        private static FontSet _latin;
        /// <summary>
        /// Always the Segoe UI set once Load has run; _latin may be this very object.
        /// </summary>
        private static FontSet _cyrillic;
        public static FontSet Cyrillic => _cyrillic;
        public const int TitleWidth = 400;
        public const float MaxValueWidth = 270f;
        public const int DescriptionWidth = 410;
        public const float ItemHeight = 26f;
        public const float DescriptionHeight = 24f;
        public const float TitleHeight = 32f;
        public const float SmallHeight = 20f;

        // Loads Space Grotesk Medium privately from the folder; if it cannot be loaded or measured,
        // Segoe UI stands in. Either way it is logged.
        public static void Load(string folder)
        {
            // Built first and in every case, so the fallback below always has a set to share.
            _cyrillic = new FontSet(Fonts.SegoeUi, new FontFamily(Fonts.SegoeUi));

            string path = Path.Combine(folder, Fonts.SpaceGroteskFile);
            bool loaded = Fonts.LoadPrivate(path);
            FontFamily measured = null;
            if (loaded)
            {
                // A font that loaded but cannot be measured is treated as not loaded.
                try { measured = Fonts.MeasuringFamily(path); }
                catch (Exception ex) { Log.Write("Space Grotesk could not be measured: " + ex.Message); }
            }
            if (measured != null)
            {
                _latin = new FontSet(Fonts.SpaceGrotesk, measured);
                Log.Write("Space Grotesk Medium loaded privately");
            }
            else
            {
                // Sharing the instance means both languages draw and measure with Segoe UI.
                _latin = _cyrillic;
                Log.Write("Space Grotesk not loaded, using Segoe UI: " + path);
            }
        }

        // A row title too wide for the column is shortened with an ellipsis, and logged once per text.
        public static string FitTitle(string text)
        {
            bool cut;
            string fitted = TextFit.Ellipsize(text, Current.ItemFit.Width, TitleWidth, out cut);
            // HashSet.Add returns false for a text already seen, so each cut title is logged once
            // but is still shortened on every call.
            if (cut && CutLogged.Add(text)) Log.Write("Menu text too wide, shortened with …: \"" + text + "\"");
            return fitted;
        }
        /// <summary>
        /// Descriptions wrap at 410 pixels, measured with the current description font.
        /// </summary>
        public static string Wrap(string text) => TextFit.Wrap(text, Current.DescriptionFit.Width, DescriptionWidth);
        private static readonly HashSet<string> CutLogged = new HashSet<string>();
    }
}
