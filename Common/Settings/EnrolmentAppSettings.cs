using System;
using System.IO;
using System.Net;
using Common.Extensions;
using Common.Helpers;
using Newtonsoft.Json;

namespace Common.Settings
{
    /// <summary>
    /// The app's settings on this machine, kept as JSON in settings.json in the app data folder
    /// (<see cref="WindowHelpers.AppDataFolder"/>). Secrets (proxy password, token) are stored encrypted.
    /// </summary>
    public class EnrolmentAppSettings
    {
        #region Fields

        private const string SETTINGS_FILE_NAME = "settings.json";

        private static EnrolmentAppSettings _instance;

        #endregion

        #region Properties

        /// <summary>
        /// The settings loaded from the settings file on first use; defaults when there is no readable file.
        /// </summary>
        public static EnrolmentAppSettings Instance => _instance ??= Load();

        /// <summary>
        /// Full path of the settings file.
        /// </summary>
        public static string FilePath => Path.Combine(WindowHelpers.AppDataFolder, SETTINGS_FILE_NAME);

        /// <summary>
        /// The saved school sign-in; null until the first sign-in.
        /// </summary>
        public AdmissionsPlusSetting AdmissionsPlusCredential { get; set; }

        /// <summary>
        /// The proxy to connect through; null for none.
        /// </summary>
        public ProxySetting Proxy { get; set; }

        /// <summary>
        /// Version of the app that last ran.
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Folder of the local database chosen by the user; empty for the default.
        /// </summary>
        public string DatabaseDirectory { get; set; }

        /// <summary>
        /// True to sync with the staging live sync servers.
        /// </summary>
        public bool? IsLiveSyncStaging { get; set; }

        /// <summary>
        /// True to use the staging enrolment servers.
        /// </summary>
        public bool? IsStaging { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The proxy of <see cref="Proxy"/>, with its password decrypted; null when no proxy host is set. A malformed
        /// host throws <see cref="UriFormatException"/>.
        /// </summary>
        public WebProxy GetProxy()
        {
            if (Proxy == null || Proxy.Host.IsNullOrWhiteSpace())
            {
                return null;
            }

            var proxy = Proxy.Port.IsNullOrWhiteSpace() ? new WebProxy(Proxy.Host) : new WebProxy(Proxy.Host, int.Parse(Proxy.Port));
            if (Proxy.Username.IsNotNullOrWhiteSpace())
            {
                proxy.UseDefaultCredentials = false;
                proxy.Credentials = new NetworkCredential(Proxy.Username, Proxy.Password.Decrypt());
            }

            return proxy;
        }

        /// <summary>
        /// Writes the settings to the settings file.
        /// </summary>
        public void Save()
        {
            try
            {
                Directory.CreateDirectory(WindowHelpers.AppDataFolder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot save the settings to {FilePath}", ex);
            }
        }

        private static EnrolmentAppSettings Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    return JsonConvert.DeserializeObject<EnrolmentAppSettings>(File.ReadAllText(FilePath)) ?? new EnrolmentAppSettings();
                }
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot load the settings from {FilePath}", ex);
            }

            return new EnrolmentAppSettings();
        }

        #endregion

        #region Classes

        /// <summary>
        /// A proxy server; the password is stored encrypted.
        /// </summary>
        public class ProxySetting
        {
            public string Host { get; set; }
            public string Port { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
        }

        /// <summary>
        /// The school sign-in; the token is stored encrypted.
        /// </summary>
        public class AdmissionsPlusSetting
        {
            public string Email { get; set; }
            public string Token { get; set; }
            public string Url { get; set; }
        }

        #endregion
    }
}
