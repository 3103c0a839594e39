/*
 * Shows a first-run panel over the game, or one opened from Settings, and holds the player still
 * while it is up. Each tick `Update` asks `WelcomeFlow` whether the panel may show, using the
 * reason from `Blocked`. It freezes control and the pause menu when the panel appears and gives
 * both back when the panel is hidden. `HandleKey` closes the panel and starts a wait for the close
 * key to be released. The next `Update` calls finish that close and reopen any menu that was
 * hidden for it. `Draw` paints the layout that was built at the moment the panel appeared. An
 * environment variable records a freeze, so that a later script instance can undo it through
 * `ReleaseOrphan`.
 */
using System;
using System.Drawing;
using System.IO;
using GTA;
using GTA.Native;
using NativeUI;
using Font = GTA.Font;
using Graphics = GTA.Graphics;
using Keys = System.Windows.Forms.Keys;
using Rectangle = System.Drawing.Rectangle;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    /// The first-run popup. Shows once the game is in a controllable state,
    /// freezes the player's control while visible and remembers once it
    /// has been closed.
    /// </summary>
    internal sealed class WelcomePopup
    {
        /// <summary>
        /// Set to "1" only while this instance has taken control away. An environment variable
        /// lives as long as the process, so it outlasts this script instance.
        /// </summary>
        private const string FrozenVariable = "IVVAULT_WELCOME_FROZEN";
        /// <summary>
        /// Caps the release wait, so a key that still reads as held never keeps control frozen for
        /// longer than two seconds.
        /// </summary>
        private const int MaxReleaseWaitMs = 2000;
        private const float PanelWidth = WelcomeLayout.Width;
        private const float AccentHeight = WelcomeLayout.TopBar;
        private const TextAlignment LeftMiddle = TextAlignment.Left | TextAlignment.VerticalCenter | TextAlignment.SingleLine;
        private const TextAlignment CenterMiddle = TextAlignment.Center | TextAlignment.VerticalCenter | TextAlignment.SingleLine;

        private readonly Script _script;
        private readonly MenuSettings _settings;
        private readonly BuildGateResult _gate;
        private readonly Action<Menu> _reopen;
        private readonly WelcomeFlow _flow;
        private readonly Texture _logo;
        private readonly Texture _logoLarge;

        /// <summary>
        /// Rebuilt each time the panel turns visible, and read by `Draw` until the next build.
        /// </summary>
        private WelcomeLayout _layout;
        /// <summary>
        /// True only when this instance itself switched control off. Because of this, `Unfreeze`
        /// never grants control that was already off before the panel showed.
        /// </summary>
        private bool _froze;
        private bool _pauseDisabled;
        private bool _openRequested;
        private Menu _returnTo;
        /// <summary>
        /// Not `Keys.None` from a close until that key goes up or the wait runs out. While it is
        /// set, `HoldsKeys` stays true.
        /// </summary>
        private Keys _releaseKey = Keys.None;
        private int _releaseSince;
        /// <summary>
        /// The reason returned by the last `Blocked` call. It keeps the "waiting" log to one line
        /// for each change of reason.
        /// </summary>
        private string _blockedFor;
        /// <summary>
        /// Once a draw throws, the panel is never drawn again by this instance, but it still holds
        /// control until it is closed.
        /// </summary>
        private bool _drawFailed;

        public WelcomePopup(Script script, MenuSettings settings, BuildGateResult gate,
                            string assets, Action<Menu> reopen)
        {
            _script = script;
            _settings = settings;
            _gate = gate;
            _reopen = reopen;
            // Whether the panel opens by itself depends on the saved shown-flag and on the build
            // gate, and `_flow.Open` reports the outcome.
            _flow = new WelcomeFlow(settings.WelcomeShown, gate.Allowed);
            _logo = Banner.LoadTexture(Path.Combine(assets, "menu-logo.png"));
            _logoLarge = Banner.LoadTexture(Path.Combine(assets, "menu-logo@2x.png"));
            if (_flow.Open) Log.Write("Welcome: first run, shows once the game is playable");
            else if (!MenuVersion.WelcomePopupEnabled && !settings.WelcomeShown)
                Log.Write("Welcome: turned off in this build (Settings still opens it)");
        }

        /// <summary>
        /// True while the popup owns the keyboard: showing, or still
        /// releasing its own close key.
        /// </summary>
        public bool HoldsKeys => _flow.Visible || _releaseKey != Keys.None;

        /// <summary>
        /// The Settings entry. Acts on the next Update.
        /// </summary>
        public void RequestOpen() => _openRequested = true;

        /// <summary>Gives back control left frozen by a previous script instance.</summary>
        public static void ReleaseOrphan()
        {
            try
            {
                // Null means no earlier instance left the player frozen. Setting the variable to
                // null then deletes it, so a second call returns at once.
                if (Environment.GetEnvironmentVariable(FrozenVariable) == null) return;
                Environment.SetEnvironmentVariable(FrozenVariable, null);
                var player = Game.LocalPlayer;
                if (player != null) player.CanControlCharacter = true;
                // The pause menu is enabled again whether or not a player was found.
                Natives.SetPauseMenuDisabled(false);
                Log.Write("Welcome: control given back after a script restart");
            }
            catch (Exception exception)
            {
                Log.Write("Welcome: control could not be given back: " + exception.Message);
            }
        }

        /// <summary>
        /// Runs every tick. A pending release wait takes precedence over everything else, then a
        /// manual open, then the show/hide decision.
        /// </summary>
        public void Update(Ped me, bool menuOpen, bool entryOpen)
        {
            int now = Environment.TickCount;

            if (_releaseKey != Keys.None)
            {
                // Finishes once the key is up or 2000 ms have passed. Example: a key held for 2500
                // ms finishes at about 2000 ms. Subtracting tick counts stays correct when
                // `Environment.TickCount` wraps.
                if (!(Game.isKeyPressed(_releaseKey) && now - _releaseSince < MaxReleaseWaitMs))
                    FinishClose();
                return;
            }

            if (_openRequested)
            {
                _openRequested = false;
                // The menu that was open is remembered so that `FinishClose` can reopen it after
                // the panel is closed.
                _returnTo = menuOpen ? Menu.GetCurrentMenu(_script) : null;
                if (menuOpen) Menu.Hide();
                // The menu was just hidden for the panel, so `Blocked` must not report "menu open"
                // because of it.
                menuOpen = false;
                _flow.OpenManual();
                Log.Write("Welcome: opened from the menu");
            }

            if (!_flow.Open) return;

            bool wasVisible = _flow.Visible;
            // Control is checked only before showing. Once the panel is visible, the lack of
            // control is the panel's own freeze.
            string blocked = Blocked(me, menuOpen, entryOpen, checkControl: !wasVisible, now: now);
            bool shown = _flow.Update(blocked == null, now);

            // The layout is built when the panel appears, so it uses the current theme, language
            // and menu key.
            if (shown && !wasVisible)
            {
                _layout = BuildLayout();
                Freeze();
                Log.Write("Welcome: shown" + (_flow.Manual ? " (from Settings)" : ""));
            }
            else if (!shown && wasVisible)
            {
                Unfreeze();
                Log.Write("Welcome: hidden for now (" + blocked + "), shows again afterwards");
            }
            else if (!shown && blocked != null && blocked != _blockedFor)
            {
                Log.Write("Welcome: waiting (" + blocked + ")");
            }
            _blockedFor = blocked;
        }

        /// <summary>
        /// Ignores every key unless the panel is visible and the key is one that `WelcomeFlow`
        /// treats as closing.
        /// </summary>
        public void HandleKey(Keys key)
        {
            if (!_flow.Visible || !WelcomeFlow.Closes(key)) return;
            // A true result means the shown-flag must be written, and it is saved right away.
            // Control stays frozen until `Update` sees the key released.
            if (_flow.Close(_settings.WelcomeShown))
            {
                _settings.WelcomeShown = true;
                _settings.Save();
                Log.Write("Welcome: closed with " + KeyBindings.Name(key)
                          + ", WelcomeShown=True written");
            }
            else Log.Write("Welcome: closed with " + KeyBindings.Name(key));
            _releaseKey = key;
            _releaseSince = Environment.TickCount;
        }

        public void Abort()
        {
            // Passing true treats the panel as already shown, so nothing is written. Control is
            // given back at once and no menu is reopened.
            _flow.Close(true);
            _releaseKey = Keys.None;
            _returnTo = null;
            Unfreeze();
        }

        private void FinishClose()
        {
            // The release state is cleared before the menu reopens, so `HoldsKeys` is already
            // false by then.
            _releaseKey = Keys.None;
            Unfreeze();
            Menu menu = _returnTo;
            _returnTo = null;
            if (menu != null) _reopen(menu);
        }

        /// <summary>
        /// Returns the first reason that applies, or null when the panel may show. Example: with
        /// the menu open and the pause menu active, the result is "menu open".
        /// </summary>
        private string Blocked(Ped me, bool menuOpen, bool entryOpen, bool checkControl, int now)
        {
            if (me == null) return "no player";
            if (menuOpen) return "menu open";
            if (entryOpen) return "typing";
            Player player = Game.LocalPlayer;
            if (player == null || !player.isPlaying) return "player not playing";
            if (Probe("IS_PAUSE_MENU_ACTIVE", ref _pauseProbe)) return "pause menu";
            if (Probe("IS_SCREEN_FADED_OUT", ref _fadeProbe)
                || Probe("IS_SCREEN_FADING", ref _fadingProbe)) return "fade";
            if (PhoneCall(now)) return "phone call";
            // Only checked before showing: once shown, the popup froze the
            // control itself.
            if (checkControl && !player.CanControlCharacter) return "no player control";
            return null;
        }

        // A call reported for over 90 seconds proves the probe wrong rather
        // than a call that long; it is then no longer asked.
        private const int MaxPhoneCallMs = 90000;
        private bool _phoneBlocking;
        private int _phoneSince;

        /// <summary>
        /// The first true reading starts a timer, and continuous true readings keep counting from
        /// it. Example: a call first seen at tick 1000 is still blocking at 91000, but at 91001 the
        /// gap is 90001 &gt; 90000, so the check turns off for good.
        /// </summary>
        private bool PhoneCall(int now)
        {
            if (!Probe("IS_MOBILE_PHONE_CALL_ONGOING", ref _phoneProbe))
            {
                // Any false reading resets the timer, so each call is timed from its own start.
                _phoneBlocking = false;
                return false;
            }
            if (!_phoneBlocking)
            {
                _phoneBlocking = true;
                _phoneSince = now;
            }
            else if (now - _phoneSince > MaxPhoneCallMs)
            {
                _phoneProbe = false;
                Log.Write("Welcome: IS_MOBILE_PHONE_CALL_ONGOING said a call lasted over 90 s, no longer checked");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every probe starts out assumed to work, and is switched off after its first exception.
        /// </summary>
        private bool _pauseProbe = true;
        private bool _fadeProbe = true;
        private bool _fadingProbe = true;
        private bool _phoneProbe = true;

        /// <summary>
        /// Returns false when the probe is switched off or its native throws, so a native that is
        /// missing never blocks the panel.
        /// </summary>
        private static bool Probe(string native, ref bool works)
        {
            if (!works) return false;
            try
            {
                return Function.Call<bool>(native);
            }
            catch (Exception exception)
            {
                works = false;
                Log.Write("Welcome: " + native + " unavailable, not checked (" + exception.Message + ")");
                return false;
            }
        }

        private WelcomeLayout BuildLayout()
        {
            FontSet font = Theme.Current;
            // Each text part is fitted to the measured width of its font, and any line that is too
            // wide comes back shortened and listed in `Problems`.
            WelcomeLayout laid = WelcomeLayout.Build(WelcomeText.Current(_gate.Build, KeyBindings.Name(_settings.MenuKey)),
                font.TitleFit.Width, font.ItemFit.Width, font.DescriptionFit.Width, font.SmallFit.Width);
            foreach (string shortened in laid.Problems) Log.Write("Welcome text too long, shortened with …: \"" + shortened + "\"");
            return laid;
        }

        private void Freeze()
        {
            try
            {
                var player = Game.LocalPlayer;
                // Control is taken only if the player has it right now, and only then is the
                // variable set.
                if (player != null && player.CanControlCharacter)
                {
                    player.CanControlCharacter = false;
                    _froze = true;
                    Environment.SetEnvironmentVariable(FrozenVariable, "1");
                }
            }
            catch (Exception exception)
            {
                Log.Write("Welcome: control could not be frozen: " + exception.Message);
            }
            // Sits outside the try, so the pause menu is disabled even when freezing control
            // failed.
            Natives.SetPauseMenuDisabled(true);
            _pauseDisabled = true;
        }

        /// <summary>
        /// Each part is undone only if this instance did it, so a second call does nothing.
        /// </summary>
        private void Unfreeze()
        {
            if (_pauseDisabled)
            {
                Natives.SetPauseMenuDisabled(false);
                _pauseDisabled = false;
            }
            if (!_froze) return;
            _froze = false;
            try
            {
                Environment.SetEnvironmentVariable(FrozenVariable, null);
                var player = Game.LocalPlayer;
                if (player != null) player.CanControlCharacter = true;
            }
            catch (Exception exception)
            {
                Log.Write("Welcome: control could not be given back: " + exception.Message);
            }
        }

        public void Draw(Graphics graphics)
        {
            // Taken into a local so that the null check and the drawing use the same layout.
            WelcomeLayout layout = _layout;
            if (!_flow.Visible || layout == null || _drawFailed) return;
            try
            {
                // The panel is centred and floored to whole pixels. Example: at 1080 lines with a
                // layout height of 501, top = floor(579 / 2) = 289.
                graphics.Scaling = FontScaling.Pixel;
                Size resolution = Game.Resolution;
                float left = (float)System.Math.Floor((resolution.Width - PanelWidth) / 2f);
                float top = (float)System.Math.Floor((resolution.Height - layout.Height) / 2f);
                DrawPanel(graphics, layout, left, top);
            }
            catch (Exception exception)
            {
                _drawFailed = true;
                Log.Write("Welcome could not be drawn: " + exception.Message);
            }
        }

        private void DrawPanel(Graphics graphics, WelcomeLayout layout, float left, float top)
        {
            FontSet font = Theme.Current;
            // The border is a rectangle 1 px larger on every side, painted under the panel. Every
            // layout rectangle is relative to the panel's top-left corner and is shifted there by
            // `Move`.
            graphics.DrawRectangle(new RectangleF(left - 1f, top - 1f, PanelWidth + 2f, layout.Height + 2f), Theme.PanelBorder);
            graphics.DrawRectangle(new RectangleF(left, top, PanelWidth, layout.Height), Theme.Panel);
            graphics.DrawRectangle(new RectangleF(left, top, PanelWidth, AccentHeight), Theme.Amber);

            RectangleF marker = Move(layout.Logo, left, top);
            // The larger logo from 1440 lines up; either one when the other
            // is missing.
            Texture logo = Game.Resolution.Height < Banner.LargeFromHeight ? (_logo ?? _logoLarge) : (_logoLarge ?? _logo);
            // Without either texture, an amber box with "IV" takes the logo's place.
            if (logo != null) { graphics.DrawSprite(logo, new RectangleF(marker.X, marker.Y, marker.Width - 0.998f, marker.Height - 0.998f)); }
            else { graphics.DrawRectangle(marker, Theme.LogoAmber); graphics.DrawText("IV", marker, CenterMiddle, Theme.Panel, font.Title); }
            Text(graphics, layout.Title, left, top, LeftMiddle, Theme.Ivory, font.Title);
            Text(graphics, layout.Subtitle, left, top, LeftMiddle, Theme.Muted, font.Small);

            foreach (WelcomeLine line in layout.Ready) Text(graphics, line, left, top, LeftMiddle, Theme.Ivory, font.Item);
            // `Checks` and `CheckMarks` share indexes. Each tick is two 3 px lines scaled by the
            // mark width. Example: for a width of 20, the lines run from (1.6, 11) to (7.6, 17)
            // and then to (19, 3.6), relative to the mark.
            for (int i = 0; i < layout.Checks.Count; i++)
            {
                RectangleF mark = Move(layout.CheckMarks[i], left, top);
                float w = mark.Width;
                graphics.DrawLine(mark.X + w * 0.08f, mark.Y + w * 0.55f, mark.X + w * 0.38f, mark.Y + w * 0.85f, 3f, Theme.CheckGreen);
                graphics.DrawLine(mark.X + w * 0.38f, mark.Y + w * 0.85f, mark.X + w * 0.95f, mark.Y + w * 0.18f, 3f, Theme.CheckGreen);
                Text(graphics, layout.Checks[i], left, top, LeftMiddle, Theme.Ivory, font.Description);
            }

            graphics.DrawRectangle(Move(layout.KeyBox, left, top), Theme.KeyBox);
            RectangleF cap = Move(layout.KeyCap.Area, left, top);
            Outline(graphics, cap, 2f, Theme.Amber);
            graphics.DrawText(layout.KeyCap.Text, cap, CenterMiddle, Theme.Amber, font.Item);
            foreach (WelcomeLine line in layout.Hint) Text(graphics, line, left, top, LeftMiddle, Theme.Ivory, font.Description);
            foreach (WelcomeLine line in layout.Footer) Text(graphics, line, left, top, LeftMiddle, Theme.Muted, font.Small);

            graphics.DrawRectangle(Move(layout.Button, left, top), Theme.Amber);
            Text(graphics, layout.ButtonLabel, left, top, LeftMiddle, Theme.OnAmber, font.Item);
            RectangleF buttonKeyCap = Move(layout.ButtonKey.Area, left, top);
            Outline(graphics, buttonKeyCap, 1f, Theme.OnAmber);
            graphics.DrawText(layout.ButtonKey.Text, buttonKeyCap, CenterMiddle, Theme.OnAmber, font.Small);
        }

        private static void Text(Graphics graphics, WelcomeLine line, float left, float top, TextAlignment alignment,
                                 Color color, Font font) =>
            graphics.DrawText(line.Text, Move(line.Area, left, top), alignment, color, font);

        /// <summary>
        /// Paints four filled strips of the given width along the inside of each edge, leaving the
        /// middle undrawn.
        /// </summary>
        private static void Outline(Graphics graphics, RectangleF area, float width, Color color)
        {
            graphics.DrawRectangle(new RectangleF(area.X, area.Y, area.Width, width), color);
            graphics.DrawRectangle(new RectangleF(area.X, area.Bottom - width, area.Width, width), color);
            graphics.DrawRectangle(new RectangleF(area.X, area.Y, width, area.Height), color);
            graphics.DrawRectangle(new RectangleF(area.Right - width, area.Y, width, area.Height), color);
        }

        private static RectangleF Move(RectangleF area, float left, float top) =>
            new RectangleF(area.X + left, area.Y + top, area.Width, area.Height);
    }
}
