/*
 * Reads, edits and writes INI-style settings, keeping sections and keys in the order they were
 * first seen. Read turns each key line into a Set call. The typed getters return the fallback when
 * a key is absent or its text does not parse. The typed Set overloads format values with the
 * invariant culture, so Save writes text the getters can read back.
 */
using System; using System.Collections.Generic; using System.Globalization; using System.IO; using System.Text;
namespace JalraNix.IVVaultMenu.Config
{
    internal sealed class IniFile
    {
        /// <summary>
        /// Sections in first-insertion order. Save walks this list, so only sections created
        /// through Set are written.
        /// </summary>
        private readonly List<string> _order = new List<string>();
        /// <summary>
        /// Section names match case-insensitively. Each section holds a list rather than a
        /// dictionary, so its keys keep their file order.
        /// </summary>
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> _sections = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
        public static IniFile Read(string path)
        {
            var f = new IniFile(); var current = "";
            foreach (var raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == ';') continue;
                // A bracketed line switches the current section. Keys that appear before any
                // header go into an unnamed section.
                if (line[0] == '[' && line[line.Length - 1] == ']') { current = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                // Lines with no '=' or a leading '=' (empty name) are dropped. Only the first '='
                // splits the line, so "a=b=c" gives name "a" and value "b=c".
                if (eq <= 0) continue;
                // Repeated names go through Set, so the last value wins while the key keeps its
                // first position and spelling.
                f.Set(current, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
            return f;
        }
        public string Get(string section, string name)
        {
            List<KeyValuePair<string, string>> items;
            if (!_sections.TryGetValue(section, out items)) return null;
            foreach (var kv in items) if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
            return null;
        }
        public string GetString(string section, string name, string fallback) { return Get(section, name) ?? fallback; }
        /// <summary>
        /// A missing key yields null, which fails TryParse and returns the fallback.
        /// </summary>
        public bool GetBool(string section, string name, bool fallback) { bool v; return bool.TryParse(Get(section, name), out v) ? v : fallback; }
        public int GetInt(string section, string name, int fallback) { int v; return int.TryParse(Get(section, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : fallback; }
        public float GetFloat(string section, string name, float fallback) { float v; return float.TryParse(Get(section, name), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : fallback; }
        public void Set(string section, string name, string value)
        {
            List<KeyValuePair<string, string>> items;
            if (!_sections.TryGetValue(section, out items)) { items = new List<KeyValuePair<string, string>>(); _sections[section] = items; _order.Add(section); }
            for (int i = 0; i < items.Count; i++) if (string.Equals(items[i].Key, name, StringComparison.OrdinalIgnoreCase)) { items[i] = new KeyValuePair<string, string>(items[i].Key, value); return; }
            items.Add(new KeyValuePair<string, string>(name, value));
        }
        public void Set(string section, string name, bool value) { Set(section, name, value ? "True" : "False"); }
        public void Set(string section, string name, int value) { Set(section, name, value.ToString(CultureInfo.InvariantCulture)); }
        /// <summary>
        /// The "0.####" format keeps at most four decimals, so 1.23456f is written as 1.2346 and 2f
        /// as 2.
        /// </summary>
        public void Set(string section, string name, float value) { Set(section, name, value.ToString("0.####", CultureInfo.InvariantCulture)); }
        public void Save(string path, string header)
        {
            var b = new StringBuilder(); b.Append("; ").Append(header).Append("\r\n");
            foreach (var section in _order)
            {
                b.Append("\r\n[").Append(section).Append("]\r\n");
                foreach (var kv in _sections[section]) b.Append(kv.Key).Append('=').Append(kv.Value).Append("\r\n");
            }
            // The text is written to a ".tmp" file first and then moved over the target, so a
            // failure during writing leaves the existing file unchanged.
            var tmp = path + ".tmp"; File.WriteAllText(tmp, b.ToString(), new UTF8Encoding(false));
            if (File.Exists(path)) File.Delete(path); File.Move(tmp, path);
        }
    }
}
