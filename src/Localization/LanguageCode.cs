using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace JalraNix.IVVaultMenu.Localization {
    /// <summary>
    /// A community language's file name and its code are the same thing --
    /// de.ini, es-MX.ini, sr-Cyrl-RS.ini -- in the codes IETF BCP 47 writes
    /// (https://www.rfc-editor.org/info/bcp47).  Normalize reads a code in any
    /// of those spellings, and gives back the one the game and the settings
    /// file agree on: the bare two letters, or the two letters - script -
    /// region, in the capitals BCP 47 wants.
    ///
    /// So the one piece of work the format owes the person who drops a file in
    /// is naming it.  The file-size guard (LanguageFolder) is the other half of
    /// the folder being a trust boundary: a .ini is a text file, and nobody
    /// should be able to hand the game a gigabyte of one.
    /// </summary>
    internal static class LanguageCode {
        // the subtags a code is built from.  Language is ISO 639-1 (two
        // letters); a script is ISO 15924 (four), which BCP 47 writes
        // Titlecase; a region is ISO 3166 (two letters) or M.49 (three
        // digits) -- 419 covers Latin America there.
        private static readonly Regex Shape = new Regex(
            @"^(?<lang>[A-Za-z]{2,3})(-(?<script>[A-Za-z]{4}))?(-(?<region>[A-Za-z]{2}|\d{3}))?$",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// ISO 639-1 language codes.
        /// </summary>
        private static readonly HashSet<string> Languages = new HashSet<string>(
            ("aa ab ae af ak am an ar as av ay az ba be bg bh bi bm bn bo br bs ca ce ch co cr cs cu cv " +
             "cy da de dv dz ee el en eo es et eu fa ff fi fj fo fr fy ga gd gl gn gu gv ha he hi ho hr " +
             "ht hu hy hz ia id ie ig ii ik io is it iu ja jv ka kg ki kj kk kl km kn ko kr ks ku kv kw " +
             "ky la lb lg li ln lo lt lu lv mg mh mi mk ml mn mr ms mt my na nb nd ne ng nl nn no nr nv " +
             "ny oc oj om or os pa pi pl ps pt qu rm rn ro ru rw sa sc sd se sg si sk sl sm sn so sq sr " +
             "ss st su sv sw ta te tg th ti tk tl tn to tr ts tt tw ty ug uk ur uz ve vi vo wa wo xh yi " +
             "yo za zh zu").Split(' '),
            StringComparer.Ordinal);

        /// <summary>
        /// Right-to-left languages.  Named so the menu can say the file isn't
        /// shown wrong rather than seeming to be shown wrong.
        /// </summary>
        private static readonly HashSet<string> RightToLeft = new HashSet<string>(
            new[] { "ar", "he", "fa", "ur", "ps", "sd", "ug", "yi", "dv", "ku" },
            StringComparer.Ordinal);

        /// <summary>
        /// Null and a reason when the name isn't a code; otherwise the code,
        /// normalised.
        /// </summary>
        public static string Normalize(string text, out string error, out string warning) {
            error = null;
            warning = null;
            // Null reads as empty, which fails the shape match and so gets the "not a language
            // code" error rather than an exception. Surrounding spaces in a file name are dropped
            // first.
            var match = Shape.Match((text ?? string.Empty).Trim());
            if (!match.Success) {
                error = "\"" + text + "\" is not a language code like de, es-MX or pt-BR";
                return null;
            }

            // Languages holds lowercase entries under ordinal comparison, so the language is
            // lowercased before the lookup: DE becomes de. The pattern lets three letters through,
            // but the set has only two-letter codes, so a three-letter code fails here with the
            // ISO 639-1 reason.
            string language = match.Groups["lang"].Value.ToLowerInvariant();
            if (!Languages.Contains(language)) {
                error = "\"" + language + "\" is not an ISO 639-1 language code";
                return null;
            }

            string code = language;
            var script = match.Groups["script"];
            if (script.Success) {
                string s = script.Value;
                // A script is always four letters, so s[0] exists. The result is Titlecase: CYRL
                // or cyrl becomes Cyrl.
                code += "-" + char.ToUpperInvariant(s[0]) + s.Substring(1).ToLowerInvariant();
            }
            var region = match.Groups["region"];
            if (region.Success) {
                // ToUpperInvariant leaves a three-digit region as it is: es-419 stays es-419, and
                // es-mx becomes es-MX.
                code += "-" + region.Value.ToUpperInvariant();
            }

            // This is checked on the normalised code, so BR.ini also gets the warning. br-FR does
            // not.
            if (code == "br") {
                warning = "br is Breton. For Brazilian Portuguese, name the file pt-BR.ini";
            }
            return code;
        }

        /// <summary>
        /// A code the settings file handed the menu, corrected where Normalize
        /// corrects it -- or back to English, the code an unreadable value has
        /// always come back to.
        /// </summary>
        public static string NormalizeSetting(string text) {
            string error, warning;
            // Any error gives English. The warning is dropped, because a setting has nobody to
            // show it to.
            return Normalize(text, out error, out warning) ?? "en";
        }

        /// <summary>
        /// The language part of a code, whatever else it carries: fr for
        /// fr-CA, and fr for fr.
        /// </summary>
        public static string LanguageOf(string code) {
            int dash = (code ?? string.Empty).IndexOf('-');
            // A null code gives the empty string, which is in no set, so IsRightToLeft(null) is
            // false.
            return dash < 0 ? (code ?? string.Empty) : code.Substring(0, dash);
        }

        public static bool IsRightToLeft(string code) {
            return RightToLeft.Contains(LanguageOf(code));
        }

        /// <summary>
        /// Whether a text needs glyphs beyond the Windows-1252 range.
        /// </summary>
        public static bool NeedsOtherFonts(string text) {
            string value = text ?? string.Empty;
            for (int index = 0; index < value.Length; index++) {
                char c = value[index];
                // Code points below U+0250 pass.
                if (c < 0x250) continue;
                // Greek and Cyrillic pass here but not in NeedsWindowsFont. Russian text therefore
                // asks for the Windows font without being flagged as undisplayable.
                if (c >= 0x370 && c <= 0x52F) continue;
                if (c >= 0x1E00 && c <= 0x1EFF) continue;
                if (c >= 0x2000 && c <= 0x206F) continue;
                switch (c) {
                    case (char)0xA0:
                    case (char)0x20AC:
                    case (char)0x2116:
                    case (char)0xD7:
                        continue;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Whether a language reads better in the game's own Windows font.
        /// </summary>
        public static bool NeedsWindowsFont(string text) {
            string value = text ?? string.Empty;
            for (int index = 0; index < value.Length; index++) {
                char c = value[index];
                // Unlike NeedsOtherFonts, Greek, Cyrillic and the numero sign count here.
                if (c < 0x250) continue;
                if (c >= 0x1E00 && c <= 0x1EFF) continue;
                if (c >= 0x2000 && c <= 0x206F) continue;
                if (c == 0x20AC) continue;
                return true;
            }
            return false;
        }
    }
}
