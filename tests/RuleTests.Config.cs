/*
 * Tests the settings file against real files in a scratch folder. LoadFrom points the static
 * MenuSettings.Folder there, deletes any earlier file and optionally writes a raw INI, so each
 * test starts from a known file. Load repairs bad values and writes the file back, and Save and
 * Load round-trip the settings. An old IVOverride.ini is removed only once its settings have
 * reached the new file. Key names, favorites and favorite actions are checked as direct calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Menus;
using Xunit;

namespace IVVaultMenu.Tests
{
    /// <summary>The rules under jobs 6 and 7: the settings file, key names, the favorites list.</summary>
    public class ConfigRuleTests
    {
        private static MenuSettings LoadFrom(string ini)
        {
            MenuSettings.Folder = Path.Combine(Session.Folder, "rules");
            Directory.CreateDirectory(MenuSettings.Folder);
            File.Delete(MenuSettings.FilePath);
            if (ini != null)
                File.WriteAllText(MenuSettings.FilePath, ini);
            return MenuSettings.Load();
        }

        [Fact]
        public void SettingsComeBackAsSavedAndTogglesOnlyWhenRemembered()
        {
            MenuSettings settings = LoadFrom(null);
            Assert.False(settings.WelcomeShown);
            settings = new MenuSettings
            {
                MenuKey = Keys.PageDown, FavoritesKey = Keys.Home, Language = "pt-BR", SetMoneyMode = true, SpawnMarker = false,
                LastCustomAmount = 2500, RunSpeed = 2, BoatSearchMeters = 12.5f, RememberToggles = true, GodMode = true,
                FreezeWanted = true, FrozenWantedLevel = 3, TrafficDensity = 0,
            };
            settings.Favorites.AddRange(new[] { "player.god", "police.never" });
            settings.Save();

            MenuSettings back = MenuSettings.Load();
            Assert.Equal(new[] { Keys.PageDown, Keys.Home }, new[] { back.MenuKey, back.FavoritesKey });
            Assert.Equal("pt-BR", back.Language);
            Assert.True(back.SetMoneyMode && !back.SpawnMarker && back.RememberToggles && back.GodMode);
            Assert.Equal(new[] { 2500, 2, 3, 0 }, new[] { back.LastCustomAmount, back.RunSpeed, back.FrozenWantedLevel, back.TrafficDensity });
            Assert.Equal(12.5f, back.BoatSearchMeters);
            Assert.Equal(new[] { "player.god", "police.never" }, back.Favorites);

            // With RememberToggles off, the toggles come back at their defaults: god mode and
            // frozen wanted off, level 0, traffic 2. Plain settings such as MenuKey still survive.
            back.RememberToggles = false;
            back.Save();
            back = MenuSettings.Load();
            Assert.False(back.GodMode || back.FreezeWanted);
            Assert.Equal(new[] { 0, 2 }, new[] { back.FrozenWantedLevel, back.TrafficDensity });
            Assert.Equal(Keys.PageDown, back.MenuKey);
        }

        [Fact]
        public void BadValuesAreRepairedAndTheFileIsRewritten()
        {
            // Each bad value is replaced: the unknown language by en, RunSpeed 7 by 1,
            // TeleportTimeoutMs 100 by 500, BoatSearchMeters 1 by 5, TimeSpeed 5 by 1,
            // FrozenWantedLevel 9 by 6 and TrafficDensity -4 by 2. Favorites are trimmed and lose
            // the blank, the repeat and the retired vehicles.burst.
            MenuSettings settings = LoadFrom("[General]\nLanguage=klingon\nRunSpeed=7\nTeleportTimeoutMs=100\nBoatSearchMeters=1\n"
                + "Favorites= player.god ,vehicles.burst,player.god,,police.never\n"
                + "[Toggles]\nTimeSpeed=5\nFrozenWantedLevel=9\nTrafficDensity=-4\n");
            Assert.Equal("en", settings.Language);
            Assert.Equal(1, settings.RunSpeed);
            Assert.Equal(500, settings.TeleportTimeoutMs);
            Assert.Equal(5f, settings.BoatSearchMeters);
            Assert.Equal(new[] { "player.god", "police.never" }, settings.Favorites);
            Assert.Equal(1, settings.TimeSpeed);
            Assert.Equal(6, settings.FrozenWantedLevel);
            Assert.Equal(2, settings.TrafficDensity);
            Assert.True(settings.WelcomeShown);
            // The rewrite adds settings the file never had, such as the default MenuKey=F5, and
            // drops the retired favorite.
            string rewritten = File.ReadAllText(MenuSettings.FilePath);
            Assert.Contains("MenuKey=F5", rewritten);
            Assert.DoesNotContain("vehicles.burst", rewritten);

            // Sixteen favorites are cut to fifteen.
            settings = LoadFrom("[General]\nFavorites=" + string.Join(",", Enumerable.Range(1, 16).Select(n => "row" + n)) + "\n");
            Assert.Equal(15, settings.Favorites.Count);
        }

        [Fact]
        public void TheOldFileGoesOnlyOnceItsSettingsStandInTheNewOne()
        {
            LoadFrom(null);
            string legacy = Path.Combine(MenuSettings.Folder, "IVOverride.ini");
            File.WriteAllText(legacy, "[General]\nMenuKey=F8\n");
            // A save that fails (its temporary file cannot be written) keeps the old file.
            string blocker = MenuSettings.FilePath + ".tmp";
            Directory.CreateDirectory(blocker);
            // Even with that save failing, Load still returns F8 from the old file.
            Assert.Equal(Keys.F8, MenuSettings.Load().MenuKey);
            Assert.True(File.Exists(legacy));
            // An old file that cannot be read is neither replaced by defaults nor removed.
            Directory.Delete(blocker);
            // Opened with FileShare.None, the old file cannot be read, so Load falls back to F5
            // and writes no new file.
            using (new FileStream(legacy, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Equal(Keys.F5, MenuSettings.Load().MenuKey);
            Assert.False(File.Exists(MenuSettings.FilePath));
            Assert.True(File.Exists(legacy));

            // Once the old file is free, Load takes F8 from it, writes F8 to the new file and only
            // then deletes the old one.
            Assert.Equal(Keys.F8, MenuSettings.Load().MenuKey);
            Assert.False(File.Exists(legacy));
            Assert.Contains("MenuKey=F8", File.ReadAllText(MenuSettings.FilePath));
        }

        /// <summary>
        /// Rows give the menu, boost and favorites text, then the keys expected back. A key already
        /// taken by the menu key falls back: F8 for boost, F6 for favorites. Left Shift is not kept
        /// as the menu key. Blanks, Up, Esc, Shift, 13 and nonsense fall back to F5, left Shift and
        /// F.
        /// </summary>
        [Theory]
        [InlineData("F8", "F8", "", Keys.F8, Keys.LShiftKey, Keys.F)]
        [InlineData("Left Shift", "Left Shift", "", Keys.F5, Keys.LShiftKey, Keys.F)]
        [InlineData("F6", "Left Shift", "F6", Keys.F6, Keys.LShiftKey, Keys.F)]
        [InlineData("Up", "Right Ctrl", "G", Keys.F5, Keys.RControlKey, Keys.G)]
        [InlineData("nonsense", "", "Delete", Keys.F5, Keys.LShiftKey, Keys.Delete)]
        [InlineData("13", "Shift", "Esc", Keys.F5, Keys.LShiftKey, Keys.F)]
        public void KeysThatCannotServeGoBackToTheirDefaults(string menu, string boost, string favorites, Keys menuKey, Keys boostKey, Keys favoritesKey)
        {
            MenuSettings settings = LoadFrom("[General]\nMenuKey=" + menu + "\nSpeedBoostKey=" + boost + "\nFavoritesKey=" + favorites + "\n");
            Assert.Equal(new[] { menuKey, boostKey, favoritesKey }, new[] { settings.MenuKey, settings.SpeedBoostKey, settings.FavoritesKey });
            // A navigation key is refused with a note naming it and its replacement.
            Assert.Equal(menu == "Up" || favorites == "Esc", settings.RefusedKeys.Count > 0);
        }

        [Fact]
        public void IniFileReadsWholeLineCommentsSectionsAndRepeatedKeys()
        {
            string path = Path.Combine(Session.Folder, "rules", "sample.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "; note\nTop=1\n[General]\nname = a=b ; c\nNAME=second\nnoequals\n=x\n[Other]\nRatio=1.5\nFlag=yes\n");
            // Keys before any section are read under the empty section name, and section and key
            // names match in any case. The later NAME line overrides name. GetInt gives its
            // default for 1.5.
            IniFile ini = IniFile.Read(path);
            Assert.Equal("1", ini.Get("", "Top"));
            Assert.Equal("second", ini.Get("general", "Name"));
            Assert.Equal(1.5f, ini.GetFloat("Other", "Ratio", 0f));
            Assert.True(ini.GetBool("Other", "Flag", true));
            Assert.Equal(7, ini.GetInt("Other", "Ratio", 7));
            Assert.Null(ini.Get("Missing", "Top"));

            // A float set and saved reads back at four decimals, 1.23456 as 1.2346, and the save
            // leaves no .tmp file behind.
            ini.Set("Other", "Ratio", 1.23456f);
            ini.Save(path, "header");
            IniFile back = IniFile.Read(path);
            Assert.Equal("1.2346", back.Get("Other", "Ratio"));
            Assert.Equal("second", back.Get("General", "name"));
            Assert.False(File.Exists(path + ".tmp"));
        }

        [Fact]
        public void KeyNamesReadBackAndOnlySingleKeysParse()
        {
            // Every offered key, plus a few modifiers and Back and Escape, must read back
            // unchanged through Name and TryParse. Bare modifier names, numbers, signed names,
            // combinations, mouse buttons, None and unknown words are refused.
            foreach (Keys key in KeyBindings.MenuChoices.Concat(KeyBindings.FavoritesChoices)
                .Concat(new[] { Keys.LShiftKey, Keys.RControlKey, Keys.LMenu, Keys.Back, Keys.Escape }))
            {
                Keys parsed;
                Assert.True(KeyBindings.TryParse(KeyBindings.Name(key), out parsed), key.ToString());
                Assert.Equal(key, parsed);
            }
            Keys none;
            foreach (string bad in new[] { "", "Shift", "Control", "13", "-F5", "A,B", "LButton", "None", "Banana" })
                Assert.False(KeyBindings.TryParse(bad, out none), bad);

            // For F5, ChoicesFor hands back the shared MenuChoices array itself. For A, which that
            // array does not hold, it returns a longer array with A added last.
            Assert.Same(KeyBindings.MenuChoices, KeyBindings.ChoicesFor(Keys.F5));
            Keys[] withOwn = KeyBindings.ChoicesFor(Keys.A);
            Assert.Equal(Keys.A, withOwn.Last());
            Assert.Equal(KeyBindings.MenuChoices.Length + 1, withOwn.Length);
        }

        [Fact]
        public void FavoritesHoldFifteenAndCanStillBeRemovedWhenFull()
        {
            // Toggle returns true only when it adds. full is set only when fifteen are held and
            // the id is new, so removing row3 from a full list still works and leaves fourteen.
            var favorites = new List<string>();
            bool full;
            Assert.True(FavoriteList.Toggle(favorites, "player.god", out full));
            Assert.False(FavoriteList.Toggle(favorites, "player.god", out full) || full);
            Assert.Empty(favorites);

            favorites.AddRange(Enumerable.Range(1, 15).Select(i => "row" + i));
            Assert.False(FavoriteList.Toggle(favorites, "player.god", out full));
            Assert.True(full);
            Assert.Equal(15, favorites.Count);
            Assert.False(FavoriteList.Toggle(favorites, "row3", out full) || full);
            Assert.Equal(14, favorites.Count);

            // IsRetired matches exact case only and treats null as not retired.
            Assert.True(FavoriteList.IsRetired("vehicles.burst"));
            Assert.False(FavoriteList.IsRetired("Vehicles.Burst"));
            Assert.False(FavoriteList.IsRetired(null));
        }

        // kind: 1 button, 2 checkbox, 3 list, 4 slider; action: 0 none, 1 toggle, 2 open menu, 3 press, 4 list, 5 spawn.
        [Theory]
        [InlineData(3, false, true, true, 5)]
        [InlineData(1, false, false, true, 0)]
        [InlineData(2, false, false, false, 1)]
        [InlineData(3, false, false, false, 4)]
        [InlineData(1, true, false, false, 2)]
        [InlineData(1, false, false, false, 3)]
        [InlineData(4, false, false, false, 0)]
        public void EachRowKindMakesItsKindOfFavorite(int kind, bool opensMenu, bool spawns, bool onlyInOwnMenu, int action)
        {
            // Spawning wins over a list row that only works in its own menu, while such a button
            // gets no favorite, and a slider never gets one.
            Assert.Equal((FavoriteAction)action, FavoriteRules.Resolve((MenuItemKind)kind, opensMenu, spawns, onlyInOwnMenu));
        }
    }
}
