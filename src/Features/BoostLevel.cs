/*
 * Holds three speed boost strengths, each paired by position with a text key; Clamp sends any
 * out-of-range index to the middle one.
 */
namespace JalraNix.IVVaultMenu.Features {
    // Speed boost strengths.
    internal static class BoostLevel {
        public static readonly float[] Added = { 7f, 15f, 30f };
        public static readonly string[] Keys = { "boost.gentle", "boost.normal", "boost.max" };
        public const int DefaultIndex = 1;

        public static int Clamp(int index) {
            return index >= 0 && index < Added.Length ? index : DefaultIndex;
        }
    }
}
