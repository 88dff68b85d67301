using Common.Settings;

namespace Common.Extensions
{
    /// <summary>
    /// Saving of the app's files.
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// Writes <paramref name="settings"/> to the settings file.
        /// </summary>
        public static void Save(EnrolmentAppSettings settings)
        {
            settings?.Save();
        }
    }
}
