/*
 * Defines the default and selectable keys for the menu, boost and favorites actions, and converts
 * between Keys values and the text stored in settings. TryParse accepts the friendly labels
 * produced by Name. Resolve combines parsing with the reserved-key check and reports through
 * KeyIssue why it fell back to the default.
 */
using System; using System.Windows.Forms;
namespace JalraNix.IVVaultMenu.Config
{
    internal static class KeyBindings
    {
        public const Keys DefaultMenuKey = Keys.F5;
        public const Keys DefaultBoostKey = Keys.LShiftKey;
        public const Keys DefaultFavoritesKey = Keys.F;
        public static readonly Keys[] FavoritesChoices = { Keys.F, Keys.G, Keys.H, Keys.J, Keys.K, Keys.L, Keys.Insert, Keys.Delete, Keys.Home, Keys.End };
        public static readonly Keys[] MenuChoices = { Keys.F5, Keys.F6, Keys.F7, Keys.F8, Keys.F9, Keys.F10, Keys.F11, Keys.F12, Keys.Insert, Keys.Home, Keys.End, Keys.PageUp, Keys.PageDown };
        public static Keys[] ChoicesFor(Keys current)
        {
            // A current key that is not among the choices is appended to a copy, so a custom key
            // from settings still appears. Otherwise the shared array itself is returned and must
            // not be modified.
            if (Array.IndexOf(MenuChoices, current) >= 0) return MenuChoices;
            var arr = new Keys[MenuChoices.Length + 1]; MenuChoices.CopyTo(arr, 0); arr[MenuChoices.Length] = current;
            return arr;
        }
        public static bool IsReserved(Keys key)
        { switch (key) { case Keys.Back: case Keys.Enter: case Keys.Escape: case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down: return true; default: return false; } }
        public static string Name(Keys key)
        { switch (key) { case Keys.LShiftKey: return "Left Shift"; case Keys.RShiftKey: return "Right Shift"; case Keys.LControlKey: return "Left Ctrl"; case Keys.RControlKey: return "Right Ctrl"; case Keys.LMenu: return "Left Alt"; case Keys.RMenu: return "Right Alt"; case Keys.PageUp: return "PageUp"; case Keys.PageDown: return "PageDown"; case Keys.Enter: return "Enter"; case Keys.Back: return "Backspace"; case Keys.Escape: return "Esc"; default: return key.ToString(); } }
        public static bool TryParse(string text, out Keys key)
        {
            key = Keys.None;
            var s = (text ?? "").Trim();
            // Rejects text that Enum.TryParse would otherwise accept, such as comma-separated flag
            // lists like "F5, Shift" or numbers like "116", which would give combined or arbitrary
            // key codes.
            if (s.Length == 0 || s.IndexOf(',') >= 0 || char.IsDigit(s[0]) || s[0] == '-' || s[0] == '+') return false;
            // Only the Name labels that differ from enum names are mapped here,
            // case-insensitively. Labels such as PageUp and Enter are already enum names and fall
            // through.
            switch (s.ToLowerInvariant())
            {
                case "left shift": key = Keys.LShiftKey; return true;
                case "right shift": key = Keys.RShiftKey; return true;
                case "left ctrl": key = Keys.LControlKey; return true;
                case "right ctrl": key = Keys.RControlKey; return true;
                case "left alt": key = Keys.LMenu; return true;
                case "right alt": key = Keys.RMenu; return true;
                case "backspace": key = Keys.Back; return true;
                case "esc": key = Keys.Escape; return true;
            }
            Keys parsed;
            if (!Enum.TryParse(s, true, out parsed)) return false;
            // The modifier flags and the KeyCode mask are not single keys, so they are refused;
            // the next line refuses mouse buttons too.
            if (parsed == Keys.None || parsed == Keys.KeyCode || (parsed & Keys.Modifiers) != 0) return false;
            if (parsed == Keys.LButton || parsed == Keys.RButton || parsed == Keys.MButton) return false;
            key = parsed; return true;
        }
        public static Keys Resolve(string stored, Keys fallback, out KeyIssue issue)
        {
            // For example, "Left Shift" gives LShiftKey with None, while "Enter" parses but
            // returns the fallback with Reserved.
            if (string.IsNullOrWhiteSpace(stored)) { issue = KeyIssue.Missing; return fallback; }
            Keys k;
            if (!TryParse(stored, out k)) { issue = KeyIssue.Invalid; return fallback; }
            if (IsReserved(k)) { issue = KeyIssue.Reserved; return fallback; }
            issue = KeyIssue.None; return k;
        }
    }
}
