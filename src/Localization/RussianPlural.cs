/*
 * Picks the one, few or many form from the last two digits of a count's magnitude, so negative
 * counts take the same form as positive ones.
 */
namespace JalraNix.IVVaultMenu.Localization {
    /// <summary>
    /// Russian plurals: the one, few and many forms.
    /// </summary>
    internal static class RussianPlural {
        public static string Choose(long count, string one, string few, string many) {
            long absolute = count < 0 ? -count : count;
            long tens = absolute % 100;
            // 11 to 14 take many whatever their last digit: 12 gives many, 22 gives few, and 111
            // gives many.
            if (tens >= 11 && tens <= 14) return many;
            switch (absolute % 10) {
                case 1: return one;
                case 2:
                case 3:
                case 4: return few;
                default: return many;
            }
        }
    }
}
