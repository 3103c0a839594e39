namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// The decisions behind never-wanted, free of engine calls. PoliceFeatures
    /// calls these.
    /// </summary>
    internal static class NeverWantedRules
    {
        /// <summary>
        /// How often the maximum, the multiplier and police ignore are written
        /// again while Never wanted is on.
        /// </summary>
        public const int ReassertMs = 1000;

        /// <summary>Whether the next reassert is due.</summary>
        public static bool ReassertDue(int now, int lastReassert)
        {
            // Subtraction wraps correctly when TickCount rolls over: lastReassert = int.MaxValue -
            // 500 and now = int.MinValue + 499 give 1000.
            return now - lastReassert >= ReassertMs;
        }

        /// <summary>A level above zero is what Never wanted withdraws.</summary>
        public static bool ShouldClear(int level)
        {
            return level > 0;
        }

        /// <summary>Turning Never wanted off releases police ignore only when its own toggle is off.</summary>
        public static bool ReleasesPoliceIgnore(bool policeIgnoreToggle)
        {
            // If the player's own Police ignore toggle is on, it keeps police ignore set.
            return !policeIgnoreToggle;
        }
    }
}
