/*
 * Drives the menu script end to end through a Session, pressing keys, waiting and then reading the
 * screen text, the log and the ini file. The tests cover the build check that keeps the menu off,
 * a menu key read from the ini, reopening on the last page, the sound each menu key plays, the
 * held chord that resets the menu key, and the welcome card on first run. Each test builds its own
 * Session, so a test only sees settings through the ini that its Session starts from.
 */
using System.IO;
using System.Linq;
using GTA;
using Xunit;

namespace IVVaultMenu.Tests
{
    /// <summary>Jobs 1-5: start and build gate, moving through the menu, sounds, key recovery, welcome card.</summary>
    public class StartTests
    {
        [Fact]
        public void UntestedBuildStaysOffAndSaysSo()
        {
            // With an unlisted build the script stays off. It shows one notice, ignores the menu
            // key, never makes a NativeUI menu current and logs which build it expected.
            var session = new Session(build: "1.0.0.1");
            Assert.Contains("IV Vault Menu is off: untested game build", session.Screen);
            session.Press("F5");
            Assert.DoesNotContain("Main menu", session.Screen);
            Assert.Null(NativeUI.Menu.GetCurrentMenu(session.Host.Script));
            Assert.Contains("is not in the tested list (1.2.0.59)", session.Log);
        }

        [Fact]
        public void MenuKeyAndNoticeSeenFromTheIniAreKept()
        {
            // The ini sets F8 and marks the notice as already seen. F5 must therefore do nothing,
            // and the first open must skip the achievement notice.
            var session = new Session("[General]\nMenuKey=F8\nAchievementNoticeShown=True\n");
            session.Press("F5");
            Assert.DoesNotContain("Main menu", session.Screen);
            session.Press("F8");
            string screen = session.Screen;
            Assert.Contains("Main menu", screen);
            Assert.DoesNotContain("Cheats can affect achievements.", screen);
            // The log line shows that the key from the ini was used when the menu was built.
            Assert.Contains("Menu built (F8 to open", session.Log);
        }

        [Fact]
        public void MenuKeyReopensTheLastPageWithBannerIconsAndNoticeOnce()
        {
            var session = new Session();
            GTA.Graphics frame = null;
            // Keeps the last Graphics handed to the per-frame draw handler, so the text boxes of
            // the drawn rows can be measured after each step.
            session.Host.Script.PerFrameDrawing += (sender, e) => frame = e.Graphics;
            session.Press("F5");
            string screen = session.Screen;
            Assert.Contains("IV Vault Menu\nby JalraNix\nMain menu", screen);
            Assert.Contains("Cheats can affect achievements.", screen);
            // The notice appears only on the first open, because that open writes the flag back to
            // the ini.
            Assert.Contains("AchievementNoticeShown=True", File.ReadAllText(Session.IniPath));
            // The icon takes the left of a main row, so its title starts further right than a plain row's.
            float mainLeft = frame.Texts.First(t => t.Text == "Player").Box.X;
            session.Choose("Player");
            // The wait lets at least one frame draw the Player page, so that frame holds its rows.
            session.Run("wait 150");
            float plainLeft = frame.Texts.First(t => t.Text == "Health").Box.X;
            // The icon must push the title more than 20 units further right than a plain row's
            // title.
            Assert.True(mainLeft > plainLeft + 20, mainLeft + " vs " + plainLeft);

            session.Choose("Health");
            session.Run("wait 150");
            // This press closes the menu while the Health page is open, so neither the banner nor
            // the page's rows remain on screen.
            session.Press("F5");
            screen = session.Screen;
            Assert.DoesNotContain("by JalraNix", screen);
            Assert.DoesNotContain("God mode", screen);
            // Opening again lands on Health with its counter "1 / 4". Back then returns to Player
            // with Health as row 1 of 5.
            session.Press("F5");
            Assert.Contains("Health\n1 / 4\nGod mode", session.Screen);
            session.Press("Back");
            Assert.Contains("Player\n1 / 5\nHealth", session.Screen);
        }

        [Fact]
        public void EachMenuKeyPlaysItsFrontendCue()
        {
            var session = new Session();
            // Opening with F5 adds no cue of its own. The waits let each page settle before the
            // next presses.
            session.Press("F5", "Down", "Enter");
            session.Run("wait 60");
            session.Press("Enter", "Enter", "Enter", "Back");
            session.Run("wait 60");
            session.Press("Back", "Back");
            // The list is compared exactly and in order, so an extra, missing or reordered cue
            // fails the test.
            Assert.Equal(new[]
            {
                "FRONTEND_MENU_HIGHLIGHT_DOWN_UP", "FRONTEND_MENU_SELECT", "FRONTEND_MENU_SELECT",
                "FRONTEND_MENU_TOGGLE_ON", "FRONTEND_MENU_TOGGLE_OFF", "FRONTEND_MENU_BACK", "FRONTEND_MENU_BACK",
            }, Audio.Played);
        }

        [Fact]
        public void HoldingCtrlShiftF5SetsTheMenuKeyBackToF5()
        {
            var session = new Session("[General]\nMenuKey=F8\n");
            // F8 is the saved key here. Holding the chord for 2300 ms opens the main menu with a
            // reset toast and rewrites the ini.
            session.Run("hold Ctrl+Shift+F5 2300");
            string screen = session.Screen;
            Assert.Contains("Main menu", screen);
            Assert.Contains("Menu key reset to F5", screen);
            Assert.Contains("MenuKey=F5", File.ReadAllText(Session.IniPath));
            // F5 is the menu key again, so this press closes the open menu.
            session.Press("F5");
            Assert.DoesNotContain("Main menu", session.Screen);
        }

        [Fact]
        public void WelcomeCardShowsOnFirstRunHoldsKeysAndComesBackFromSettings()
        {
            // With no ini the script treats the start as a first run. The card is still absent at
            // 1200 ms and present by 3600 ms.
            var session = new Session(ini: null);
            session.Run("wait 1200");
            Assert.DoesNotContain("Loaded and ready to go.", session.Screen);
            session.Run("wait 2400");
            Assert.Contains("Loaded and ready to go.", session.Screen);
            // While the card is up, it takes control from the player and swallows the menu key.
            Assert.False(Game.LocalPlayer.CanControlCharacter);
            session.Press("F5");
            Assert.DoesNotContain("Main menu", session.Screen);

            // Enter dismisses the card, gives control back and stores WelcomeShown=True, so the
            // card does not open by itself on a later start.
            session.Press("Enter");
            session.Run("wait 150");
            Assert.DoesNotContain("Loaded and ready to go.", session.Screen);
            Assert.True(Game.LocalPlayer.CanControlCharacter);
            Assert.Contains("WelcomeShown=True", File.ReadAllText(Session.IniPath));

            // The Settings row shows the card again. Escape closes only the card and leaves the
            // Settings page open under it.
            session.Open("Settings", "Show welcome message");
            session.Run("wait 150");
            Assert.Contains("Loaded and ready to go.", session.Screen);
            session.Press("Escape");
            session.Run("wait 150");
            string screen = session.Screen;
            Assert.DoesNotContain("Loaded and ready to go.", screen);
            Assert.Contains("Settings\n", screen);
        }
    }
}
