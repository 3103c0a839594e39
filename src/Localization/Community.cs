using System;
using System.Collections.Generic;

namespace JalraNix.IVVaultMenu.Localization
{
    /// <summary>
    /// A language shipped as a file on disk, usually contributed by the
    /// community.
    /// </summary>
    internal sealed class CommunityLanguage
    {
        public string Code;
        public string Name;
        public string Author = "";
        public string Version = "";
        public string FileName;
        public int Skipped;
        public readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

        public bool RightToLeft => LanguageCode.IsRightToLeft(Code);
        public bool NeedsWindowsFont;
        public bool NeedsOtherFonts;
    }

    /// <summary>
    /// The scan result cache: keeps parsed language files between scans,
    /// keyed by path and checked against file size and write time.
    /// </summary>
    internal sealed class LanguageCache
    {
        private sealed class Entry
        {
            public long Size;
            public DateTime Written;
            public CommunityLanguage Language;
        }

        /// <summary>
        /// Paths are compared ignoring case, so one file reached with different casing is a single
        /// entry.
        /// </summary>
        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>How many files were read again in this pass.</summary>
        public int Reread { get; private set; }
        /// <summary>True when something was added or thrown away in this pass.</summary>
        public bool Changed { get; private set; }

        public void Begin()
        {
            _seen.Clear();
            Reread = 0;
            Changed = false;
        }

        public bool TryGet(string path, long size, DateTime written, out CommunityLanguage language)
        {
            // Marked as seen even on a miss, so End does not drop a file that is still present.
            _seen.Add(path);
            Entry entry;
            // A hit needs both the size and the write time to match; if either changed, the file
            // is read again.
            if (_entries.TryGetValue(path, out entry) && entry.Size == size && entry.Written == written)
            {
                language = entry.Language;
                return true;
            }
            language = null;
            return false;
        }

        public void Put(string path, long size, DateTime written, CommunityLanguage language)
        {
            _seen.Add(path);
            _entries[path] = new Entry { Size = size, Written = written, Language = language };
            // Reread counts Put calls made since Begin.
            Reread++;
            Changed = true;
        }

        /// <summary>Forgets files that are no longer there.</summary>
        public void End()
        {
            // Keys are collected first, because removing entries while enumerating the dictionary
            // throws. Call this only after every TryGet and Put of the pass.
            var gone = new List<string>();
            foreach (string path in _entries.Keys) if (!_seen.Contains(path)) gone.Add(path);
            foreach (string path in gone) _entries.Remove(path);
            if (gone.Count > 0) Changed = true;
        }
    }
}
