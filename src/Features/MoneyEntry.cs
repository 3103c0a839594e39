using System.Globalization;
using System.Windows.Forms;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// The money amount being typed.
    ///
    /// The amount starts out holding the last one, and the first digit
    /// typed replaces it. The keyboard is the numeric row and the numpad;
    /// nothing else reaches the amount.
    /// </summary>
    internal sealed class MoneyEntry
    {
        /// <summary>
        /// Ten digits always fit in a long, so the long.Parse in Display cannot overflow.
        /// </summary>
        private const int MaxDigits = 10;

        private string _digits = "";
        private bool _prefilled;

        public bool Active { get; private set; }

        public void Begin(int last)
        {
            Active = true;
            // Only a valid previous amount is shown. Otherwise the entry starts empty.
            _digits = MoneyMath.IsValid(last) ? last.ToString(CultureInfo.InvariantCulture) : "";
            _prefilled = _digits.Length > 0;
        }

        public void End()
        {
            Active = false;
            _digits = "";
            _prefilled = false;
        }

        /// <summary>0-9 including the numpad, or -1.</summary>
        public static int DigitOf(Keys key)
        {
            // Keys outside both digit ranges give -1, which Digit ignores.
            if (key >= Keys.D0 && key <= Keys.D9) return key - Keys.D0;
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9) return key - Keys.NumPad0;
            return -1;
        }

        public void Digit(int digit)
        {
            if (digit < 0 || digit > 9) return;
            // The first digit replaces the shown amount. With 500 prefilled, typing 7 gives 7.
            if (_prefilled) { _digits = ""; _prefilled = false; }
            // A lone 0 is replaced rather than extended, so 0 then 5 gives 5 and never 05.
            if (_digits == "0") _digits = "";
            if (_digits.Length < MaxDigits) _digits += digit.ToString(CultureInfo.InvariantCulture);
        }

        public void Backspace()
        {
            // Backspace keeps the prefilled amount and edits it: 500 becomes 50, and a 5 typed
            // next gives 505.
            _prefilled = false;
            if (_digits.Length > 0) _digits = _digits.Substring(0, _digits.Length - 1);
        }

        public string Display
        {
            get
            {
                // Grouped the way the game writes a sum of money, so what is
                // being typed looks like what it will be.
                string shown = _digits.Length == 0
                    ? ""
                    : MoneyMath.Format(long.Parse(_digits, CultureInfo.InvariantCulture));
                return Strings.T("money.amount", shown + "_");
            }
        }

        public bool TryGetAmount(out int amount)
        {
            amount = 0;
            long value;
            // NumberStyles.None rejects an empty string, so nothing typed means no amount.
            if (!long.TryParse(_digits, NumberStyles.None, CultureInfo.InvariantCulture, out value))
                return false;
            if (!MoneyMath.IsValid(value)) return false;
            amount = (int)value;
            return true;
        }
    }
}
