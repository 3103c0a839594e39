namespace JalraNix.IVVaultMenu.Core
{
    /// <summary>
    /// The double-acknowledge step behind any action that cannot be undone: the first press arms, a second within
    /// <see cref="WindowMs"/> acts. A press outside the window re-arms instead of acting, and <see cref="Reset"/>
    /// drops arming without acting.
    /// </summary>
    internal sealed class ConfirmStep
    {
        /// <summary>Long enough to read the row's help and react, short enough that a forgotten prompt cannot still be live later.</summary>
        public const int WindowMs = 3000;

        private int _armedAt;
        private bool _armed;

        /// <summary>True exactly when the action should run.</summary>
        public bool Press(int now)
        {
            // The window is inclusive: armed at 1000, a press at 4000 acts and one at 4001
            // re-arms.
            if (_armed && now - _armedAt <= WindowMs)
            {
                // Disarming after acting means a third press arms again rather than acting twice.
                _armed = false;
                return true;
            }
            _armed = true;
            _armedAt = now;
            return false;
        }

        public void Reset()
        {
            _armed = false;
        }
    }
}
