// Part of the small replacement for the menu library (NativeUI): its images and where they live.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GTA;

namespace NativeUI
{
    public static class Resource
    {
        public const string IconNameListArrowLeft = "arrow_left.png";
        public const string IconNameListArrowRight = "arrow_right.png";

        public static string NativeUIBasePath
        {
            get { return Path.Combine(Game.InstallFolder, "scripts", "NativeUI"); }
        }

        /// <summary>Loads an image file and multiplies its pixels by the colour.</summary>
        public static Texture LoadTextureWithColor(string folder, string file, Color color)
        {
            using (var source = Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(folder, file)))))
            {
                var tinted = new Bitmap(source.Width, source.Height);
                var matrix = new ColorMatrix(new[]
                {
                    new[] { color.R / 255f, 0f, 0f, 0f, 0f },
                    new[] { 0f, color.G / 255f, 0f, 0f, 0f },
                    new[] { 0f, 0f, color.B / 255f, 0f, 0f },
                    new[] { 0f, 0f, 0f, color.A / 255f, 0f },
                    new[] { 0f, 0f, 0f, 0f, 1f }
                });
                using (var attributes = new ImageAttributes())
                using (var g = System.Drawing.Graphics.FromImage(tinted))
                {
                    attributes.SetColorMatrix(matrix);
                    g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height),
                        0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                }
                return new Texture(tinted);
            }
        }
    }
}
