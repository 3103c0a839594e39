/*
 * Keeps the player's own named spots in a list with the newest at index 0 and mirrors that list to
 * a UTF-8 text file. Load replaces the list from the file through LocationFile.Parse, and creates
 * a header-only file when none exists. Add, Delete and Migrate change the list in memory first and
 * then call Save, which rewrites the whole file. Names are matched case-insensitively through
 * Find, and Add and Migrate check a name against the list before inserting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// "Mine": spots recorded in the game, newest first, saved to
    /// IVVaultMenu.locations.txt. File I/O lives here, the format lives in
    /// LocationFile.
    /// </summary>
    internal sealed class MyLocations
    {
        public const string FileName = "IVVaultMenu.locations.txt";

        /// <summary>Longest name the recording dialog accepts.</summary>
        public const int MaxNameLength = 32;

        /// <summary>The category stamped on every spot recorded in game.</summary>
        public const string Category = "Mine";

        /// <summary>
        /// The file actually read and written; FileName is only a label used in log lines and in
        /// the parser's warnings.
        /// </summary>
        private readonly string _path;
        private readonly List<LocationEntry> _entries = new List<LocationEntry>();

        public MyLocations(string path)
        {
            _path = path;
        }

        /// <summary>Saved spots, newest first.</summary>
        public IReadOnlyList<LocationEntry> Entries
        {
            get { return _entries; }
        }

        public string FilePath
        {
            get { return _path; }
        }

        public void Load()
        {
            // Cleared first, so a read that throws leaves an empty list rather than stale entries.
            _entries.Clear();
            try
            {
                if (!File.Exists(_path))
                {
                    // A missing file is created holding only the header lines; a failed Save is
                    // only logged.
                    Save();
                    return;
                }
                List<string> warnings = new List<string>();
                // Parse collects its warnings in the list instead of throwing, and each one is
                // logged afterwards.
                _entries.AddRange(LocationFile.Parse(File.ReadAllLines(_path, Encoding.UTF8), FileName, warnings));
                foreach (string warning in warnings)
                {
                    Log.Write("Locations: " + warning);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from Parse, leaves the list empty and is only
                // logged.
                Log.Write(FileName + " could not be read: " + ex.Message);
            }
        }

        /// <summary>Whether a spot with this name exists. Names are unique, ignoring case.</summary>
        public bool Contains(string name)
        {
            return Find(name) != null;
        }

        public LocationEntry Find(string name)
        {
            foreach (LocationEntry entry in _entries)
            {
                // An ordinal ignore-case match, so "Pier" and "PIER" count as the same name; the
                // first hit is the newest such entry.
                if (string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>Stores a spot at the top. False when the name is blank, too long, or taken.</summary>
        public bool Add(string name, SavedSpot spot)
        {
            // Null counts as empty, and the trimmed form is both checked and stored, so "  Pier "
            // is saved as "Pier".
            string trimmed = (name ?? "").Trim();
            if (trimmed.Length == 0 || trimmed.Length > MaxNameLength || Contains(trimmed))
            {
                return false;
            }

            _entries.Insert(0, new LocationEntry
            {
                Name = trimmed,
                Category = Category,
                X = spot.X,
                Y = spot.Y,
                Z = spot.Z,
                Heading = spot.Heading
            });
            // The entry stays in memory even when Save fails, so false here does not always mean
            // the spot was rejected.
            return Save();
        }

        public bool Delete(string name)
        {
            LocationEntry entry = Find(name);
            if (entry == null)
            {
                return false;
            }
            _entries.Remove(entry);
            // As with Add, the entry is already gone from memory when Save reports false.
            return Save();
        }

        /// <summary>
        /// The next pattern name that is not taken. pattern takes {0}, e.g.
        /// "Location {0}" -> "Location 1". Loops until something is free.
        /// </summary>
        public string NextAutoName(string pattern)
        {
            for (int number = 1; ; number++)
            {
                // Counts up from 1; with "Location 1" and "location 2" saved, "Location {0}"
                // yields "Location 3".
                string candidate = string.Format(System.Globalization.CultureInfo.InvariantCulture, pattern, number);
                if (!Contains(candidate))
                {
                    return candidate;
                }
            }
        }

        /// <summary>
        /// Copies the saved-location slots into "Mine". Colliding names get a free
        /// auto name. Returns how many spots moved.
        /// </summary>
        public int Migrate(string[] slots, string namePattern)
        {
            if (slots == null)
            {
                return 0;
            }

            int moved = 0;
            // Walks the slots backwards, inserting each at the top, so slot 1 ends up first and
            // the slots keep their order above the existing entries.
            for (int i = slots.Length - 1; i >= 0; i--)
            {
                if (!SavedSpot.TryParse(slots[i], out SavedSpot spot))
                {
                    continue;
                }
                // The number comes from the slot's position, so slot 3 is named 3 even when slot 2
                // was skipped.
                string wanted = string.Format(System.Globalization.CultureInfo.InvariantCulture, namePattern, i + 1);
                if (Contains(wanted))
                {
                    wanted = NextAutoName(namePattern);
                }
                _entries.Insert(0, new LocationEntry
                {
                    Name = wanted,
                    Category = Category,
                    X = spot.X,
                    Y = spot.Y,
                    Z = spot.Z,
                    Heading = spot.Heading
                });
                moved++;
            }
            if (moved > 0)
            {
                // The Save result is ignored; the count reflects what was added in memory.
                Save();
            }
            return moved;
        }

        public bool Save()
        {
            try
            {
                string folder = Path.GetDirectoryName(_path);
                // A bare file name has no folder part, so there is nothing to create.
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                StringBuilder builder = new StringBuilder();
                // Header lines, then one comment line, then one line per entry in list order, each
                // ending in CRLF.
                foreach (string line in LocationFile.Header)
                {
                    builder.Append(line).Append("\r\n");
                }
                builder.Append("# Your own locations, newest first. Record them in game: Teleport > My locations.\r\n");
                foreach (LocationEntry entry in _entries)
                {
                    builder.Append(LocationFile.Format(entry)).Append("\r\n");
                }

                string temp = _path + ".tmp";
                // Written without a byte order mark to a sibling .tmp file before the real file is
                // touched.
                File.WriteAllText(temp, builder.ToString(), new UTF8Encoding(false));
                if (File.Exists(_path))
                {
                    // File.Move does not overwrite an existing target, so the old file is deleted
                    // first.
                    File.Delete(_path);
                }
                File.Move(temp, _path);
                return true;
            }
            catch (Exception ex)
            {
                // The in-memory list is left as it was; only the disk copy may be out of date.
                Log.Write(FileName + " could not be saved: " + ex.Message);
                return false;
            }
        }
    }
}
