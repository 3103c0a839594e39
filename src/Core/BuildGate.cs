using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using GTA;

namespace JalraNix.IVVaultMenu.Core
{
    /// <summary>
    /// Reads the game build from <c>status.json</c> in the shared ivvault folder, or from the game executable's
    /// version when the file has none, and allows the menu only on a tested build.
    /// </summary>
    internal static class BuildGate
    {
        private const string StatusFile = "status.json";

        private const string Executable = "GTAIV.exe";

        /// <summary>The tested builds used when the status file lists none.</summary>
        private static readonly string[] BuiltInTested = { "1.2.0.59" };

        /// <summary>Decides whether the current build is a tested one; the file's contents are treated as untrusted text.</summary>
        public static BuildGateResult Check()
        {
            // The status file sits in the same ivvault folder as the log.
            string statusPath = Path.Combine(Log.IvVaultDir, StatusFile);
            string build = null;
            List<string> tested = null;
            string source = Executable;
            try
            {
                if (File.Exists(statusPath))
                {
                    string json = File.ReadAllText(statusPath);
                    build = StringField(json, "gameBuild");
                    tested = StringArray(json, "testedBuilds");
                    // The source names the status file only when it supplied the build. A tested
                    // list from the file is still used when the build comes from the executable.
                    if (build != null) source = StatusFile;
                }
            }
            catch (Exception ex) { Log.Write("status.json could not be read: " + ex.Message); }

            // Falls back to the executable when the file is missing, unreadable or has no dotted
            // gameBuild.
            if (build == null) build = ExecutableBuild();
            // A missing or empty list in the file means the built-in list.
            if (tested == null || tested.Count == 0) tested = new List<string>(BuiltInTested);

            var result = new BuildGateResult { Build = build ?? "unknown", Source = source };
            // An unreadable build is always refused.
            if (build == null)
                result.Reason = "the game build could not be read";
            else if (!tested.Contains(build))
                result.Reason = "build " + build + " is not in the tested list (" + string.Join(", ", tested) + ")";
            else
                result.Allowed = true;
            return result;
        }

        /// <summary>Falls back to the binary's own version resource when no status file could be read.</summary>
        private static string ExecutableBuild()
        {
            try
            {
                string file = Game.ExecutableFile;
                // When the reported executable path is empty or missing, the executable in the
                // install folder is tried.
                if (string.IsNullOrEmpty(file) || !File.Exists(file)) file = Path.Combine(Game.InstallFolder, Executable);
                FileVersionInfo v = FileVersionInfo.GetVersionInfo(file);
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
                    v.FileMajorPart, v.FileMinorPart, v.FileBuildPart, v.FilePrivatePart);
            }
            catch (Exception ex)
            {
                Log.Write("GTAIV.exe version could not be read: " + ex.Message);
                return null;
            }
        }

        /// <summary>A dotted version out of the file, or nothing; the value is data and is only ever shown.</summary>
        private static string StringField(string json, string name)
        {
            // Only a value of 1–40 digits and dots matches; any other value gives null. The first
            // occurrence of the field wins.
            var match = Regex.Match(json, "\"" + name + "\"\\s*:\\s*\"([0-9.]{1,40})\"");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>Every quoted dotted version between the block's brackets.</summary>
        private static List<string> StringArray(string json, string name)
        {
            // The block ends at the first closing bracket. Items that are not dotted versions are
            // skipped, and "[]" yields an empty list, which Check treats as none.
            System.Text.RegularExpressions.Match block = Regex.Match(json, "\"" + name + "\"\\s*:\\s*\\[([^\\]]*)\\]");
            if (!block.Success) return null;

            var found = new List<string>();
            foreach (System.Text.RegularExpressions.Match item in Regex.Matches(block.Groups[1].Value, "\"([0-9.]{1,40})\""))
                found.Add(item.Groups[1].Value);
            return found;
        }
    }

    /// <summary>The game build, where it was read from and whether the menu may run on it.</summary>
    internal sealed class BuildGateResult
    {
        public bool Allowed;
        public string Build;
        public string Source;
        public string Reason;
    }
}
