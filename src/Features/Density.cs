/*
 * Maps four levels of street busyness to density multipliers, from none up to double.
 */
using System;

namespace JalraNix.IVVaultMenu.Features {
    // how busy the streets are
    internal static class Density {
        public const int Normal = 2;

        static readonly float[] Multipliers = { 0f, 0.3f, 1f, 2f };

        public static readonly string[] Keys = { "density.none", "density.low", "density.normal", "density.high" };

        public static float Multiplier(int index) {
            // Out-of-range indexes are pinned to the nearest end here, while Clamp sends them to
            // Normal; Multiplier(9) gives 2.
            return Multipliers[Math.Max(0, Math.Min(index, Multipliers.Length - 1))];
        }

        public static int Clamp(int index) {
            return index >= 0 && index < Multipliers.Length ? index : Normal;
        }
    }
}
