/*
 * Drives the whole menu through Session, which starts from ini text, takes key presses and menu
 * paths, shows the on-screen text, and saves to Session.IniPath. Each test checks both what the
 * screen says and what was written to the file. Starting a second Session from the saved ini
 * stands for the next game start. Language tests write files into the lang folder under
 * Session.Folder and delete them in finally, so a failing test doesn't leave a file that changes
 * later runs.
 */
using System.IO;
using GTA;
using Xunit;

namespace IVVaultMenu.Tests
{
    /// <summary>Jobs 6 and 7: settings and favorites.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Read fresh on each use, so every assertion sees the latest save.
        /// </summary>
        private static string Ini { get { return File.ReadAllText(Session.IniPath); } }

        private static string LangFolder { get { return Path.Combine(Session.Folder, "scripts", "IVVaultMenu", "lang"); } }

        [Fact]
        public void MenuKeyChoiceIsSavedAndAClashIsRefused()
        {
            // SpeedBoostKey=Up is refused at load because Up navigates the menu, and the message
            // says so.
            var session = new Session("[General]\nFavoritesKey=F7\nSpeedBoostKey=Up\n");
            Assert.Contains("Up navigates the menu, so it can't be used. Back to Left Shift.", session.Screen);
            session.Open("Settings");
            session.Select("Menu key");
            // Each step through the key choices is saved at once.
            session.Press("Right");
            Assert.Contains("Menu key: F6", session.Screen);
            Assert.Contains("MenuKey=F6", Ini);
            session.Press("Right");
            string screen = session.Screen;
            // F7 belongs to FavoritesKey, so the step is refused; the row and the ini keep F6.
            Assert.Contains("F7 is already used by another key setting", screen);
            Assert.Contains("Menu key\nF6", screen);
            Assert.Contains("MenuKey=F6", Ini);
            session.Press("F6");
            // The new menu key takes effect at once: F6 closes the menu.
            Assert.DoesNotContain("Settings", session.Screen);
        }

        [Fact]
        public void RememberedTogglesAreRestoredAtTheNextStart()
        {
            var session = new Session();
            // The rows after Settings are each chosen in turn, switching Remember toggles on and
            // the marker off.
            session.Open("Settings", "Remember toggles", "Show spawn marker");
            Assert.Contains("RememberToggles=True", Ini);
            Assert.Contains("SpawnMarker=False", Ini);
            session.Press("Back");
            session.Choose("Player");
            session.Choose("Health");
            session.Choose("God mode");
            Assert.Contains("GodMode=True", Ini);

            // A new Session built from the saved ini restarts with the toggles kept.
            session = new Session(Ini);
            // God mode is back on the player.
            Assert.True(Game.LocalPlayer.Character.Invincible);
            Assert.Contains("IV Vault Menu: toggles restored", session.Screen);
            session.Open("Player", "Health");
            Assert.Contains("God mode\nOn", session.Screen);
        }

        [Fact]
        public void LanguageIsChosenFromTheBuiltInsAndTheLangFiles()
        {
            Directory.CreateDirectory(LangFolder);
            string file = Path.Combine(LangFolder, "de.ini");
            File.WriteAllText(file, "[meta]\nname = Deutsch\n[strings]\nsection.settings = Einstellungen\nsettings.language = Sprache\n");
            try
            {
                var session = new Session();
                session.Open("Settings");
                session.Select("Language");
                session.Press("Right");
                // One step right switches the menu to built-in French and saves the choice.
                Assert.Contains("Réglages\n", session.Screen);
                Assert.Contains("Language=fr", Ini);
                // Two more steps reach the language read from de.ini, named by its meta section.
                session.Press("Right", "Right");
                string screen = session.Screen;
                Assert.Contains("Einstellungen\n", screen);
                Assert.Contains("Sprache\nDeutsch", screen);
                Assert.Contains("Language=de", Ini);

                // The file gone, the menu falls back to English and says so, keeping the choice.
                File.Delete(file);
                session.Press("Back");
                // The waits give the menu time to reload before it is reopened.
                session.Run("wait 150");
                session.Press("Enter");
                session.Run("wait 150");
                // A missing file falls back to English with a message.
                Assert.Contains("lang\\de.ini is missing. The menu is in English.", session.Screen);
                Assert.Contains("Settings\n", session.Screen);
                // The saved choice stays de, so the language returns once the file is back.
                Assert.Contains("Language=de", Ini);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CommunityOverridesReplaceBuiltInTextsOnlyWhenOn()
        {
            Directory.CreateDirectory(LangFolder);
            string file = Path.Combine(LangFolder, "fr.ini");
            // Overrides a single key of a built-in language.
            File.WriteAllText(file, "[strings]\nsection.player = Joueuse\n");
            try
            {
                var session = new Session("[General]\nLanguage=fr\n");
                session.Press("F5");
                // With overrides off, the built-in French text shows.
                Assert.Contains("Joueur\n", session.Screen);
                session.Choose("Réglages");
                session.Choose("Traductions de la communauté");
                Assert.Contains("UseCommunityOverrides=True", Ini);
                session.Press("Back");
                // With overrides on, the file's text replaces it.
                Assert.Contains("Joueuse\n", session.Screen);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FavoritesKeyPinsARowThatTheFavoritesPageWorks()
        {
            var session = new Session();
            session.Open("Player", "Health");
            session.Select("God mode");
            // F pins the highlighted row, marks it with "*" and saves its id.
            session.Press("F");
            Assert.Contains("* God mode", session.Screen);
            Assert.Contains("Favorites=player.god", Ini);
            session.Press("Back", "Back", "Up", "Enter");
            // The Favorites page lists the pinned row with its current state.
            Assert.Contains("Favorites\n1 / 1\nGod mode\nOff", session.Screen);
            session.Press("Enter");
            // Enter on a favorite works the real toggle.
            Assert.True(Game.LocalPlayer.Character.Invincible);
            session.Press("F");
            Assert.Contains("No favorites yet", session.Screen);
            // Unpinning the last favorite saves an empty list, not a missing key.
            Assert.Contains("Favorites=\r\n", Ini);
        }
    }
}
