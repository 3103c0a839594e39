using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace JalraNix.IVVaultMenu.Core
{
    // Text measurement with a Windows font of the row's pixel height, for shortening and wrapping.
    internal sealed class TextFit
    {
        const TextFormatFlags Flags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine |
                                      TextFormatFlags.NoPadding;

        readonly Font _font;
        /// <summary>
        /// Keyed by the exact string and never emptied; it grows with every distinct text measured.
        /// </summary>
        readonly Dictionary<string, int> _widths = new Dictionary<string, int>();

        public TextFit(FontFamily family, float cellHeight)
        {
            // The pixel size whose line height (ascent + descent) is cellHeight.
            float lineSpacing = family.GetCellAscent(FontStyle.Regular) + family.GetCellDescent(FontStyle.Regular);
            // With an em height of 2048, ascent plus descent of 2500 and a 26 px cell, size is 26
            // × 2048 / 2500 ≈ 21.3 px.
            float size = cellHeight * family.GetEmHeight(FontStyle.Regular) / lineSpacing;
            _font = new Font(family, size, FontStyle.Regular, GraphicsUnit.Pixel);
        }

        // Memoised per string.
        public int Width(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            int width;
            if (!_widths.TryGetValue(text, out width))
            {
                // An unbounded size with SingleLine measures the whole string on one line.
                width = TextRenderer.MeasureText(text, _font, new Size(int.MaxValue, int.MaxValue),
                    Flags).Width;
                _widths[text] = width;
            }
            return width;
        }

        // The longest prefix that fits, then the ellipsis; cut says whether it had to be shortened.
        public static string Ellipsize(string text, Func<string, int> width, int maxWidth, out bool cut)
        {
            cut = false;
            // Null comes back as "", and text that already fits comes back unchanged with cut
            // false.
            if (string.IsNullOrEmpty(text) || width(text) <= maxWidth) return text ?? "";
            cut = true;
            int n = text.Length;
            while (n > 0 && width(text.Substring(0, n).TrimEnd() + "…") > maxWidth) n--;
            return text.Substring(0, n).TrimEnd() + "…";
        }

        // Greedy whitespace wrap joined with \n, which the game draws as a line break.
        public static string Wrap(string text, Func<string, int> width, int maxWidth)
        {
            StringBuilder lines = new StringBuilder();
            string line = "";
            // Splits only on single spaces. A word wider than maxWidth stays whole on its own
            // line, and repeated spaces give empty words.
            foreach (string word in (text ?? "").Split(' '))
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && width(candidate) > maxWidth)
                {
                    lines.Append(line).Append('\n');
                    line = word;
                }
                else
                {
                    line = candidate;
                }
            }
            return lines.Append(line).ToString();
        }
    }
}
