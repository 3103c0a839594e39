/*
 * Reads the locations text embedded in the script assembly line by line and passes the lines to
 * LocationFile.Parse, labelled with the data path. Parser warnings are logged one at a time,
 * followed by a count of entries and categories. An exception while reading or parsing is logged
 * and gives an empty list rather than an exception from Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Features {
    // data/locations.txt embedded in the script DLL.
    internal static class BuiltInLocations {
        public const string ResourceName = "IVVaultMenu.locations.txt";
        public const string SourceLabel = "data/locations.txt";

        public static List<LocationEntry> Load() {
            var warnings = new List<string>();
            List<LocationEntry> locations;
            try {
                locations = LocationFile.Parse(ReadLines(), SourceLabel, warnings);
            }
            catch (Exception ex) {
                Log.Write("Built-in locations could not be read: " + ex.Message);
                return new List<LocationEntry>();
            }
            foreach (var w in warnings) { Log.Write("Locations: " + w); }
            Log.Write("Built-in locations: " + locations.Count + " in " + LocationFile.Categories(locations).Count + " categories");
            return locations;
        }

        static List<string> ReadLines() {
            var lines = new List<string>();
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName)) {
                // A null stream means no resource has exactly this name; throwing here lets Load's
                // catch log it and return an empty list.
                if (s == null) { throw new InvalidOperationException(ResourceName + " is not embedded"); }
                // UTF-8 with byte-order-mark detection, so a leading BOM is consumed and does not
                // end up in the first line.
                using (var reader = new StreamReader(s, Encoding.UTF8, true)) {
                    string line;
                    while ((line = reader.ReadLine()) != null) { lines.Add(line); }
                }
            }
            return lines;
        }
    }
}
