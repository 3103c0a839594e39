using System;
using System.Windows.Forms;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// The model name being typed in, one key at a time.
    /// </summary>
    internal sealed class ModelNameEntry
    {
        /// <summary>
        /// One limit for typing and for IsWellFormed: Type refuses a 24th character, and a saved
        /// name longer than this cleans to empty.
        /// </summary>
        public const int MaxLength = 23;

        private string _text = "";
        private bool _prefilled;

        public bool Active { get; private set; }

        public string Text
        {
            get { return _text; }
        }

        /// <summary>What the HUD shows while typing, with the cursor.</summary>
        public string Display
        {
            get { return _text + "_"; }
        }

        /// <summary>
        /// A valid saved name starts out prefilled. Null or a malformed name starts empty and is
        /// not prefilled.
        /// </summary>
        public void Begin(string last)
        {
            Active = true;
            // last already fit the limit when it was kept, but keep everything honest anyway
            _text = Clean(last);
            // highlighted: the next key replaces it, backspace empties it
            _prefilled = _text.Length > 0;
        }

        public void End()
        {
            Active = false;
            _text = "";
            _prefilled = false;
        }

        /// <summary>The lower-case character a key stands for, or 0 when it is not one.</summary>
        public static char CharOf(Keys key, bool shift)
        {
            // Letters are always lower case whatever Shift says: Keys.C gives 'a' + 2 = 'c'.
            if (key >= Keys.A && key <= Keys.Z)
                return (char)('a' + (key - Keys.A));
            // Shifted top-row digits are not taken. Numpad digits ignore Shift.
            if (!shift && key >= Keys.D0 && key <= Keys.D9)
                return (char)('0' + (key - Keys.D0));
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                return (char)('0' + (key - Keys.NumPad0));
            // Shift plus minus is the only key that gives an underscore. Plain minus gives 0.
            if (shift && key == Keys.OemMinus)
                return '_';
            return '\0';
        }

        /// <summary>Returns false when the key is not part of a model name.</summary>
        public bool Type(Keys key, bool shift)
        {
            char ch = CharOf(key, shift);
            if (ch == 0)
                return false;
            // Only a key that maps to a character clears the prefill. A rejected key leaves the
            // old name highlighted.
            if (_prefilled)
            {
                _text = "";
                _prefilled = false;
            }
            // A full field also returns false, so the caller sees it the same as a key that is not
            // part of a name.
            if (_text.Length >= MaxLength)
                return false;
            _text += ch;
            return true;
        }

        public void Backspace()
        {
            // A highlighted name is emptied at once. This ends the prefilled state, so later keys
            // append instead of replacing.
            if (_prefilled)
                _text = "";
            _prefilled = false;
            if (_text.Length > 0)
                _text = _text.Substring(0, _text.Length - 1);
        }

        /// <summary>
        /// Well-formed: only lower-case letters, digits and underscore, no longer
        /// than 23. Empty is not allowed.
        /// </summary>
        public static bool IsWellFormed(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > MaxLength)
                return false;
            foreach (char ch in name)
            {
                bool ok = (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '_';
                if (!ok)
                    return false;
            }
            return true;
        }

        /// <summary>What a saved name is worth again: folded to lower case and table-shaped, or empty.</summary>
        public static string Clean(string name)
        {
            if (name == null)
                return "";
            // Trimmed and folded first: " Ab12 " becomes "ab12". Anything still holding other
            // characters becomes empty, not partly stripped.
            string folded = name.Trim().ToLowerInvariant();
            return IsWellFormed(folded) ? folded : "";
        }
    }
}
