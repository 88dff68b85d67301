using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Views.Windows;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Settings;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus
{
    /// <summary>
    /// The program's start: loads the settings into the session, opens the splash screen and keeps the
    /// application alive between windows (it shuts down only explicitly).
    /// </summary>
    public partial class App : Application
    {
        #region <----- PROPERTIES ----->

        /// <summary>
        /// The updater is another program, installed beside this one.
        /// </summary>
        private const string UpdaterFileName = "Pelvania Enrolment App Updater.exe";

        private static bool _isExiting;

        /// <summary>
        /// The signed-in main window; it registers itself when loaded.
        /// </summary>
        public static new MainWindow MainWindow { get; set; }

        public static EnrolmentAppSettings AppSettings { get; set; }

        public static AppTracking AppTracking { get; set; }

        #endregion <----- PROPERTIES ----->

        #region <----- METHODS ----->

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Log.Event("Starting Pelvania Enrolment App");

            Session.Initialize();
            AppSettings = EnrolmentAppSettings.Instance;
            // The staging or live host, as sign-out sets it, so a school URL saved at sign-in reads back after either.
            Session.ApiUrlSuffix = AppSettings.IsStaging.ToBoolean() == true ? ".enrolment-staging.example/" : ".enrolment.example/";
            Session.DatabaseDirectory = AppSettings.DatabaseDirectory.IsNotNullOrEmpty() ? AppSettings.DatabaseDirectory : WindowHelpers.GetAppDataRoamingPath("Data");
            // The saved school's live-sync server, which the update check and support tickets use before sign-in.
            Session.CurrentSchoolDomain = (AppSettings.AdmissionsPlusCredential?.Url ?? string.Empty).ToSchoolDomain();
            if (Session.CurrentSchoolDomain.IsNotNullOrWhiteSpace())
            {
                Session.SchoolLiveSyncApiUrl = $"https://{Session.CurrentSchoolDomain}{(AppSettings.IsLiveSyncStaging.ToBoolean() ? ".staging-sync.example/" : ".live-sync.example/")}";
            }
            AppTracking = new AppTracking();

            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.UnloadedEvent, new RoutedEventHandler(Window_OnUnloaded));

            new SplashWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _isExiting = true;
            Log.Event("Closing Pelvania Enrolment App");
            base.OnExit(e);
        }

        /// <summary>
        /// The reinstall screen is the last window on its path, so closing it ends the program. A main window
        /// that closes without shutting down (sign-out, inactivity timeout) is followed by a new, signed-out one.
        /// </summary>
        private static void Window_OnUnloaded(object sender, RoutedEventArgs e)
        {
            switch (sender)
            {
                case ReinstallWindow _:
                    Current.Shutdown();
                    break;
                case MainWindow window when window == MainWindow:
                    MainWindow = null;
                    Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!_isExiting)
                        {
                            new MainWindow().Show();
                        }
                    }));
                    break;
            }
        }

        /// <summary>
        /// Free physical memory in MB.
        /// </summary>
        public static ulong AvailableRam()
        {
            var status = new MemoryStatus { Length = (uint)Marshal.SizeOf<MemoryStatus>() };
            if (!GlobalMemoryStatusEx(ref status))
            {
                Log.Event("Cannot read the available memory", LogLevel.Warning);
                return ulong.MaxValue;
            }

            return status.AvailablePhysical / 1024 / 1024;
        }

        /// <summary>
        /// The update check at start, for the updater installed beside the program.
        /// </summary>
        public static UpdaterResponseCodes CheckForUpdates()
        {
            return UpdaterViewModel.CheckForUpdates(Path.Combine(Session.ExecutingLocation, UpdaterFileName));
        }

        /// <summary>
        /// Starts the updater; false when it isn't installed or can't start.
        /// </summary>
        public static bool LaunchUpdater()
        {
            try
            {
                var updaterPath = Path.Combine(Session.ExecutingLocation, UpdaterFileName);
                if (!File.Exists(updaterPath))
                {
                    Log.Event($"Cannot find the updater: {updaterPath}", LogLevel.Warning);
                    return false;
                }

                return Process.Start(new ProcessStartInfo(updaterPath) { UseShellExecute = true }) != null;
            }
            catch (Exception ex)
            {
                Log.Event("Cannot launch the updater", ex);
                return false;
            }
        }

        /// <summary>
        /// Starts the program again and ends this instance.
        /// </summary>
        public static void Restart()
        {
            Process.Start(new ProcessStartInfo(Environment.ProcessPath) { UseShellExecute = true });
            Current.Shutdown();
        }

        /// <summary>
        /// Closes every snackbar that is showing.
        /// </summary>
        public static void HideSnackBars()
        {
            foreach (var snackbar in Session.ActiveSnackbars.ToList())
            {
                snackbar.IsActive = false;
            }
        }

        #endregion <----- METHODS ----->

        #region <----- NATIVE ----->

        [StructLayout(LayoutKind.Sequential)]
        private struct MemoryStatus
        {
            public uint Length;
            public uint MemoryLoad;
            public ulong TotalPhysical;
            public ulong AvailablePhysical;
            public ulong TotalPageFile;
            public ulong AvailablePageFile;
            public ulong TotalVirtual;
            public ulong AvailableVirtual;
            public ulong AvailableExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatus buffer);

        #endregion <----- NATIVE ----->
    }
}
