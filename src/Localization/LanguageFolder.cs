/*
 * Builds the list of community languages from the .ini files in one folder, logging why any file
 * is passed over. Load lists and sorts the files, skips the template, and hands each one to
 * Cached. Cached returns a cached result keyed by path, length and last-write time, or calls
 * LoadOne and stores what it gives. LoadOne turns the file name into a language code, refuses bad
 * names and files over the size limit, then parses the text and logs a summary. Null results are
 * dropped, and so is any later file whose code is already taken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Localization {
    /// <summary>
    /// Reads every language file in the menu's lang folder, and says the
    /// things the readers don't: which file each language came from, and why
    /// a file was passed over.
    /// </summary>
    internal static class LanguageFolder {
        /// <remarks>
        /// A cached read logs nothing: the file's problems were logged the
        /// time it was read.
        /// </remarks>
        public static List<CommunityLanguage> Load(string folder, IDictionary<string, string> english,
                                                   LanguageCache cache = null) {
            var found = new List<CommunityLanguage>();
            // Begin here and End below bracket the scan, so every TryGet and Put made through
            // Cached falls between them.
            if (cache != null) cache.Begin();

            string[] paths;
            try {
                // A folder that doesn't exist gives no files and an empty list, not an error.
                paths = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.ini") : new string[0];
            } catch (Exception exception) {
                Log.Write("Language folder could not be read: " + exception.Message);
                return found;
            }
            // Sorting fixes the order, so when two files give the same code, the same file keeps
            // it on every run.
            Array.Sort(paths, StringComparer.OrdinalIgnoreCase);

            // Codes are compared after Normalize, so es-mx.ini and es-MX.ini collide here.
            var codes = new HashSet<string>(StringComparer.Ordinal);
            foreach (string path in paths) {
                string fileName = Path.GetFileName(path);
                // The template the menu writes out is the reference other
                // files are made from, not one of them.
                if (String.Equals(fileName, LanguageFile.TemplateName, StringComparison.OrdinalIgnoreCase)) continue;
                try {
                    var language = Cached(path, fileName, english, cache);
                    // Null means LoadOne passed the file over and has already logged why.
                    if (language == null) continue;
                    if (!codes.Add(language.Code)) {
                        Log.Write("Language: " + fileName + " is a second file for " + language.Code + " (skipped)");
                        continue;
                    }
                    found.Add(language);
                } catch (Exception exception) {
                    // A failure in one file skips only that file; the rest of the folder still
                    // loads.
                    Log.Write("Language: " + fileName + " could not be read (skipped): " + exception.Message);
                }
            }
            if (cache != null) cache.End();
            return found;
        }

        private static CommunityLanguage Cached(string path, string fileName,
                                                IDictionary<string, string> english, LanguageCache cache) {
            // With no cache, every call reads and parses the file again.
            if (cache == null) return LoadOne(path, fileName, english);
            var info = new FileInfo(path);
            // A change to either the length or the last-write time makes TryGet miss, and the file
            // is read again.
            long length = info.Length;
            DateTime modified = info.LastWriteTimeUtc;
            CommunityLanguage language;
            if (cache.TryGet(path, length, modified, out language)) return language;
            language = LoadOne(path, fileName, english);
            // Put is called even when LoadOne returned null for a refused file.
            cache.Put(path, length, modified, language);
            return language;
        }

        private static CommunityLanguage LoadOne(string path, string fileName,
                                                 IDictionary<string, string> english) {
            string problem, correction;
            // The name without .ini is the code: es-mx.ini gives es-MX. correction carries
            // Normalize's warning, such as the Breton note for br.ini.
            string code = LanguageCode.Normalize(Path.GetFileNameWithoutExtension(path), out problem, out correction);
            if (code == null) {
                Log.Write("Language: " + fileName + " skipped: " + problem);
                return null;
            }
            if (correction != null) Log.Write("Language: " + fileName + ": " + correction);

            // The size is checked before the text is read. A 307200-byte file logs as 300 KB, over
            // the 256 KB limit.
            long size = new FileInfo(path).Length;
            if (size > LanguageFile.MaxBytes) {
                Log.Write("Language: " + fileName + " is " + (size / 1024) + " KB, over the " + (LanguageFile.MaxBytes / 1024) + " KB limit (skipped)");
                return null;
            }

            // With throwOnInvalidBytes false, invalid UTF-8 bytes become replacement characters
            // instead of an exception.
            string text = File.ReadAllText(path, new UTF8Encoding(false, false));
            var warnings = new List<string>();
            var language = LanguageFile.Parse(text, code, fileName, english, warnings);
            // Parse's warnings already carry the file name and line number.
            foreach (string warning in warnings) Log.Write("Language: " + warning);
            Log.Write("Language " + code + " (" + language.Name +
                      (language.Author.Length > 0 ? " by " + language.Author : "") + "): " +
                      language.Strings.Count + " of " + english.Count + " strings, " +
                      language.Skipped + " skipped" +
                      (language.RightToLeft ? ", right-to-left (shown left to right)" : "") +
                      (language.NeedsOtherFonts ? ", some characters may not display with the menu's fonts" : ""));
            return language;
        }
    }
}
