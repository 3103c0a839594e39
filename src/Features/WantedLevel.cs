/*
 * Keeps a wanted level between 0 and 6; Clamp(9) gives 6 and Clamp(-2) gives 0.
 */
using System;

namespace JalraNix.IVVaultMenu.Features
{
    internal static class WantedLevel
    {
        public const int None = 0;
        public const int Max = 6;

        public static int Clamp(int level)
        {
            return Math.Max(None, Math.Min(Max, level));
        }
    }
}
