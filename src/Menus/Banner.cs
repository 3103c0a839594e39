using System;
using System.Drawing;
using GTA;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    /// The banner at the top of the main menu.
    ///
    /// It is one image, with a regular file and one for higher resolutions, both read from the
    /// folder passed in. When neither loads, a drawn frame with the title stands in for it.
    /// </summary>
    internal sealed class Banner
    {
        /// <summary>Left edge of the frame on screen.</summary>
        private const float Left = 30f;

        /// <summary>Top edge of the frame on screen.</summary>
        private const float Top = 18f;

        /// <summary>Frame width.</summary>
        private const float Width = 432f;

        /// <summary>Frame height.</summary>
        public const float Height = 108f;

        /// <summary>
        /// The screen height from which the higher-resolution file is used rather than the regular one.
        /// </summary>
        public const int LargeFromHeight = 1440;

        /// <summary>
        /// Either texture may be null when its file is missing or unreadable. Draw falls back to
        /// the other one, then to the drawn frame.
        /// </summary>
        private readonly Texture _normal;
        private readonly Texture _large;

        /// <summary>Loads whichever of the two files is present.</summary>
        public Banner(string folder)
        {
            _normal = LoadTexture(System.IO.Path.Combine(folder, "menu-header.png"));
            _large = LoadTexture(System.IO.Path.Combine(folder, "menu-header@2x.png"));
        }

        /// <summary>
        /// Loads one file, or returns null when it is missing or cannot be read as an image.
        /// </summary>
        /// <remarks>
        /// The file is read as an image first, so that a broken one is refused here rather than
        /// handed to the game.
        /// </remarks>
        public static Texture LoadTexture(string path)
        {
            // Every failure is caught: a missing file, a read error or bytes that are not an
            // image. A bad file therefore yields null and never stops the constructor.
            try
            {
                // The file is read once. The same bytes serve both the image check and the
                // texture.
                var bytes = System.IO.File.ReadAllBytes(path);
                // The decoded image is disposed at once. It is built only so that invalid data
                // throws here.
                using (var stream = new System.IO.MemoryStream(bytes))
                using (Image.FromStream(stream))
                {
                }

                return new Texture(bytes);
            }
            catch (Exception ex)
            {
                Log.Write("Image not loaded (" + System.IO.Path.GetFileName(path) + "): " + ex.Message);
                return null;
            }
        }

        /// <summary>Draws the banner onto the screen, with a drawn stand-in when no image loaded.</summary>
        public void Draw(GTA.Graphics graphics)
        {
            graphics.Scaling = FontScaling.FontSize;

            // The higher-resolution file is picked on the screen height.
            var preferred = Game.Resolution.Height >= LargeFromHeight ? (_large ?? _normal) : (_normal ?? _large);
            if (preferred != null)
            {
                var frame = new RectangleF(Left, Top, 431.002f, 107.002f);

                graphics.DrawSprite(preferred, frame);
                return;
            }

            // No image found. A drawn frame uses no texture at all, so there is nothing left to fail.
            var font = Theme.Current;
            graphics.DrawRectangle(new RectangleF(Left, Top, Width, Height), Theme.Charcoal);
            // A 4-pixel amber strip along the bottom edge: 18 + 108 − 4 = 122 from the top.
            graphics.DrawRectangle(new RectangleF(Left, Top + Height - 4f, Width, 4f), Theme.Amber);
            // The text boxes are inset 18 on each side, so they are 432 − 36 = 396 wide.
            graphics.DrawText(
                "IV Vault Menu",
                new RectangleF(Left + 18f, Top + 22f, Width - 36f, 32f),
                TextAlignment.Left,
                Theme.Ivory,
                font.Item);
            graphics.DrawText(
                "by JalraNix",
                new RectangleF(Left + 18f, Top + 56f, Width - 36f, 30f),
                TextAlignment.Left,
                Theme.Muted,
                font.Description);
        }
    }
}
