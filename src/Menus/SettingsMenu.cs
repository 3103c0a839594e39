/*
 * Builds the settings menu and keeps its lists in step with the saved settings and the language
 * files. The constructor adds two key lists, several toggles, a language list and a button. Most
 * choice callbacks write the setting, save it, relabel the menu where texts change, and report
 * through a toast. The Show methods move a list's highlight back to what the settings hold, and
 * the key callbacks rely on that after they refuse a clashing key. Refresh reloads changed
 * community language files and falls back to "en" while the chosen language's file is missing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JalraNix.IVVaultMenu.Config;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Features;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    /// Controls: the menu keys, the "Set money" mode switch, and the language selector.
    /// </summary>
    internal sealed class SettingsMenu
    {
        private readonly MenuSettings _settings;
        private readonly Toast _toast;
        private readonly MenuBuilder _ui;
        private readonly LanguageFeatures _languages;
        private readonly Keys[] _menuKeyChoices;
        private readonly NativeUI.Item.List _menuKeyItem;
        private readonly NativeUI.Item.List _favoritesKeyItem;
        private readonly NativeUI.Item.List _languageItem;
        /// <summary>
        /// Set the first time a right-to-left community language is picked, so that notice appears
        /// once per instance of this menu rather than on every pick.
        /// </summary>
        private bool _rtlNoticeShown;

        public readonly NativeUI.Menu Root;

        public SettingsMenu(MenuBuilder ui, MenuSettings settings, Toast toast, MoneyMenu moneyMenu,
            LanguageFeatures languages, WelcomePopup welcome, IDictionary<string, NativeUI.Menu> tabs)
        {
            _settings = settings;
            _toast = toast;
            _ui = ui;
            _languages = languages;
            Root = ui.NewMenu("section.settings");

            // The first groups, each as its own folder
            NativeUI.Menu root = Root;
            // Every name in MainMenuLayout.SettingsFirst must be a key of tabs, or the dictionary
            // indexer throws KeyNotFoundException.
            foreach (string section in MainMenuLayout.SettingsFirst) ui.Section(root, tabs[section], section);

            // The choices for the menu key; a key outside the usual list is logged
            _menuKeyChoices = KeyBindings.ChoicesFor(settings.MenuKey);
            // This is a reference test, not a content test: getting back any array other than the
            // shared KeyBindings.MenuChoices means the saved key wasn't among the usual choices.
            if (!ReferenceEquals(_menuKeyChoices, KeyBindings.MenuChoices))
                Log.Write("MenuKey " + KeyBindings.Name(settings.MenuKey) + " isn't one of the usual choices; added to the list");

            _menuKeyItem = ui.TextList(root, "settings.key", () => Names(_menuKeyChoices), null,
                index =>
                {
                    // A key already bound to favorites or speed boost is refused, so one key never
                    // carries two jobs.
                    Keys key = _menuKeyChoices[MenuBuilder.Clamp(index, _menuKeyChoices.Length)];
                    if (key == settings.FavoritesKey || key == settings.SpeedBoostKey)
                    {
                        toast.Say("toast.key.clash", KeyBindings.Name(key));
                        // Moves the highlight back to the saved key, so the list doesn't keep
                        // showing the refused one.
                        ShowMenuKey();
                        return;
                    }
                    settings.MenuKey = key;
                    settings.Save();
                    toast.Say("toast.key", KeyBindings.Name(settings.MenuKey));
                    Log.Write("Menu key set to " + KeyBindings.Name(settings.MenuKey));
                }, null);
            ShowMenuKey();
            // The fallback text is produced by a delegate, so it reads the saved menu key each
            // time it runs rather than once here.
            VaultList.SetFallback(_menuKeyItem, () => KeyBindings.Name(settings.MenuKey));

            // Each key steps over the other, so a key can never put two jobs on one key.
            _favoritesKeyItem = ui.TextList(root, "settings.favkey", () => Names(KeyBindings.FavoritesChoices), null,
                index =>
                {
                    // Uses the fixed FavoritesChoices array, unlike the menu key, whose list can
                    // hold an extra key.
                    Keys key = KeyBindings.FavoritesChoices[MenuBuilder.Clamp(index, KeyBindings.FavoritesChoices.Length)];
                    if (key == settings.MenuKey || key == settings.SpeedBoostKey)
                    {
                        toast.Say("toast.key.clash", KeyBindings.Name(key));
                        ShowFavoritesKey();
                        return;
                    }
                    settings.FavoritesKey = key;
                    settings.Save();
                    // Unlike a menu key change, a new favorites key is followed by relabelling
                    // every item.
                    ui.RelabelAll();
                    toast.Say("toast.favkey", KeyBindings.Name(key));
                    Log.Write("Favorites key set to " + KeyBindings.Name(key));
                }, null);
            ShowFavoritesKey();
            VaultList.SetFallback(_favoritesKeyItem, () => KeyBindings.Name(settings.FavoritesKey));

            // "Save my choices between sessions"
            ui.SettingToggle(root, "settings.remember", settings.RememberToggles,
                on => settings.RememberToggles = on,
                on => toast.Say(on ? "toast.remember.on" : "toast.remember.off"));

            // Setting money straight to a value, instead of adding to what's there
            ui.SettingToggle(root, "settings.setmoney", settings.SetMoneyMode,
                on => settings.SetMoneyMode = on,
                on =>
                {
                    moneyMenu.ShowCustomLabel(); // its label changes between the two modes
                    toast.Say(on ? "toast.setmoney.on" : "toast.setmoney.off");
                    Log.Write("Set money to " + (on ? "on" : "off"));
                });

            // The marker for where a new vehicle appears
            ui.SettingToggle(root, "settings.marker", settings.SpawnMarker,
                on => settings.SpawnMarker = on,
                on => Log.Write("Spawn marker " + (on ? "on" : "off")));

            // The language, each listed under its own label
            _languageItem = ui.TextList(root, "settings.language", LanguageLabels, null,
                index =>
                {
                    List<string> codes = Strings.Codes;
                    // Strings.Codes is the list LanguageLabels builds from, in the same order, so
                    // a row index maps straight to its code.
                    SetLanguage(codes[MenuBuilder.Clamp(index, codes.Count)]);
                }, null);
            ShowLanguage();
            VaultList.UseWindowsFontValues(_languageItem);

            // Community overrides of the bundled texts
            ui.SettingToggle(root, "settings.overrides", settings.UseCommunityOverrides,
                on => settings.UseCommunityOverrides = on,
                on =>
                {
                    // Switched before RelabelAll so the rebuilt labels already use the new texts.
                    Strings.UseOverrides = on;
                    ui.RelabelAll();
                    toast.Say(on ? "toast.overrides.on" : "toast.overrides.off");
                    Log.Write("Community overrides " + (on ? "on" : "off"));
                });

            // The welcome screens again
            ui.Button(root, "settings.welcome", welcome.RequestOpen);
        }

        /// <summary>Notices a community language file that's come or gone since last time, and picks the change up.</summary>
        public void Refresh()
        {
            bool filesChanged = _languages.ReloadIfChanged();

            // The language the player picked, if its file is there
            string wanted = _settings.Language;
            bool wantedExists = Strings.Codes.Contains(wanted);
            // Example: Language is "xx" and its file was removed; wantedExists is false, so "en"
            // is shown. The setting stays "xx", so a later Refresh after the file returns switches
            // back and logs "is back".
            string shown = wantedExists ? wanted : "en";
            bool languageChanged = Strings.Current != shown;
            // Nothing to do when no file changed and the shown language is already current, so
            // labels are not rebuilt every call.
            if (!filesChanged && !languageChanged) return;

            Strings.Current = shown;
            _ui.RelabelAll();
            ShowLanguage();

            // Files changed but the language didn't: labels were refreshed, with no toast or log.
            if (!languageChanged) return;
            if (wantedExists) Log.Write("Language " + wanted + " is back");
            else
            {
                _toast.Say("toast.lang.gone", wanted);
                Log.Write("Language " + wanted + ": its file is gone, showing English");
            }
        }

        public void ShowMenuKey()
        {
            _menuKeyItem.SelectedIndex = Array.IndexOf(_menuKeyChoices, _settings.MenuKey);
        }

        private void ShowFavoritesKey()
        {
            // Math.Max turns a missing key (IndexOf gives -1) into the first row.
            _favoritesKeyItem.SelectedIndex = Math.Max(0, Array.IndexOf(KeyBindings.FavoritesChoices, _settings.FavoritesKey));
        }

        private void ShowLanguage()
        {
            // A saved language that isn't among the codes highlights the first row, as IndexOf
            // gives -1.
            _languageItem.SelectedIndex = Math.Max(0, Strings.Codes.IndexOf(_settings.Language));
        }

        private void SetLanguage(string code)
        {
            // Current is set before RelabelAll, so the relabel uses the new language.
            _settings.Language = code;
            Strings.Current = code;
            _settings.Save();
            _ui.RelabelAll();
            Log.Write("Language set to " + code);

            CommunityLanguage community = Strings.CommunityFor(code);
            // Built-in languages and codes with no community entry get no notice.
            if (community == null || Strings.IsBuiltIn(code)) return;
            // The fonts notice is only reached when the RTL notice isn't shown, so a right-to-left
            // language that needs other fonts gets the fonts notice on picks after its first.
            if (community.RightToLeft && !_rtlNoticeShown)
            {
                _rtlNoticeShown = true;
                _toast.Show(Strings.T("toast.lang.rtl"), Toast.LongDuration);
            }
            else if (community.NeedsOtherFonts)
            {
                _toast.Show(Strings.T("toast.lang.fonts"), Toast.LongDuration);
            }
        }

        /// <summary>
        /// Passed as a delegate, so the labels are rebuilt from the codes whenever the list asks
        /// for them.
        /// </summary>
        private static List<string> LanguageLabels()
        {
            List<string> labels = new List<string>();
            foreach (string code in Strings.Codes) labels.Add(Strings.Label(code));
            return labels;
        }

        /// <summary>
        /// Gives one display name per key, in array order, so a list index also indexes the keys
        /// array.
        /// </summary>
        private static List<string> Names(Keys[] keys)
        {
            List<string> names = new List<string>(keys.Length);
            foreach (Keys key in keys) names.Add(KeyBindings.Name(key));
            return names;
        }
    }
}
