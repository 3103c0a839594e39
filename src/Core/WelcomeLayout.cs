/*
 * Places every element of the welcome card in card pixels before anything is drawn. Build works
 * down the card with a running y, placing each block below the last and ending with the card's
 * Height. The four width functions passed in (title, item, body and small text) supply measured
 * pixel widths. One and Lines fit text to a width and record the original text in Problems
 * whenever it had to be shortened.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace JalraNix.IVVaultMenu.Core
{
    // The welcome card's layout, worked out before it is drawn: logo, title and subtitle, the ready
    // lines, the checklist, the key hint box, and the button with the footer beside it. Text that had
    // to be shortened or cut is listed in Problems.
    internal sealed class WelcomeLayout
    {
        /// <summary>
        /// All positions are pixels from the card's top-left corner. 640 minus 24 on each side
        /// leaves the 592 content width; 616 is the right inset, used as a literal below.
        /// </summary>
        public const float Width = 640f;
        public const float Padding = 24f;
        public const float TopBar = 4f;
        public const float LogoSize = 64f;
        public const float TitleHeight = 36f;
        public const float SubtitleHeight = 26f;
        public const float ReadyHeight = 32f;
        public const float CheckHeight = 30f;
        public const float CheckMarkSize = 16f;
        public const float HintHeight = 28f;
        public const float FooterHeight = 24f;
        public const float ButtonHeight = 42f;
        public const float KeyCapHeight = 34f;
        public const float ButtonKeyHeight = 24f;
        private const float HeaderGap = 16f;
        private const float CheckIndent = 28f;
        private const float BoxInset = 14f;
        private const float MinKeyCap = 44f;
        private const float MinBox = 58f;
        public const int ReadyLines = 2;
        public const int HintLines = 2;
        public const int FooterLines = 2;

        /// <summary>
        /// Set by Build to the final y, which includes the 24 pixel bottom margin.
        /// </summary>
        public float Height;

        public readonly List<WelcomeLine> Ready = new List<WelcomeLine>();
        public RectangleF Logo;
        public WelcomeLine Title, Subtitle;
        public readonly List<RectangleF> CheckMarks = new List<RectangleF>();   // the ✓ glyphs
        public readonly List<WelcomeLine> Checks = new List<WelcomeLine>();     // the item text, its own area
        public readonly List<WelcomeLine> Hint = new List<WelcomeLine>();
        public RectangleF KeyBox;
        public WelcomeLine KeyCap;              // the key's own label, centred in its cap
        public RectangleF Button;
        public WelcomeLine ButtonLabel;
        public WelcomeLine ButtonKey;
        public readonly List<WelcomeLine> Footer = new List<WelcomeLine>();
        public readonly List<string> Problems = new List<string>();

        public static WelcomeLayout Build(WelcomeText text, Func<string, int> title, Func<string, int> item,
            Func<string, int> body, Func<string, int> small)
        {
            var layout = new WelcomeLayout();
            float w = WelcomeLayout.Width, p = WelcomeLayout.Padding;

            layout.Logo = new RectangleF(p, 24, WelcomeLayout.LogoSize, WelcomeLayout.LogoSize);
            // The title text starts right of the logo: tx = 24 + 64 + 16 = 104 and tw = 640 - 24 -
            // 104 = 512.
            float tx = p + WelcomeLayout.LogoSize + HeaderGap, tw = w - p - tx;
            layout.Title = new WelcomeLine(layout.One(text.Title, title, tw), new RectangleF(tx, 26, tw, WelcomeLayout.TitleHeight));
            layout.Subtitle = new WelcomeLine(layout.One(text.Subtitle, small, tw), new RectangleF(tx, 26 + WelcomeLayout.TitleHeight, tw, WelcomeLayout.SubtitleHeight));

            // The ready lines start at 24 + 64 + 18 = 106, below the logo.
            float ready = 24 + WelcomeLayout.LogoSize + 18;
            foreach (string line in layout.Lines(text.Ready, item, 592, ReadyLines))
            {
                layout.Ready.Add(new WelcomeLine(line, new RectangleF(p, ready, 592, WelcomeLayout.ReadyHeight)));
                ready += WelcomeLayout.ReadyHeight;
            }
            // With two ready lines, y is 106 + 2 * 32 + 6 = 176.
            float y = ready + 6;
            foreach (string check in text.Checks)
            {
                // Each mark is centred in its 30 pixel row, (30 - 16) / 2 = 7 below the row top.
                layout.CheckMarks.Add(new RectangleF(p, y + (WelcomeLayout.CheckHeight - WelcomeLayout.CheckMarkSize) / 2, WelcomeLayout.CheckMarkSize, WelcomeLayout.CheckMarkSize));
                layout.Checks.Add(new WelcomeLine(layout.One(check, body, 592 - WelcomeLayout.CheckIndent), new RectangleF(p + WelcomeLayout.CheckIndent, y, 592 - WelcomeLayout.CheckIndent, WelcomeLayout.CheckHeight)));
                y += WelcomeLayout.CheckHeight;
            }
            y += BoxInset;
            // The key text is never shortened; its cap grows with it from a 44 pixel minimum, so a
            // 20 pixel key gives 44 and a 40 pixel key gives 62.
            float capWidth = Math.Max(MinKeyCap, item(text.Key) + 22);
            float contentX = p + BoxInset + capWidth + BoxInset;
            // For a 44 pixel cap, contentX = 24 + 14 + 44 + 14 = 96 and contentWidth = 618 - 96 -
            // 16 = 506.
            float contentWidth = 618 - contentX - 16;
            List<string> hint = layout.Lines(text.KeyHint, body, contentWidth, HintLines);
            // One hint line gives max(58, 50) = 58; two give 2 * 28 + 22 = 78.
            float boxHeight = Math.Max(WelcomeLayout.MinBox, hint.Count * WelcomeLayout.HintHeight + 22);
            layout.KeyBox = new RectangleF(p, y, 592, boxHeight);
            layout.KeyCap = new WelcomeLine(text.Key, new RectangleF(p + BoxInset, y + (boxHeight - WelcomeLayout.KeyCapHeight) / 2, capWidth, WelcomeLayout.KeyCapHeight));
            // The hint lines are centred vertically in the box, as the cap is above.
            float hintTop = y + (boxHeight - hint.Count * WelcomeLayout.HintHeight) / 2;
            foreach (string line in hint)
            {
                layout.Hint.Add(new WelcomeLine(line, new RectangleF(contentX, hintTop, contentWidth, WelcomeLayout.HintHeight)));
                hintTop += WelcomeLayout.HintHeight;
            }
            y += boxHeight + 18;

            float buttonWidth = item(text.Button) + 2;
            float buttonKeyBox = small(WelcomeText.ButtonKey) + BoxInset;
            // The button is 18 left padding, the label, a 12 gap, the key box and 12 right
            // padding.
            float buttonWidthTotal = 18 + buttonWidth + 12 + buttonKeyBox + 12;
            float buttonX = 616 - buttonWidthTotal;                    // right edge at the panel's inset
            // The footer takes the width left of the button, less a 16 pixel gap and the left
            // padding.
            float footerWidth = buttonX - 16 - p;
            var footer = layout.Lines(text.Footer, small, footerWidth, FooterLines);
            // The row is as tall as the larger of the button and the footer. Two footer lines make
            // it 48, so the 42 pixel button sits (48 - 42) / 2 = 3 lower.
            float buttonHeight = Math.Max(WelcomeLayout.ButtonHeight, footer.Count * WelcomeLayout.FooterHeight);
            float buttonTop = y + (buttonHeight - WelcomeLayout.ButtonHeight) / 2;
            layout.Button = new RectangleF(buttonX, buttonTop, buttonWidthTotal, WelcomeLayout.ButtonHeight);
            layout.ButtonLabel = new WelcomeLine(text.Button, new RectangleF(buttonX + 18, buttonTop, buttonWidth, WelcomeLayout.ButtonHeight));
            // 9 = (42 - 24) / 2, which centres the key box in the button.
            layout.ButtonKey = new WelcomeLine(WelcomeText.ButtonKey, new RectangleF(buttonX + 18 + buttonWidth + 12, buttonTop + 9, buttonKeyBox, WelcomeLayout.ButtonKeyHeight));
            // The footer lines are centred in the same row height as the button.
            float footerY = y + (buttonHeight - footer.Count * WelcomeLayout.FooterHeight) / 2;
            foreach (string line in footer)
            {
                layout.Footer.Add(new WelcomeLine(line, new RectangleF(p, footerY, footerWidth, WelcomeLayout.FooterHeight)));
                footerY += WelcomeLayout.FooterHeight;
            }
            y += buttonHeight + 24;

            layout.Height = y;
            return layout;
        }

        /// <summary>
        /// Fits one line with an ellipsis; the original text, not the shortened one, goes into
        /// Problems.
        /// </summary>
        private string One(string text, Func<string, int> width, float maxWidth)
        {
            bool cut;
            string fitted = TextFit.Ellipsize(text, width, (int)maxWidth, out cut);
            if (cut) Problems.Add(text);
            return fitted;
        }

        private List<string> Lines(string text, Func<string, int> width, float maxWidth, int max)
        {
            var lines = new List<string>(TextFit.Wrap(text, width, (int)maxWidth).Split('\n'));
            bool cut = lines.Count > max;
            if (cut)
            {
                string rest = string.Join(" ", lines.GetRange(max - 1, lines.Count - (max - 1)).ToArray());
                lines.RemoveRange(max - 1, lines.Count - (max - 1));
                lines.Add(rest);
            }
            for (int i = 0; i < lines.Count; i++)
            {
                bool lineCut;
                lines[i] = TextFit.Ellipsize(lines[i], width, (int)maxWidth, out lineCut);
                cut |= lineCut;
            }
            if (cut) Problems.Add(text);   // Too many lines collapses the overflow onto the last one; Too wide cuts that line
            return lines;
        }
    }

    /// <summary>
    /// An immutable pair of a text and the area it is drawn in.
    /// </summary>
    internal sealed class WelcomeLine
    {
        public readonly string Text;
        public readonly RectangleF Area;
        public WelcomeLine(string text, RectangleF area) { Text = text; Area = area; }
    }
}
