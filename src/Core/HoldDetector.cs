namespace JalraNix.IVVaultMenu.Core
{
    /// <summary>
    /// Detects a sustained hold of a button, counted from when the hold began so the hardware's own repeat
    /// delay never stands in for the mod's: firing is once per hold, and releasing re-arms it. The threshold
    /// is passed in rather than fixed so each gesture can choose its own.
    /// </summary>
    internal sealed class HoldDetector
    {
        private readonly int _holdMs;
        private bool _holding;
        private bool _fired;
        private int _since;

        public HoldDetector(int holdMs)
        {
            _holdMs = holdMs;
        }

        /// <summary>True exactly once per hold, on the first frame the button has been down for the threshold.</summary>
        public bool Update(bool held, int now)
        {
            // Any release clears both flags, so the next press starts a fresh hold.
            if (!held)
            {
                _holding = false;
                _fired = false;
                return false;
            }

            if (!_holding)
            {
                _holding = true;
                _since = now;
            }

            // With a 500 ms threshold and a press at 1000, the first update at or after 1500
            // fires, and later updates return false until release.
            if (_fired || now - _since < _holdMs) return false;

            _fired = true;
            return true;
        }
    }
}
