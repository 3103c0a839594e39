using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace JalraNix.IVVaultMenu.Features
{
    /// <summary>
    /// One line of locations.txt.
    /// </summary>
    /// <remarks>
    /// Nothing in this file touches the game: parsing it is done so that it
    /// can be read on its own and tested without a GTA IV to run under.
    /// </remarks>
    internal sealed class LocationEntry
    {
        public const string DefaultCategory = "Other";

        public string Name;
        public float X;
        public float Y;
        public float Z;
        public float Heading;
        public string NameFr;
        public string NameRu;
        public int Line;

        /// <summary>
        /// The name to show for <paramref name="language"/> (two letters), falling back on the
        /// English one when that language has no translation, so the list is never empty-handed.
        /// </summary>
        public string DisplayName(string language)
        {
            if (language == "fr" && !string.IsNullOrEmpty(NameFr)) return NameFr;
            if (language == "ru" && !string.IsNullOrEmpty(NameRu)) return NameRu;
            return Name;
        }

        /// <summary>
        /// Which group the entry belongs to.
        /// </summary>
        public string Category = DefaultCategory;
    }

    internal static class LocationFile
    {
        /// <summary>A semicolon, so the numbers never clash with the separator.</summary>
        public const char Separator = ';';

        /// <summary>A name that fits the teleport confirmation beside the destination.</summary>
        public const int MaxNameLength = 48;

        /// <summary>Past this distance from the centre, a coordinate is a typo.</summary>
        public const float MaxHorizontal = 6000f;

        /// <summary>The lowest and highest height a location may have.</summary>
        public const float MinHeight = -100f;
        public const float MaxHeight = 1500f;

        /// <summary>Written once, when locations.txt does not exist yet.</summary>
        public static readonly string[] Header = new[]
        {
            "# IV Vault Menu locations. One per line. Lines starting with # are ignored.",
            "# Name ; category ; x ; y ; z ; h ; French name ; Russian name",
            "# Numbers use a dot (12.5), never a comma. Category, French and Russian names are optional.",
        };

        /// <summary>
        /// Reads the file's lines, skipping what is empty and what starts with
        /// a #. A bad line becomes a warning and nothing else: a player who
        /// typed one wrong number out of forty keeps the other thirty-nine.
        /// </summary>
        public static List<LocationEntry> Parse(IList<string> lines, string fileLabel, List<string> warnings)
        {
            List<LocationEntry> entries = new List<LocationEntry>();
            // Names are compared ignoring case, so "Pier" and "pier" are duplicates and the
            // earlier line is kept.
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < lines.Count; i++)
            {
                // A file edited in Notepad keeps its byte-order mark, which
                // would land at the front of the first name and match nothing.
                string line = (lines[i] ?? "").Trim().TrimStart('\uFEFF');
                if (line.Length == 0 || line[0] == '#') continue;

                string why;
                LocationEntry entry = ParseLine(line, out why);
                if (entry == null)
                {
                    // i + 1 gives the line number as seen in an editor, counting comment and blank
                    // lines.
                    warnings.Add(fileLabel + " line " + (i + 1) + ": " + why + " (skipped)");
                    continue;
                }
                // The duplicate check runs after parsing, so a bad line does not take the name
                // from a later good one.
                if (!names.Add(entry.Name))
                {
                    warnings.Add(fileLabel + " line " + (i + 1) + ": duplicate name \"" + entry.Name + "\" (skipped)");
                    continue;
                }
                entry.Line = i + 1;
                entries.Add(entry);
            }
            return entries;
        }

        /// <returns>The entry, or null with <paramref name="why"/> saying why it is not one.</returns>
        public static LocationEntry ParseLine(string line, out string why)
        {
            why = null;
            string[] fields = line.Split(Separator);
            for (int i = 0; i < fields.Length; i++) fields[i] = fields[i].Trim();

            // Two shapes: five fields, or six to eight. The longer one adds a
            // category second; the five-field one is what older files are
            // made of and reads as before.
            int at;
            // "Pier;10;20;5;90" reads numbers from field 1. "Pier;Docks;10;20;5;90" reads them
            // from field 2. Seven fields add a French name, eight add a Russian one as well. Four
            // or nine fields are rejected.
            if (fields.Length == 5) at = 1;
            else if (fields.Length >= 6 && fields.Length <= 8) at = 2;
            else { why = fields.Length < 5 ? "missing fields (" + fields.Length + " of at least 5)"
                                           : "too many fields (" + fields.Length + ")"; return null; }

            string name = fields[0];
            if (name.Length == 0) { why = "no name"; return null; }
            if (name.Length > MaxNameLength) { why = "name longer than " + MaxNameLength + " characters"; return null; }

            float[] numbers = new float[4];
            string[] words = { "x", "y", "z", "h" };
            for (int i = 0; i < 4; i++)
            {
                // A comma is the decimal separator in many languages, so say
                // so rather than "not a number".
                string field = fields[at + i];
                if (field.IndexOf(',') >= 0) { why = words[i] + " uses a comma (\"" + field + "\"): numbers need a dot"; return null; }
                if (!float.TryParse(field, NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out numbers[i]) ||
                    float.IsNaN(numbers[i]) || float.IsInfinity(numbers[i]))
                { why = words[i] + " is not a number (\"" + field + "\")"; return null; }
            }

            // The limits are inclusive: exactly 6000 is accepted.
            if (Math.Abs(numbers[0]) > MaxHorizontal || Math.Abs(numbers[1]) > MaxHorizontal)
            { why = "x or y outside the map"; return null; }
            if (numbers[2] < MinHeight || numbers[2] > MaxHeight)
            { why = "z outside " + MinHeight.ToString(CultureInfo.InvariantCulture) + " to " + MaxHeight.ToString(CultureInfo.InvariantCulture); return null; }
            // A negative heading is shifted up, so -90 becomes 270 and -360 becomes 0. 360 stays
            // 360.
            if (Math.Abs(numbers[3]) > 360f) { why = "heading outside -360 to 360"; return null; }

            LocationEntry entry = new LocationEntry
            {
                Name = name,
                X = numbers[0],
                Y = numbers[1],
                Z = numbers[2],
                Heading = numbers[3] < 0f ? numbers[3] + 360f : numbers[3],
            };
            // An empty category field keeps the default "Other".
            if (at == 2 && fields[1].Length > 0) entry.Category = fields[1];

            // The French and Russian names come after the heading so that
            // they are optional.
            int frenchAt = at + 4;
            if (fields.Length > frenchAt && fields[frenchAt].Length > 0) entry.NameFr = fields[frenchAt];
            if (fields.Length > frenchAt + 1 && fields[frenchAt + 1].Length > 0) entry.NameRu = fields[frenchAt + 1];
            return entry;
        }

        /// <summary>The line that <paramref name="entry"/> was made from, for writing back.</summary>
        public static string Format(LocationEntry entry)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            // Category before the numbers, every line. A five-field file is
            // still read.
            StringBuilder line = new StringBuilder();
            // Every line is written in the long form. Positions keep two decimals and the heading
            // one, so anything finer is lost on save.
            line.Append(Clean(entry.Name)).Append(" ; ").Append(Clean(entry.Category ?? LocationEntry.DefaultCategory))
                .Append(" ; ").Append(entry.X.ToString("0.00", c))
                .Append(" ; ").Append(entry.Y.ToString("0.00", c))
                .Append(" ; ").Append(entry.Z.ToString("0.00", c))
                .Append(" ; ").Append(entry.Heading.ToString("0.0", c));
            // Both name fields are written when either exists. A Russian name alone is written
            // after an empty French field, which reads back as no French name.
            if (!string.IsNullOrEmpty(entry.NameFr) || !string.IsNullOrEmpty(entry.NameRu))
                line.Append(" ; ").Append(Clean(entry.NameFr ?? "")).Append(" ; ").Append(Clean(entry.NameRu ?? ""));
            return line.ToString();
        }

        /// <summary>
        /// The categories the entries use, in the order they first appear. The tabs
        /// are built from this rather than from a fixed list, so a player's own
        /// category appears without the mod having to know it existed.
        /// </summary>
        public static List<string> Categories(IEnumerable<LocationEntry> entries)
        {
            // Categories are compared ignoring case, and the first spelling wins. "Docks" and
            // "docks" make one tab called "Docks".
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            List<string> order = new List<string>();
            foreach (LocationEntry entry in entries)
                if (seen.Add(entry.Category)) order.Add(entry.Category);
            return order;
        }

        /// <summary>
        /// The language key of a category. Built from what is left after stripping
        /// everything that is not a letter or a digit, so a player's own category
        /// gets a key too.
        /// </summary>
        public static string CategoryKey(string category)
        {
            // "Safe Houses!" gives "loccat.safehouses". A category with no a-z or 0-9, such as one
            // written only in Cyrillic, gives just "loccat.", so all such categories share a key.
            StringBuilder key = new StringBuilder("loccat.");
            string lower = (category ?? "").ToLowerInvariant();
            for (int i = 0; i < lower.Length; i++)
            {
                char c = lower[i];
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')) key.Append(c);
            }
            return key.ToString();
        }

        /// <summary>A separator the line cannot then produce, and no newline the file cannot hold.</summary>
        private static string Clean(string text)
        {
            // A semicolon inside a name would split the line into extra fields when read back, so
            // it is written as a comma.
            return text.Replace(Separator, ',').Replace('\r', ' ').Replace('\n', ' ').Trim();
        }
    }
}
