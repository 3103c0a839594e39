using System.Windows.Forms;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// Text entry without NativeUI: while Active, key presses reach
    /// <see cref="Type"/> and <see cref="Backspace"/>, and the typed text is
    /// kept here.
    /// </summary>
    internal sealed class NameEntry
    {
        /// <summary>Longest name a spot can have. Longer input is ignored.</summary>
        public const int MaxLength = 32;

        private string _text = "";

        public bool Active { get; private set; }
        public string Text { get { return _text; } }

        public void Begin()
        {
            Active = true;
            // Begin also clears, so text left from an earlier entry is never shown.
            _text = "";
        }

        public void End()
        {
            Active = false;
            _text = "";
        }

        /// <summary>
        /// The character a key types: A-Z with or without shift, 0-9 without
        /// shift, numpad digits, and the space bar. '\0' for anything else.
        /// </summary>
        public static char CharOf(Keys key, bool shift)
        {
            if (key >= Keys.A && key <= Keys.Z)
            {
                // Keys.A..Keys.Z are consecutive, so the offset picks the letter: Keys.C gives
                // 'c'.
                char lower = (char)('a' + (key - Keys.A));
                return shift ? char.ToUpperInvariant(lower) : lower;
            }
            // With shift held, a digit key types nothing here.
            if (!shift && key >= Keys.D0 && key <= Keys.D9)
            {
                return (char)('0' + (key - Keys.D0));
            }
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
            {
                return (char)('0' + (key - Keys.NumPad0));
            }
            if (key == Keys.Space)
            {
                return ' ';
            }
            return '\0';
        }

        /// <summary>Types one key. False when it adds nothing (not typeable or full).</summary>
        public bool Type(Keys key, bool shift)
        {
            char c = CharOf(key, shift);
            // 32 matches MyLocations.MaxNameLength, so a typed name never fails Add's length
            // check.
            if (c == '\0' || _text.Length >= MaxLength)
            {
                return false;
            }
            // Rejects a leading space and a second space in a row. A trailing space can still be
            // typed; Value trims it.
            if (c == ' ' && (_text.Length == 0 || _text[_text.Length - 1] == ' '))
            {
                return false;
            }
            _text += c.ToString();
            return true;
        }

        public void Backspace()
        {
            if (_text.Length > 0)
            {
                _text = _text.Substring(0, _text.Length - 1);
            }
        }

        /// <summary>The name as it would be saved: typed text, trimmed.</summary>
        public string Value
        {
            get { return _text.Trim(); }
        }
    }
}
