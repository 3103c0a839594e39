/*
 * Holds every menu option as public fields and moves them to and from an INI file in the directory
 * set in Folder. Load picks the current file or, when only the old-named one exists, imports it.
 * Read parses the file, repairs bad keys and clamps numbers, and reports whether a rewrite is
 * needed. Save writes the whole set back. Both directions go through the ToggleFields table for
 * the Toggles section, so names and defaults are kept in one list. Folder must be set before Load,
 * Save or FilePath are used, because every path is built from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Config
{
    internal sealed class MenuSettings
    {
        private const string General = "General";
        private const string Toggles = "Toggles";
        private const string Teleport = "Teleport";
        private const string FileName = "IVVaultMenu.ini";
        private const string LegacyFileName = "IVOverride.ini";
        /// <summary>
        /// Number of teleport slots read from and written to the Teleport section, named Slot1 to
        /// Slot5 by SlotName.
        /// </summary>
        public const int SlotCount = 5;
        /// <summary>
        /// Lower bound applied after reading BoatSearchMeters; there is no upper bound, so 3
        /// becomes 5 while 500 is kept.
        /// </summary>
        private const float MinBoatSearchMeters = 5f;
        public const int DefaultTeleportTimeoutMs = 2000;
        /// <summary>
        /// Read bounds for TeleportTimeoutMs: 200 becomes 500 and 15000 becomes 10000.
        /// </summary>
        private const int MinTeleportTimeoutMs = 500;
        private const int MaxTeleportTimeoutMs = 10000;
        private const float DefaultBoatSearchMeters = 30f;
        private const int MaxFavorites = FavoriteList.Max;

        /// <summary>
        /// Base directory for both file names; left empty, Path.Combine yields the bare file name,
        /// which resolves against the current working directory.
        /// </summary>
        public static string Folder = "";

        public Keys MenuKey = KeyBindings.DefaultMenuKey;
        public Keys SpeedBoostKey = KeyBindings.DefaultBoostKey;
        public Keys FavoritesKey = KeyBindings.DefaultFavoritesKey;
        public bool RememberToggles;
        public string Language = "en";
        public bool AchievementNoticeShown;
        /// <summary>
        /// Starts false on a new object, so a run with no file at all shows the welcome. Read
        /// defaults a missing key to true, and the defaults returned for an unreadable file also
        /// set it to true.
        /// </summary>
        public bool WelcomeShown;
        public bool SetMoneyMode;
        public int LastCustomAmount;
        public string LastTypedModel = "";
        public bool SpawnEnterVehicle = true;
        public float BoatSearchMeters = DefaultBoatSearchMeters;
        public bool SpawnObjectTest;
        public bool SpawnMarker = true;
        public bool SpawnDebug;
        public int TeleportTimeoutMs = DefaultTeleportTimeoutMs;
        public bool UseCommunityOverrides;
        public int RunSpeed = Features.RunSpeed.DefaultIndex;
        public int BoostLevel = Features.BoostLevel.DefaultIndex;
        public int TimelapseSpeed;
        public SpeedUnit SpeedUnit;
        public WeatherChange WeatherChange;
        public int FreeCamSpeed = Features.FreeCamSpeed.DefaultIndex;
        public bool FreeCamHideHud = true;
        /// <summary>
        /// Read keeps this free of blanks and duplicates and caps it at FavoriteList.Max entries;
        /// Save joins it with commas.
        /// </summary>
        public readonly List<string> Favorites = new List<string>();
        /// <summary>
        /// Always SlotCount long; Read fills every entry, using empty text for a missing slot.
        /// </summary>
        public string[] LegacySlots = new string[SlotCount];
        /// <summary>
        /// Pairs of (refused key, fallback used), added by ReadKey when a configured key is one
        /// reserved for menu navigation.
        /// </summary>
        public readonly List<KeyValuePair<Keys, Keys>> RefusedKeys = new List<KeyValuePair<Keys, Keys>>();
        /// <summary>
        /// Set only on the defaults returned after a read failure, so Load does not save those
        /// defaults in place of an old-named file.
        /// </summary>
        private bool _unreadable;

        public bool GodMode;
        public bool InfiniteAmmo;
        public bool NeverWanted;
        public bool IndestructibleVehicle;
        public bool UnlimitedSprint;
        public bool NoRagdoll;
        public bool FastRun;
        public bool FreezeWanted;
        /// <summary>
        /// Saved as 0 whenever FreezeWanted is off, through its ToggleField entry; Read clamps it
        /// with WantedLevel.Clamp.
        /// </summary>
        public int FrozenWantedLevel;
        public bool SpeedBoost;
        public bool NeverFallOffBike;
        public bool FreezeTime;
        /// <summary>
        /// Read resets any value outside 0 to 2 back to 1.
        /// </summary>
        public int TimeSpeed = 1;
        public bool SlowMotion;
        public int TrafficDensity = Features.Density.Normal;
        public int PedDensity = Features.Density.Normal;
        public int ParkedDensity = Features.Density.Normal;
        public bool HideHud;
        public bool ShowCoordinates;
        public bool HealthRegen;
        public bool ArmorRegen;
        public bool FireProof;
        public bool NoDrowning;
        public bool NoCriticalHits;
        public bool SeatBelt;
        public bool AntiCarjack;
        public bool KeepWeapons;
        public bool PoliceIgnore;
        public bool EveryoneIgnores;
        public bool AutoRepair;
        public bool UnburstableTires;
        public bool Speedometer;
        public bool SyncClock;
        public bool Timelapse;
        public bool ZeroGravity;

        /// <summary>
        /// Drives the Toggles section for both Read and Save, so a new toggle needs a field and an
        /// entry here to persist. Number entries carry their own read default, and Save writes that
        /// default when RememberToggles is off.
        /// </summary>
        private static readonly ToggleField[] ToggleFields =
        {
            ToggleField.Flag("GodMode", s => s.GodMode, (s, v) => s.GodMode = v),
            ToggleField.Flag("InfiniteAmmo", s => s.InfiniteAmmo, (s, v) => s.InfiniteAmmo = v),
            ToggleField.Flag("NeverWanted", s => s.NeverWanted, (s, v) => s.NeverWanted = v),
            ToggleField.Flag("IndestructibleVehicle", s => s.IndestructibleVehicle, (s, v) => s.IndestructibleVehicle = v),
            ToggleField.Flag("UnlimitedSprint", s => s.UnlimitedSprint, (s, v) => s.UnlimitedSprint = v),
            ToggleField.Flag("NoRagdoll", s => s.NoRagdoll, (s, v) => s.NoRagdoll = v),
            ToggleField.Flag("FastRun", s => s.FastRun, (s, v) => s.FastRun = v),
            ToggleField.Flag("FreezeWanted", s => s.FreezeWanted, (s, v) => s.FreezeWanted = v),
            ToggleField.Number("FrozenWantedLevel", 0, s => s.FreezeWanted ? s.FrozenWantedLevel : 0, (s, v) => s.FrozenWantedLevel = v),
            ToggleField.Flag("SpeedBoost", s => s.SpeedBoost, (s, v) => s.SpeedBoost = v),
            ToggleField.Flag("NeverFallOffBike", s => s.NeverFallOffBike, (s, v) => s.NeverFallOffBike = v),
            ToggleField.Flag("FreezeTime", s => s.FreezeTime, (s, v) => s.FreezeTime = v),
            ToggleField.Number("TimeSpeed", 1, s => s.TimeSpeed, (s, v) => s.TimeSpeed = v),
            ToggleField.Flag("SlowMotion", s => s.SlowMotion, (s, v) => s.SlowMotion = v),
            ToggleField.Number("TrafficDensity", Features.Density.Normal, s => s.TrafficDensity, (s, v) => s.TrafficDensity = v),
            ToggleField.Number("PedDensity", Features.Density.Normal, s => s.PedDensity, (s, v) => s.PedDensity = v),
            ToggleField.Flag("HideHud", s => s.HideHud, (s, v) => s.HideHud = v),
            ToggleField.Flag("ShowCoordinates", s => s.ShowCoordinates, (s, v) => s.ShowCoordinates = v),
            ToggleField.Flag("HealthRegen", s => s.HealthRegen, (s, v) => s.HealthRegen = v),
            ToggleField.Flag("ArmorRegen", s => s.ArmorRegen, (s, v) => s.ArmorRegen = v),
            ToggleField.Flag("FireProof", s => s.FireProof, (s, v) => s.FireProof = v),
            ToggleField.Flag("NoDrowning", s => s.NoDrowning, (s, v) => s.NoDrowning = v),
            ToggleField.Flag("NoCriticalHits", s => s.NoCriticalHits, (s, v) => s.NoCriticalHits = v),
            ToggleField.Flag("SeatBelt", s => s.SeatBelt, (s, v) => s.SeatBelt = v),
            ToggleField.Flag("AntiCarjack", s => s.AntiCarjack, (s, v) => s.AntiCarjack = v),
            ToggleField.Flag("KeepWeapons", s => s.KeepWeapons, (s, v) => s.KeepWeapons = v),
            ToggleField.Flag("PoliceIgnore", s => s.PoliceIgnore, (s, v) => s.PoliceIgnore = v),
            ToggleField.Flag("EveryoneIgnores", s => s.EveryoneIgnores, (s, v) => s.EveryoneIgnores = v),
            ToggleField.Flag("AutoRepair", s => s.AutoRepair, (s, v) => s.AutoRepair = v),
            ToggleField.Flag("UnburstableTires", s => s.UnburstableTires, (s, v) => s.UnburstableTires = v),
            ToggleField.Flag("Speedometer", s => s.Speedometer, (s, v) => s.Speedometer = v),
            ToggleField.Flag("SyncClock", s => s.SyncClock, (s, v) => s.SyncClock = v),
            ToggleField.Flag("Timelapse", s => s.Timelapse, (s, v) => s.Timelapse = v),
            ToggleField.Flag("ZeroGravity", s => s.ZeroGravity, (s, v) => s.ZeroGravity = v),
            ToggleField.Number("ParkedDensity", Features.Density.Normal, s => s.ParkedDensity, (s, v) => s.ParkedDensity = v),
        };

        public MenuSettings()
        {
        }

        public static string FilePath
        {
            get { return Path.Combine(Folder, FileName); }
        }

        private static string LegacyFilePath
        {
            get { return Path.Combine(Folder, LegacyFileName); }
        }

        public bool UsesKmh
        {
            // && binds tighter than ||, so Auto defers to the language: Auto with "de" gives true
            // and Auto with "en" gives false, while Mph gives false for any language.
            get { return SpeedUnit == SpeedUnit.Kmh || SpeedUnit == SpeedUnit.Auto && Language != "en"; }
        }

        public bool HasLegacySlots
        {
            // True when at least one slot has text; Save writes the Teleport section only in that
            // case.
            get
            {
                foreach (string slot in LegacySlots)
                {
                    if (!string.IsNullOrEmpty(slot)) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// With RememberToggles off, nothing is written here.
        /// </summary>
        public void SaveIfRemembering()
        {
            if (RememberToggles) Save();
        }

        /// <summary>
        /// The old file is read only when the new one is absent. It is saved under the new name
        /// before the delete, so a failed delete leaves both files but later starts read the new
        /// one. An old file that could not be read, or a save that failed, leaves the old file
        /// alone for the next start.
        /// </summary>
        public static MenuSettings Load()
        {
            string legacyPath = LegacyFilePath;
            // Import happens only when the new file is absent; if both files exist, the old one is
            // ignored.
            bool importLegacy = !File.Exists(FilePath) && File.Exists(legacyPath);
            bool repaired;
            MenuSettings settings = Read(importLegacy ? legacyPath : FilePath, out repaired);
            // An unreadable old file comes back as defaults with _unreadable set. That skips the
            // import, and it also skips the repair save because Read clears repaired on failure.
            if (importLegacy && !settings._unreadable)
            {
                settings.Save();
                // Save swallows its own errors, so the file's presence is the only sign that it
                // worked. Without the new file, the old one must stay as the only copy.
                if (!File.Exists(FilePath)) return settings;
                try
                {
                    File.Delete(legacyPath);
                    Log.Write("Settings imported from IVOverride.ini");
                }
                catch (Exception ex)
                {
                    Log.Write("IVOverride.ini could not be removed: " + ex.Message);
                }
            }
            else if (repaired)
            {
                // Only a readable file that needed key or favorite repairs is rewritten here.
                settings.Save();
                Log.Write("IVVaultMenu.ini rewritten with the repaired settings");
            }
            return settings;
        }

        private static MenuSettings Read(string path, out bool repaired)
        {
            repaired = false;
            var settings = new MenuSettings();
            try
            {
                // A missing file returns plain defaults with repaired false, so Load writes
                // nothing.
                if (!File.Exists(path)) return settings;
                IniFile ini = IniFile.Read(path);

                // The |= chain keeps repaired true once any key has needed a fallback.
                repaired |= settings.ReadKey(ini, "MenuKey", KeyBindings.DefaultMenuKey, out settings.MenuKey);
                repaired |= settings.ReadKey(ini, "SpeedBoostKey", KeyBindings.DefaultBoostKey, out settings.SpeedBoostKey);
                // FavoritesKey is resolved only when present, so a file without it keeps the
                // default without being flagged for a rewrite.
                if (!string.IsNullOrEmpty(ini.Get(General, "FavoritesKey")))
                    repaired |= settings.ReadKey(ini, "FavoritesKey", KeyBindings.DefaultFavoritesKey, out settings.FavoritesKey);

                // Runs after all three keys are resolved. Example: if both keys read as the same
                // key, SpeedBoostKey takes its default, and MenuKey is reset too only when it
                // equals that default, which keeps the two keys apart.
                if (settings.SpeedBoostKey == settings.MenuKey)
                {
                    Log.Write("SpeedBoostKey is the same as MenuKey (" + KeyBindings.Name(settings.MenuKey) + "), using the defaults");
                    settings.SpeedBoostKey = KeyBindings.DefaultBoostKey;
                    if (settings.MenuKey == settings.SpeedBoostKey) settings.MenuKey = KeyBindings.DefaultMenuKey;
                    repaired = true;
                }
                // Checked against both other keys after the first repair; any clash sends
                // FavoritesKey back to its default.
                if (settings.FavoritesKey == settings.MenuKey || settings.FavoritesKey == settings.SpeedBoostKey)
                {
                    Log.Write("FavoritesKey " + KeyBindings.Name(settings.FavoritesKey) + " clashes with another key, using " + KeyBindings.Name(KeyBindings.DefaultFavoritesKey));
                    settings.FavoritesKey = KeyBindings.DefaultFavoritesKey;
                    repaired = true;
                }

                settings.RememberToggles = ini.GetBool(General, "RememberToggles", false);
                settings.Language = Localization.LanguageCode.NormalizeSetting(ini.GetString(General, "Language", "en"));
                settings.UseCommunityOverrides = ini.GetBool(General, "UseCommunityOverrides", false);
                settings.RunSpeed = Features.RunSpeed.Clamp(ini.GetInt(General, "RunSpeed", Features.RunSpeed.DefaultIndex));
                settings.BoostLevel = Features.BoostLevel.Clamp(ini.GetInt(General, "BoostLevel", Features.BoostLevel.DefaultIndex));
                settings.TimelapseSpeed = Features.ClockRules.ClampTimelapse(ini.GetInt(General, "TimelapseSpeed", 0));
                settings.SpeedUnit = ParseUnit(ini.GetString(General, "SpeedUnit", "Auto"));
                settings.WeatherChange = ParseWeatherChange(ini.GetString(General, "WeatherChange", "Instant"));
                settings.FreeCamSpeed = Features.FreeCamSpeed.Clamp(ini.GetInt(General, "FreeCamSpeed", Features.FreeCamSpeed.DefaultIndex));
                settings.FreeCamHideHud = ini.GetBool(General, "FreeCamHideHud", true);

                settings.Favorites.Clear();
                // Each entry is trimmed. A retired name is dropped and flags a rewrite, while
                // blanks, repeats and anything past MaxFavorites are skipped without one. Example:
                // "A, ,A,B" keeps A and B when neither is retired and the cap allows it.
                foreach (string entry in ini.GetString(General, "Favorites", "").Split(','))
                {
                    string favorite = entry.Trim();
                    if (FavoriteList.IsRetired(favorite))
                    {
                        Log.Write("Favorite " + favorite + " dropped: the menu no longer has it");
                        repaired = true;
                    }
                    else if (favorite.Length > 0 && !settings.Favorites.Contains(favorite) && settings.Favorites.Count < MaxFavorites)
                    {
                        settings.Favorites.Add(favorite);
                    }
                }

                settings.AchievementNoticeShown = ini.GetBool(General, "AchievementNoticeShown", false);
                settings.WelcomeShown = ini.GetBool(General, "WelcomeShown", true);
                settings.SetMoneyMode = ini.GetBool(General, "SetMoneyMode", false);
                settings.LastCustomAmount = ini.GetInt(General, "LastCustomAmount", 0);
                settings.LastTypedModel = Spawning.ModelNameEntry.Clean(ini.GetString(General, "LastTypedModel", ""));
                settings.SpawnEnterVehicle = ini.GetBool(General, "SpawnEnterVehicle", true);
                settings.BoatSearchMeters = ini.GetFloat(General, "BoatSearchMeters", DefaultBoatSearchMeters);
                settings.SpawnObjectTest = ini.GetBool(General, "SpawnObjectTest", false);
                settings.SpawnMarker = ini.GetBool(General, "SpawnMarker", true);
                settings.SpawnDebug = ini.GetBool(General, "SpawnDebug", false);
                settings.TeleportTimeoutMs = Math.Max(MinTeleportTimeoutMs,
                    Math.Min(MaxTeleportTimeoutMs, ini.GetInt(General, "TeleportTimeoutMs", DefaultTeleportTimeoutMs)));

                // Toggles are read even when RememberToggles is false; in that case the file
                // normally holds the defaults that Save wrote.
                foreach (ToggleField field in ToggleFields)
                    field.Read(ini, Toggles, settings);

                for (int i = 0; i < SlotCount; i++)
                    settings.LegacySlots[i] = ini.GetString(Teleport, SlotName(i), "");

                // None of these bounds set repaired, so a bad value is fixed in memory but reaches
                // the file only on the next save.
                if (settings.BoatSearchMeters < MinBoatSearchMeters) settings.BoatSearchMeters = MinBoatSearchMeters;
                if (settings.TimeSpeed < 0 || settings.TimeSpeed > 2) settings.TimeSpeed = 1;
                settings.TrafficDensity = Features.Density.Clamp(settings.TrafficDensity);
                settings.PedDensity = Features.Density.Clamp(settings.PedDensity);
                settings.ParkedDensity = Features.Density.Clamp(settings.ParkedDensity);
                settings.FrozenWantedLevel = Features.WantedLevel.Clamp(settings.FrozenWantedLevel);
            }
            catch (Exception ex)
            {
                // Any exception from opening or parsing ends up here, and the partly read values
                // are discarded. repaired is cleared so that Load never overwrites the file it
                // could not read.
                Log.Write(Path.GetFileName(path) + " could not be read, using defaults: " + ex.Message);
                repaired = false;
                return new MenuSettings { WelcomeShown = true, _unreadable = true };
            }
            return settings;
        }

        /// <summary>
        /// Resolves one General key and logs why a fallback was used; returns true when the file
        /// needs rewriting. KeyIssue.Invalid, like any other unlisted issue, takes the default
        /// branch.
        /// </summary>
        private bool ReadKey(IniFile file, string name, Keys fallback, out Keys key)
        {
            string text = file.Get(General, name);
            KeyIssue issue;
            key = KeyBindings.Resolve(text, fallback, out issue);
            switch (issue)
            {
                case KeyIssue.None:
                    return false;
                case KeyIssue.Missing:
                    Log.Write(name + " is missing or empty, using " + KeyBindings.Name(fallback));
                    return true;
                case KeyIssue.Reserved:
                    Log.Write(name + "=" + text + " refused: that key navigates the menu. Using " + KeyBindings.Name(fallback));
                    Keys refused;
                    // Parsed again only to record which key was refused; the result is stored in
                    // RefusedKeys, paired with the fallback.
                    KeyBindings.TryParse(text, out refused);
                    RefusedKeys.Add(new KeyValuePair<Keys, Keys>(refused, fallback));
                    return true;
                default:
                    Log.Write(name + "=" + text + " is not a key, using " + KeyBindings.Name(fallback));
                    return true;
            }
        }

        /// <summary>
        /// Builds a new IniFile and writes it to FilePath, so any key not set here is dropped from
        /// the file. Errors are logged and not rethrown, which is why Load checks for the file
        /// afterwards.
        /// </summary>
        public void Save()
        {
            try
            {
                var ini = new IniFile();
                ini.Set(General, "MenuKey", KeyBindings.Name(MenuKey));
                ini.Set(General, "RememberToggles", RememberToggles);
                ini.Set(General, "Language", Language);
                ini.Set(General, "AchievementNoticeShown", AchievementNoticeShown);
                ini.Set(General, "WelcomeShown", WelcomeShown);
                ini.Set(General, "SetMoneyMode", SetMoneyMode);
                ini.Set(General, "LastCustomAmount", LastCustomAmount);
                ini.Set(General, "LastTypedModel", LastTypedModel ?? "");
                ini.Set(General, "SpawnEnterVehicle", SpawnEnterVehicle);
                ini.Set(General, "BoatSearchMeters", BoatSearchMeters);
                ini.Set(General, "SpawnObjectTest", SpawnObjectTest);
                ini.Set(General, "SpawnMarker", SpawnMarker);
                ini.Set(General, "SpawnDebug", SpawnDebug);
                ini.Set(General, "TeleportTimeoutMs", TeleportTimeoutMs);
                ini.Set(General, "SpeedBoostKey", KeyBindings.Name(SpeedBoostKey));
                ini.Set(General, "FavoritesKey", KeyBindings.Name(FavoritesKey));
                ini.Set(General, "Favorites", string.Join(",", Favorites.ToArray()));
                ini.Set(General, "UseCommunityOverrides", UseCommunityOverrides);
                ini.Set(General, "RunSpeed", RunSpeed);
                ini.Set(General, "BoostLevel", BoostLevel);
                ini.Set(General, "TimelapseSpeed", TimelapseSpeed);
                ini.Set(General, "SpeedUnit", SpeedUnit.ToString());
                ini.Set(General, "WeatherChange", WeatherChange.ToString());
                ini.Set(General, "FreeCamSpeed", FreeCamSpeed);
                ini.Set(General, "FreeCamHideHud", FreeCamHideHud);

                // With RememberToggles off, each toggle is written as its default rather than its
                // current value.
                foreach (ToggleField field in ToggleFields)
                    field.Write(ini, Toggles, this, RememberToggles);

                if (HasLegacySlots)
                {
                    for (int i = 0; i < SlotCount; i++)
                        ini.Set(Teleport, SlotName(i), LegacySlots[i] ?? "");
                }

                ini.Save(FilePath, "IV Vault Menu v" + MenuVersion.Number
                    + " settings. Keys are key names (MenuKey=F5), numbers use a dot.");
            }
            catch (Exception ex)
            {
                Log.Write("IVVaultMenu.ini could not be saved: " + ex.Message);
            }
        }

        /// <summary>
        /// Trimmed and case-insensitive. IsDefined rejects numeric text such as "7", which
        /// Enum.TryParse would accept, so that text and null both give Instant.
        /// </summary>
        private static WeatherChange ParseWeatherChange(string text)
        {
            WeatherChange change;
            if (Enum.TryParse((text ?? "").Trim(), true, out change) && Enum.IsDefined(typeof(WeatherChange), change))
                return change;
            return WeatherChange.Instant;
        }

        /// <summary>
        /// Follows the same rules as ParseWeatherChange and falls back to Auto.
        /// </summary>
        private static SpeedUnit ParseUnit(string text)
        {
            SpeedUnit unit;
            if (Enum.TryParse((text ?? "").Trim(), true, out unit) && Enum.IsDefined(typeof(SpeedUnit), unit))
                return unit;
            return SpeedUnit.Auto;
        }

        private static string SlotName(int index)
        {
            // One-based: index 0 gives Slot1.
            return "Slot" + (index + 1).ToString();
        }
    }
}
