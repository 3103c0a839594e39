using System;
using System.Collections.Generic;
using System.Globalization;

namespace JalraNix.IVVaultMenu.Localization {
    /// <summary>
    /// Every string the menu draws.  Adding a translated string is: add the key
    /// and the English text in EN and a FR/RU line each language has translated.
    /// Community languages read from the lang folder come on top of those.
    /// </summary>
    internal static class Strings {
        public const string NonBreakingSpace = "\u00A0";

        /// <summary>
        /// Whether a community file for a built-in language wins over the
        /// built-in table.
        /// </summary>
        public static bool UseOverrides;

        public static readonly string[] Languages = { "en", "fr", "ru" };
        /// <summary>
        /// This array lines up index by index with Languages, and Label relies on that.
        /// </summary>
        public static readonly string[] LanguageNames = { "English", "Français", "Русский" };
        public static string Current = "en";

        private static readonly Dictionary<string, CommunityLanguage> Community =
            new Dictionary<string, CommunityLanguage>(StringComparer.Ordinal);
        private static readonly List<string> CommunityOrder = new List<string>();

        private static readonly Dictionary<string, Dictionary<string, string>> Tables =
            new Dictionary<string, Dictionary<string, string>> {
                { "en", StringsEn.Table },
                { "fr", StringsFr.Table },
                { "ru", StringsRu.Table },
            };

        private static readonly NumberFormatInfo English = Numbers(",");
        private static readonly NumberFormatInfo Spaced = Numbers(NonBreakingSpace);

        private static NumberFormatInfo Numbers(string groupSeparator) {
            var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            format.NumberGroupSeparator = groupSeparator;
            return format;
        }

        /// <summary>
        /// The format the current language's numbers are written in.
        /// </summary>
        private static NumberFormatInfo Format {
            // Only English groups with a comma. Every other language, built-in or community, gets
            // a non-breaking space: 1250 is 1,250 or 1 250, and the number never breaks across a
            // line.
            get { return Current == "en" || Current.StartsWith("en-", StringComparison.Ordinal) ? English : Spaced; }
        }

        /// <summary>
        /// A language code as the menu knows it, or English for one it doesn't
        /// support.
        /// </summary>
        public static string Normalize(string language) {
            // Only the built-in codes are recognised. A community code such as de comes back as en
            // here.
            string value = (language ?? string.Empty).Trim().ToLowerInvariant();
            foreach (string candidate in Languages) {
                if (candidate == value) return candidate;
            }
            return "en";
        }

        public static string T(string key) {
            Dictionary<string, string> table;
            CommunityLanguage community;
            string text;
            bool builtIn = Tables.TryGetValue(Current, out table);
            // A community file always applies to a language that is not built in. For en, fr or ru
            // it applies only with UseOverrides.
            if (Community.TryGetValue(Current, out community) && (!builtIn || UseOverrides)) {
                if (community.Strings.TryGetValue(key, out text)) return text;
            }
            // A key the chosen table lacks falls back to the built-in table, then to English.
            if (builtIn && table.TryGetValue(key, out text)) return text;
            if (Tables["en"].TryGetValue(key, out text)) return text;
            // When every table lacks the key, the key itself is drawn, so the gap is visible on
            // screen.
            return key;
        }

        /// <summary>
        /// The community languages read from the lang folder, the first file
        /// for each code kept.
        /// </summary>
        public static void SetCommunity(IEnumerable<CommunityLanguage> languages) {
            Community.Clear();
            CommunityOrder.Clear();
            foreach (var language in languages) {
                // The first language for a code is kept. LanguageFolder has already dropped
                // duplicates in sorted file order.
                if (Community.ContainsKey(language.Code)) continue;
                Community[language.Code] = language;
                CommunityOrder.Add(language.Code);
            }
        }

        public static CommunityLanguage CommunityFor(string code) {
            CommunityLanguage language;
            if (code == null || !Community.TryGetValue(code, out language)) return null;
            return language;
        }

        public static bool IsBuiltIn(string code) {
            return code != null && Tables.ContainsKey(code);
        }

        /// <summary>
        /// The built-in languages, then the community ones that aren't built in.
        /// </summary>
        public static List<string> Codes {
            get {
                var codes = new List<string>(Languages);
                foreach (string code in CommunityOrder) {
                    // A community file for a built-in code is not listed a second time. It can
                    // only override that built-in entry.
                    if (!IsBuiltIn(code)) codes.Add(code);
                }
                return codes;
            }
        }

        public static string Label(string code) {
            int index = Array.IndexOf(Languages, code);
            if (index >= 0) return LanguageNames[index];
            var language = CommunityFor(code);
            if (language == null) return code;
            if (language.Author.Length <= 0) return language.Name;
            return T("settings.language.by", language.Name, language.Author);
        }

        public static bool UsesWindowsFont {
            get {
                // Russian always uses the Windows font, whatever UseOverrides says.
                if (Current == "ru") return true;
                var language = CommunityFor(Current);
                if (language != null && (!IsBuiltIn(Current) || UseOverrides)) return language.NeedsWindowsFont;
                return false;
            }
        }

        public static bool Has(string key) {
            return Tables["en"].ContainsKey(key);
        }

        public static string T(string key, object arg) {
            // The language's number format applies to formatted arguments.
            return String.Format(Format, T(key), arg);
        }

        public static string T(string key, object first, object second) {
            return String.Format(Format, T(key), first, second);
        }

        /// <summary>
        /// A count with its number formatted, for the strings that ran the
        /// number straight into the word ("$1250", "3/8") and went out of
        /// shape in the other languages.  For money, use Money.
        /// </summary>
        public static string Number(long value) {
            // N0 gives whole numbers with grouping: 1250 becomes 1,250 in English and 1 250
            // otherwise.
            return value.ToString("N0", Format);
        }

        /// <summary>
        /// An amount of money, written the way the current language's
        /// money.amount string has it.
        /// </summary>
        public static string Money(long amount) {
            // The number is formatted first, so the translation's money.amount decides only where
            // the currency mark goes around it.
            return T("money.amount", Number(amount));
        }
    }
}
