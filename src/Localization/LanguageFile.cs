using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Localization {
    /// <summary>
    /// Language files.  See docs/TRANSLATING.md for the format.
    /// </summary>
    internal static class LanguageFile {
        /// <summary>
        /// The limit is 262144 bytes, compared with the file's length on disk, before anything is
        /// read.
        /// </summary>
        public const int MaxBytes = 256 * 1024;
        public const string TemplateName = "template.ini";

        /// <summary>
        /// The {0}-style placeholders a translation has to keep: a string that
        /// loses or adds one is skipped.
        /// </summary>
        private static readonly Regex Placeholder = new Regex(
            @"\{(\d+)\}", RegexOptions.CultureInvariant);

        /// <summary>
        /// Reads the text of a language file into it, as far as it gets.  warnings
        /// comes back with a line number each: "unknown key" one, and a placeholder
        /// one.  Unknown keys mean the file is for a different version of the menu
        /// and the rest of it is still good, so they're a warning beside the keys
        /// that were translated, not an instead-of.
        /// </summary>
        /// <remarks>
        /// The other half of Build: the template written there reads back
        /// through this, so the menu cannot write a file its own parser refuses.
        /// </remarks>
        public static CommunityLanguage Parse(string text, string code, string fileName,
                                              IDictionary<string, string> english, List<string> warnings) {
            var language = new CommunityLanguage { Code = code, Name = code, FileName = fileName };
            string section = null;
            // CRLF and lone CR both become LF before the split, so number + 1 is the line an
            // editor shows.
            string[] lines = (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int number = 0; number < lines.Length; number++) {
                // The byte-order mark is stripped after Trim. Without this, "[meta]" on a first
                // line that carries a BOM would not start with '['.
                string line = lines[number].Trim().TrimStart('\uFEFF');
                // A comment is only a whole line. A ';' after an '=' stays part of the value.
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
                string where = fileName + " line " + (number + 1) + ": ";

                if (line[0] == '[') {
                    int close = line.IndexOf(']');
                    // "[]", or a '[' with no ']', gives an empty section name. That warns as
                    // unknown, and every key under it is then skipped as outside [strings].
                    section = close > 1 ? line.Substring(1, close - 1).Trim().ToLowerInvariant() : string.Empty;
                    if (section != "meta" && section != "strings") {
                        warnings.Add(where + "unknown section [" + section + "]");
                    }
                    continue;
                }

                int equals = line.IndexOf('=');
                // The first '=' splits, so a value may contain more '='. A line starting with '='
                // has no key and is skipped.
                if (equals <= 0) {
                    warnings.Add(where + "no '=' (skipped)");
                    continue;
                }
                string key = line.Substring(0, equals).Trim();
                // The value is trimmed before unescaping, so leading and trailing spaces can never
                // be kept.
                string value = Unescape(line.Substring(equals + 1).Trim());

                if (section == "meta") {
                    switch (key.ToLowerInvariant()) {
                        case "name":
                            // An empty name leaves the name as the code set above.
                            if (value.Length > 0) language.Name = value;
                            break;
                        case "author":
                            language.Author = value;
                            break;
                        case "version":
                            language.Version = value;
                            break;
                        default:
                            warnings.Add(where + "unknown [meta] entry \"" + key + "\"");
                            break;
                    }
                    continue;
                }
                if (section != "strings") {
                    warnings.Add(where + "\"" + key + "\" is outside [strings] (skipped)");
                    continue;
                }

                string en;
                if (!english.TryGetValue(key, out en)) {
                    language.Skipped++;
                    warnings.Add(where + "unknown key \"" + key + "\" (skipped)");
                    continue;
                }
                // An empty value is neither stored nor counted as skipped, so T falls back to the
                // built-in or English text.
                if (value.Length == 0) continue; // not translated yet
                // Placeholders are compared as sorted sets. "{1} of {0}" matches "{0} of {1}", and
                // "{0} {0}" matches "{0}". This keeps String.Format in Strings.T from being given
                // an index it has no argument for.
                if (!SamePlaceholders(en, value)) {
                    language.Skipped++;
                    warnings.Add(where + "\"" + key + "\" needs the placeholders " + PlaceholderList(en) +
                                 ", it has " + PlaceholderList(value) + " (skipped)");
                    continue;
                }
                // A duplicate overwrites the earlier value, so Strings.Count counts the key once.
                if (language.Strings.ContainsKey(key)) warnings.Add(where + "\"" + key + "\" appears twice; the last one wins");
                language.Strings[key] = value;
                // Only stored values set the font flags. A skipped or empty value never does.
                if (LanguageCode.NeedsWindowsFont(value)) language.NeedsWindowsFont = true;
                if (LanguageCode.NeedsOtherFonts(value)) language.NeedsOtherFonts = true;
            }
            // The name is shown by Strings.Label, so it decides the Windows font too, even when no
            // string does.
            if (LanguageCode.NeedsWindowsFont(language.Name)) language.NeedsWindowsFont = true;
            return language;
        }

        /// <summary>
        /// A translator can change every word but not what the words are for:
        /// the same placeholders.
        /// </summary>
        public static bool SamePlaceholders(string english, string translated) {
            // Two texts without placeholders both give "none", so they match.
            return PlaceholderList(english) == PlaceholderList(translated);
        }

        /// <summary>
        /// The language file the menu writes out for translators to fill in.
        /// </summary>
        /// <remarks>
        /// Each English text goes above its key as a comment: it's what every
        /// translator is reading.
        /// </remarks>
        public static string Build(IDictionary<string, string> english, IDictionary<string, string> values,
                                   string name, string author, string version, string menuVersion) {
            var text = new StringBuilder();
            text.Append("; IV Vault Menu ").Append(menuVersion).Append(" language file. UTF-8. See docs/TRANSLATING.md.\r\n");
            text.Append("; Save it as <game>\\scripts\\IVVaultMenu\\lang\\<code>.ini, named by language code: de.ini, pt-BR.ini.\r\n");
            text.Append("; Keep {0} placeholders and key names (F5, Enter, Esc) as they are. Empty texts stay English.\r\n");
            text.Append("\r\n[meta]\r\n");
            text.Append("name = ").Append(Escape(name)).Append("\r\n");
            text.Append("author = ").Append(Escape(author)).Append("\r\n");
            text.Append("version = ").Append(Escape(version)).Append("\r\n");
            text.Append("\r\n[strings]\r\n");
            foreach (var pair in english) {
                string translated;
                // With no values, every text is empty. That is the blank template, and it parses
                // back to zero strings and zero skipped.
                if (values == null || !values.TryGetValue(pair.Key, out translated)) translated = string.Empty;
                // The English is escaped so multi-line text stays one comment line, and Parse
                // skips it because it starts with ';'.
                text.Append("; ").Append(Escape(pair.Value)).Append("\r\n");
                string note;
                if (StringNotes.Placeholders.TryGetValue(pair.Key, out note)) {
                    text.Append("; ").Append(note).Append("\r\n");
                }
                text.Append(pair.Key).Append(" = ").Append(Escape(translated)).Append("\r\n");
            }
            return text.ToString();
        }

        /// <summary>
        /// Backslashes and line breaks written as escapes, as the format asks.
        /// </summary>
        public static string Escape(string value) {
            // Backslashes must be doubled first. "a", newline, "b" becomes a\nb. In the other
            // order the backslash added for the newline would itself be doubled, giving a\\nb.
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\n", "\\n");
        }

        public static string Unescape(string value) {
            // This expects a non-null value. Parse always passes one from Substring.
            if (value.IndexOf('\\') < 0) return value;
            var text = new StringBuilder(value.Length);
            for (int index = 0; index < value.Length; index++) {
                char c = value[index];
                // A trailing lone backslash, or any other escape such as \t, is kept as written.
                if (c == '\\' && index + 1 < value.Length) {
                    char next = value[index + 1];
                    if (next == 'n') {
                        text.Append('\n');
                        index++;
                        continue;
                    }
                    if (next == '\\') {
                        text.Append('\\');
                        index++;
                        continue;
                    }
                }
                text.Append(c);
            }
            return text.ToString();
        }

        private static string PlaceholderList(string text) {
            // The sorted set removes repeats and orders the indexes, which is what makes the
            // comparison order-free.
            var indexes = new SortedSet<int>();
            foreach (Match match in Placeholder.Matches(text ?? string.Empty)) {
                int index;
                // A digit run too big for an int, such as {99999999999}, fails TryParse and is
                // left out of the list.
                if (Int32.TryParse(match.Groups[1].Value, out index)) indexes.Add(index);
            }
            if (indexes.Count == 0) return "none";
            var placeholders = new List<string>();
            foreach (int index in indexes) placeholders.Add("{" + index + "}");
            return String.Join(" ", placeholders.ToArray());
        }
    }
}
