using System;
using System.Drawing;
namespace JalraNix.IVVaultMenu.Core
{
    // A short info message near the bottom of the screen. Holds one line or a wrapped block; only one
    // at a time, a new one replaces the old.
    internal sealed class Toast
    {
        /// <summary>
        /// Durations are in milliseconds.
        /// </summary>
        public const int DefaultDuration = 2 * 1000;
        public const int LongDuration = 6 * 1000;

        const int MaxTextWidth = 700;   // so long text wraps instead of running off the panel

        const float BoxWidth = 720f;
        const float ScreenMargin = 40f;
        const float OneLineHeight = 48f;
        const float LineHeight = 30f;
        const float TopFraction = 0.78f;

        string[] _lines;
        int _until;
        string _next;

        public void Show(string message, int durationMs = DefaultDuration)
        {
            _lines = Split(message);
            // Replaces the current message at once and leaves a waiting SayAfter message in place.
            // The end time may wrap; Draw compares it with an unchecked difference.
            _until = Environment.TickCount + durationMs;
        }

        // A localized message for the default duration.
        public void Say(string key)
        {
            Show(Localization.Strings.T(key));
        }

        // A localized message with one argument spliced in.
        public void Say(string key, object arg)
        {
            Show(Localization.Strings.T(key, arg));
        }

        // A localized message that shows once nothing else is showing; only one can wait.
        public void SayAfter(string key)
        {
            _next = Localization.Strings.T(key);
        }

        static string[] Split(string message)
        {
            try
            {
                // Wrapped at 700 px with the item font. If measuring throws, the message shows
                // unwrapped as a single line.
                return TextFit.Wrap(message, Theme.Current.ItemFit.Width, MaxTextWidth).Split('\n');
            }
            catch (Exception ex)
            {
                Log.Write("Toast could not be measured: " + ex.Message);
                return new[] { message };
            }
        }

        public void Draw(GTA.Graphics graphics)
        {
            // The message ends once now passes _until; the unchecked difference stays correct when
            // TickCount wraps.
            if (_lines != null && unchecked(Environment.TickCount - _until) > 0) _lines = null;
            if (_lines == null)
            {
                if (_next == null) return;
                // The waiting message gets the default duration. It is cleared only after Show has
                // taken it, so one message waits at most.
                Show(_next);
                _next = null;
            }
            graphics.Scaling = GTA.FontScaling.Pixel;
            var res = GTA.Game.Resolution;
            // On a narrow screen the box shrinks to the width minus 40, but the text was still
            // wrapped for 700 px.
            float width = Math.Min(BoxWidth, res.Width - ScreenMargin);
            // One line is 48 tall; three lines are 48 + 2 × 30 = 108.
            float height = OneLineHeight + (_lines.Length - 1) * LineHeight;
            var box = new RectangleF((res.Width - width) / 2f, res.Height * TopFraction, width, height);
            graphics.DrawRectangle(box, Theme.CharcoalGlass);
            float y = box.Y + 9f;
            for (int i = 0; i < _lines.Length; i++)
            {
                graphics.DrawText(_lines[i], new RectangleF(box.X, y + i * LineHeight, width, LineHeight),
                    GTA.TextAlignment.Center | GTA.TextAlignment.VerticalCenter | GTA.TextAlignment.SingleLine,
                    Theme.Ivory, Theme.Current.Toast);
            }
        }
    }
}
