using System.Windows.Forms;

namespace JalraNix.IVVaultMenu.Core
{
    // The first-run welcome card: whether it is wanted and when it becomes visible. Shown by itself,
    // it waits a few seconds of playable time before it appears; opened by hand, it shows at once.
    internal sealed class WelcomeFlow
    {
        // The card shows itself only when the popup is enabled, the gate allows it and it has not
        // been shown before.
        public WelcomeFlow(bool welcomeShown, bool gateAllowed) : this(welcomeShown, gateAllowed, MenuVersion.WelcomePopupEnabled)
        {
        }

        /// <summary>
        /// Takes popupEnabled directly instead of from MenuVersion.
        /// </summary>
        public WelcomeFlow(bool welcomeShown, bool gateAllowed, bool popupEnabled)
        {
            _wanted = ShowsByItself(welcomeShown, gateAllowed, popupEnabled);
        }

        public static bool ShowsByItself(bool welcomeShown, bool gateAllowed)
        {
            return ShowsByItself(welcomeShown, gateAllowed, MenuVersion.WelcomePopupEnabled);
        }

        public static bool ShowsByItself(bool welcomeShown, bool gateAllowed, bool popupEnabled)
        {
            return popupEnabled && gateAllowed && !welcomeShown;
        }

        public const int WaitMs = 3000;

        bool _wanted;
        bool _immediate;
        bool _waiting;
        int _since;

        public bool Visible { get; private set; }
        /// <summary>
        /// True from the moment the card is wanted, including the wait before it becomes Visible.
        /// </summary>
        public bool Open => _wanted;
        public bool Manual { get; private set; }

        // Opened by hand: no waiting.
        public void OpenManual()
        {
            _wanted = true;
            _immediate = true;
            Manual = true;
        }

        // Called every frame. True only once the card is meant to be drawn right now.
        public bool Update(bool playable, int now)
        {
            // Losing playability restarts the wait, so the full 3 s count again once play resumes.
            // A manual open keeps _immediate and still shows at once.
            if (!_wanted || !playable)
            {
                Visible = false;
                _waiting = false;
                _immediate = Manual;
                return false;
            }
            // Once visible, the card stays visible until Close or until play stops.
            if (Visible) return true;
            if (_immediate)
            {
                _immediate = false;
                Visible = true;
                return true;
            }
            if (!_waiting)
            {
                _waiting = true;
                _since = now;
            }
            // The unchecked difference survives TickCount wrapping. A wait that started at 10000
            // shows the card at 13000.
            if (unchecked(now - _since) >= WaitMs) Visible = true;
            return Visible;
        }

        // Returns whether the card still has to be remembered as seen.
        public bool Close(bool welcomeShown)
        {
            _wanted = false;
            _immediate = false;
            _waiting = false;
            Visible = false;
            Manual = false;
            // True only when the card was not recorded as shown, so reopening a card already seen
            // asks for no save.
            return !welcomeShown;
        }

        // The keys that close the card.
        public static bool Closes(Keys key)
        {
            // Enter, Escape and Backspace.
            return key == Keys.Return || key == Keys.Escape || key == Keys.Back;
        }
    }
}
