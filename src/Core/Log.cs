using System;
using System.IO;
using GTA;

namespace JalraNix.IVVaultMenu.Core
{
    /// <summary>
    /// A small append-only log in the shared <c>ivvault</c> folder beside the game executable. One line per event
    /// is enough to say what ran and why something refused.
    /// </summary>
    internal static class Log
    {
        private const string FileName = "IVVaultMenu.log";

        /// <summary>The log is append-only, so past a point it is reset rather than grown forever.</summary>
        private const long MaxBytes = 256 * 1024;

        /// <summary>
        /// One lock serializes writers, so lines from different threads never interleave.
        /// </summary>
        private static readonly object Gate = new object();
        private static string _path;

        /// <summary>The shared folder, beside the game executable.</summary>
        public static string IvVaultDir
        {
            get
            {
                return Path.Combine(Game.InstallFolder, "ivvault");
            }
        }

        public static void Write(string message)
        {
            try
            {
                lock (Gate)
                {
                    // The path is set up on the first write only, so the size check runs once per
                    // process and the file can grow past MaxBytes during a session.
                    if (_path == null)
                    {
                        Directory.CreateDirectory(IvVaultDir);
                        _path = Path.Combine(IvVaultDir, FileName);

                        var existing = new FileInfo(_path);
                        if (existing.Exists && existing.Length > MaxBytes) existing.Delete();
                    }

                    // Timestamps are local time.
                    File.AppendAllText(_path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + message + Environment.NewLine);
                }
            }
            catch
            {
                // Logging must never be the thing that brings the mod down.
            }
        }
    }
}
