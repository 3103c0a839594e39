using System.Collections.Generic;
using JalraNix.IVVaultMenu.Core;
using JalraNix.IVVaultMenu.Localization;

namespace JalraNix.IVVaultMenu.Features
{
    internal sealed class LanguageFeatures
    {
        private readonly string _folder;
        /// <summary>
        /// The cache is kept across calls, so ReloadIfChanged can compare against the last load.
        /// </summary>
        private readonly LanguageCache _cache = new LanguageCache();

        public LanguageFeatures(string folder)
        {
            _folder = folder;
        }

        /// <summary>The folder, so the menu can show it in Settings.</summary>
        public string Folder
        {
            get { return _folder; }
        }

        /// <returns>How many community languages were loaded.</returns>
        public int Reload()
        {
            // Reload always hands the languages on, even when nothing changed.
            List<CommunityLanguage> loaded = LanguageFolder.Load(_folder, StringsEn.Table, _cache);
            Strings.SetCommunity(loaded);
            return loaded.Count;
        }

        /// <summary>
        /// Loads the folder through the cache and hands the languages on only
        /// when something has changed. False when nothing had changed.
        /// </summary>
        public bool ReloadIfChanged()
        {
            List<CommunityLanguage> loaded = LanguageFolder.Load(_folder, StringsEn.Table, _cache);
            // The folder is still loaded when nothing changed. The result is simply not handed on.
            if (!_cache.Changed) return false;

            Strings.SetCommunity(loaded);
            Log.Write("Language files changed (" + _cache.Reread + " read again): " +
                      loaded.Count + " community language(s)");
            return true;
        }
    }
}
