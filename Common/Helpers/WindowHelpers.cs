using System;
using System.IO;
using System.Linq;

namespace Common.Helpers
{
    /// <summary>
    /// Where the app keeps its files on this machine.
    /// </summary>
    public static class WindowHelpers
    {
        private const string APP_DATA_FOLDER_NAME = "Pelvania Enrolment App";

        /// <summary>
        /// The app's folder under the roaming app data (settings, logs, the default database). Settable so another
        /// location (e.g. a test folder) can be used.
        /// </summary>
        public static string AppDataFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APP_DATA_FOLDER_NAME);

        /// <summary>
        /// Path of <paramref name="parts"/> inside <see cref="AppDataFolder"/>. The folder is created when missing:
        /// the path itself, or its parent when the last part is a file name.
        /// </summary>
        public static string GetAppDataRoamingPath(params string[] parts)
        {
            var path = Path.Combine(new[] { AppDataFolder }.Concat(parts).ToArray());
            var folder = Path.HasExtension(path) ? Path.GetDirectoryName(path) : path;
            Directory.CreateDirectory(folder);
            return path;
        }
    }
}
