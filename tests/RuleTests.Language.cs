/*
 * Follows a community language from file name to shown text. LanguageCode turns names into codes,
 * LanguageFile parses a file against the English keys, LanguageFolder keeps one file per code, and
 * Strings merges the result with the built-in languages. Strings is static, so the last test
 * restores it in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalraNix.IVVaultMenu.Localization;
using Xunit;

namespace IVVaultMenu.Tests
{
    /// <summary>The rules under the language setting (job 6): codes, language files, the lang folder, overrides.</summary>
    public class LanguageRuleTests
    {
        /// <summary>
        /// Only these keys are accepted from a file, and each translation must carry the same
        /// placeholders, such as {0} and {1} for a.count.
        /// </summary>
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "a.title", "Title" }, { "a.count", "{0} of {1}" }, { "a.lines", "one\ntwo" }, { "a.empty", "Empty" },
        };

        [Theory]
        [InlineData("DE", "de")]
        [InlineData(" es-mx ", "es-MX")]
        [InlineData("sr-cyrl-rs", "sr-Cyrl-RS")]
        [InlineData("es-419", "es-419")]
        [InlineData("BR", "br")]
        [InlineData("xx", null)]
        [InlineData("deu", null)]
        [InlineData("english", null)]
        [InlineData("", null)]
        public void FileNamesNormalizeToALanguageCode(string name, string code)
        {
            string error, warning;
            // Codes are trimmed and cased as language, Script, REGION, and a numeric region such
            // as 419 is kept. deu, unknown codes and words give null with an error, and
            // NormalizeSetting turns that null into en.
            Assert.Equal(code, LanguageCode.Normalize(name, out error, out warning));
            Assert.Equal(code == null, error != null);
            Assert.Equal(code ?? "en", LanguageCode.NormalizeSetting(name));
            // Breton gets a word about Brazilian Portuguese.
            Assert.Equal(code == "br", warning != null && warning.Contains("pt-BR.ini"));
        }

        [Fact]
        public void LanguageFileKeepsGoodTranslationsAndSkipsTheRest()
        {
            var warnings = new List<string>();
            string text = "\uFEFF[meta]\nname = Deutsch\nauthor = Anna\ncolour = blue\n[strings]\na.title = Titel ; eins\n"
                + "a.count = {1} von {0}\na.lines = eins\\nzwei\na.empty =\na.missing = x\na.title = Titel\n"
                + "a.count2 = {0}\n[other]\na.count = {0}\nstray line\n";
            // A BOM is skipped, values are trimmed and lose a trailing ; comment, and \n becomes a
            // line break. Reordered placeholders are kept, while empty values, unknown keys and
            // lines outside [strings] are not taken.
            CommunityLanguage language = LanguageFile.Parse(text, "de", "de.ini", English, warnings);
            Assert.Equal("Deutsch", language.Name);
            Assert.Equal("Anna", language.Author);
            Assert.Equal(new Dictionary<string, string> { { "a.title", "Titel" }, { "a.count", "{1} von {0}" }, { "a.lines", "eins\nzwei" } },
                language.Strings);
            Assert.Equal(2, language.Skipped);
            Assert.Equal(7, warnings.Count);
            Assert.Contains(warnings, w => w.StartsWith("de.ini line 4: unknown [meta]"));

            warnings.Clear();
            // A translation missing a placeholder is dropped, with one warning naming the
            // placeholders it needs.
            language = LanguageFile.Parse("[strings]\na.count = {0} only\n", "fr", "fr.ini", English, warnings);
            Assert.Empty(language.Strings);
            Assert.Contains("needs the placeholders {0} {1}", warnings.Single());

            // The template the menu writes reads back through the same parser.
            var values = new Dictionary<string, string> { { "a.lines", "x\\y\nz" } };
            warnings.Clear();
            // Build writes the English keys with the given values and header fields. Only a.lines
            // has a value, and its backslash and line break survive the trip through Parse.
            language = LanguageFile.Parse(LanguageFile.Build(English, values, "Test", "Me", "1", "0.1.9"), "de", "t.ini", English, warnings);
            Assert.Empty(warnings);
            Assert.Equal("x\\y\nz", language.Strings.Single().Value);
            Assert.Equal("Me", language.Author);
        }

        [Fact]
        public void LangFolderKeepsOneReadableFilePerCode()
        {
            string folder = Path.Combine(Session.Folder, "rules", "lang");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "de.ini"), "[strings]\na.title = Titel\n");
            File.WriteAllText(Path.Combine(folder, "DE-.ini"), "[strings]\na.title = Zweite\n");
            File.WriteAllText(Path.Combine(folder, "pt-br.ini"), "[strings]\na.title = Título\n");
            File.WriteAllText(Path.Combine(folder, "template.ini"), "[strings]\na.title = T\n");
            File.WriteAllText(Path.Combine(folder, "klingon.ini"), "[strings]\na.title = K\n");
            File.WriteAllText(Path.Combine(folder, "fr.ini"), "[strings]\n" + new string(';', LanguageFile.MaxBytes + 1));
            File.WriteAllText(Path.Combine(folder, "it.txt"), "[strings]\na.title = Titolo\n");

            // Only .ini files whose name gives a valid code and that fit within MaxBytes are
            // loaded, and template.ini is passed over. The entry for de holds the text from
            // de.ini. A missing folder gives an empty list.
            List<CommunityLanguage> found = LanguageFolder.Load(folder, English);
            Assert.Equal(new[] { "de", "pt-BR" }, found.Select(l => l.Code));
            Assert.Equal("Titel", found[0].Strings["a.title"]);
            Assert.Empty(LanguageFolder.Load(Path.Combine(folder, "none"), English));

            // DE.ini, the same code in other case, does not add a language.
            File.WriteAllText(Path.Combine(folder, "DE.ini"), "[strings]\na.title = Zweite\n");
            found = LanguageFolder.Load(folder, English);
            Assert.Equal(2, found.Count);
        }

        [Fact]
        public void CommunityTextsOverrideBuiltInLanguagesOnlyWhenAllowed()
        {
            var french = new CommunityLanguage { Code = "fr", Name = "fr" };
            french.Strings["section.player"] = "Joueuse";
            var german = new CommunityLanguage { Code = "de", Name = "Deutsch", Author = "Anna" };
            german.Strings["section.player"] = "Spieler";
            try
            {
                Strings.SetCommunity(new[] { french, german });
                // fr is built in, so its community text shows only while UseOverrides is on. de is
                // not built in, so its community text shows either way, a key it lacks falls back
                // to English, and an unknown key comes back as itself. Codes lists the built-in
                // languages before the community ones.
                Strings.Current = "fr";
                Strings.UseOverrides = false;
                Assert.Equal("Joueur", Strings.T("section.player"));
                Strings.UseOverrides = true;
                Assert.Equal("Joueuse", Strings.T("section.player"));
                Strings.UseOverrides = false;
                Strings.Current = "de";
                Assert.Equal("Spieler", Strings.T("section.player"));
                Assert.Equal("Settings", Strings.T("section.settings"));
                Assert.Equal("no.such.key", Strings.T("no.such.key"));
                Assert.Equal(new[] { "en", "fr", "ru", "de" }, Strings.Codes);
                Assert.Equal("Deutsch · by Anna", Strings.Label("de"));
                Assert.Equal("1\u00A0250", Strings.Number(1250));
            }
            finally
            {
                // Restores the shared state so later tests start in English with no community
                // languages.
                Strings.SetCommunity(new CommunityLanguage[0]);
                Strings.Current = "en";
                Strings.UseOverrides = false;
            }
        }
    }
}
