namespace JalraNix.IVVaultMenu.Features
{
    // Sprint-speed multipliers offered in the menu, with their display labels in the same order.
    internal static class RunSpeed
    {
        public static readonly float[] Multipliers = { 1.25f, 1.5f, 2.0f };
        public static readonly string[] Labels = { "×1.25", "×1.5", "×2" };
        public const int DefaultIndex = 1; // ×1.5

        /// <summary>
        /// An out-of-range index, negative ones included, falls back to the ×1.5 default rather
        /// than the nearest end of the table.
        /// </summary>
        public static int Clamp(int index)
        {
            return index >= 0 && index < Multipliers.Length ? index : DefaultIndex;
        }
    }
}
