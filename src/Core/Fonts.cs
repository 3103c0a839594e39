using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace JalraNix.IVVaultMenu.Core
{
    /// <summary>
    /// Privately registered font files and the GDI family used to measure text.
    /// <para>
    /// The file is the mod's own and is loaded with <c>FR_PRIVATE</c>, so it is registered for this process only
    /// and not installed system-wide.
    /// </para>
    /// </summary>
    internal static class Fonts
    {
        public const string SpaceGroteskFile = "SpaceGrotesk-Medium.ttf";
        public const string SpaceGrotesk = "Space Grotesk Medium";
        public const string SegoeUi = "Segoe UI";

        // Kept so the collection behind the measuring family stays alive.
        private static PrivateFontCollection _measuring;

        /// <summary>
        /// Registers the font privately. False when the file is missing or GDI refuses.
        /// </summary>
        public static bool LoadPrivate(string path)
        {
            // GDI returns the number of fonts added, so 0 means refused. The existence check keeps
            // a missing file from reaching GDI.
            return File.Exists(path) && AddFontResourceExW(path, FrPrivate, IntPtr.Zero) > 0;
        }

        /// <summary>A GDI family over the same file for measuring text width.</summary>
        public static FontFamily MeasuringFamily(string path)
        {
            var collection = new PrivateFontCollection();
            collection.AddFontFile(path);
            // Only the latest collection is kept, so an earlier family can lose its backing
            // collection.
            _measuring = collection;
            // Unlike LoadPrivate, a missing or unreadable file throws here instead of returning
            // false.
            return collection.Families[0];
        }

        [DllImport("gdi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int AddFontResourceExW(string path, uint flags, IntPtr reserved);

        private const uint FrPrivate = 0x10;
    }
}
