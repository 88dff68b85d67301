/*
 * Stops work on an outdated version of the app. It shows the running version next to the latest
 * version from the session and offers three buttons: raise a ticket, open the installer download
 * in the shell, or shut the application down. On Loaded it shows a loading overlay and starts a
 * one-second background timer. The timer's first tick stops it and calls LoadData, which fills the
 * greeting and version texts, hides the overlays and sets _isDataLoaded. That flag makes a later
 * Loaded event return at once, so the sequence never runs again.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using AdmissionsPlus.Helpers;
using Common;
using Common.Controls;
using Common.Extensions;
using static Common.Shared.SharedEnums;
using Humanizer;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    ///     Interaction logic for DeprecatedVersionWarningDialog.xaml
    /// </summary>
    public partial class DeprecatedVersionWarningDialog : BaseDialog
    {
        #region *** FIELDS ***

        private const string LatestVersionDownloadUrl = "https://downloads.example/enrolment-app/installer.exe";

        /// <summary>
        /// Holds a timer only between InitTimers and its first tick; the tick handler clears it.
        /// </summary>
        private DispatcherTimer _loadingTimer;

        #endregion *** FIELDS ***

        public DeprecatedVersionWarningDialog()
        {
            InitializeComponent();
            Log.Event("Initialized");
        }

        /// <summary>
        /// Set only at the end of LoadData.
        /// </summary>
        private bool _isDataLoaded;

        #region *** FORM EVENTS ***

        private void DeprecatedVersionWarningDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            // prevent loading twice
            if (_isDataLoaded)
            {
                return;
            }

            Log.Event("Loaded");

            // The overlay stays up for at least one timer interval, until LoadData hides it.
            OvcLoading.ShowLoading();
            InitTimers();
        }

        private void BtnRaiseTicket_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button RaiseTicket is OnClick");
            new RaiseTicketDialog(FeedbackType.NewVersionAvailable, true).ShowModal();
        }

        private void BtnCloseApp_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button CloseApp is OnClick");
            Log.Event("Pelvania Enrolment App will be shut down now");
            // Shutdown is requested first, and then this dialog is closed.
            Application.Current.Shutdown();
            Close();
        }

        private void BtnDownload_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Download is OnClick");

            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(LatestVersionDownloadUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot open url :{LatestVersionDownloadUrl}", ex, LogLevel.Error);
            }
        }

        private void LoadingTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                // Stopping and clearing the timer makes the tick fire once. If this throws, a new
                // timer is started, but LoadData below still runs on this tick.
                _loadingTimer.Stop();
                _loadingTimer = null;
            }
            catch (Exception ex)
            {
                Log.Event("Loading timer crashed. Try to initialize again", ex, LogLevel.Error);
                InitTimers();
            }

            LoadData();
        }

        #endregion *** FORM EVENTS ***

        #region *** FORM METHODS ***

        private void LoadData()
        {
            Log.Event("Loading data");

            var appVersion = Assembly.GetExecutingAssembly().GetName().Version;

            // A failed parse leaves latestVersion null, and it then falls back to the app version.
            // Missing parts parse as -1 and are clamped to 0. For example, "2.1" becomes 2.1.0.0.
            Version.TryParse(Session.AppLatestVersion, out var latestVersion);
            latestVersion = latestVersion == null
                ? appVersion
                : new Version(latestVersion.Major, latestVersion.Minor, Math.Max(latestVersion.Build, 0), Math.Max(latestVersion.Revision, 0));

            var fieldCount = appVersion != latestVersion && (appVersion.Revision > 0 || latestVersion.Revision > 0) ? 4 : 3;

            TxblGreetings.Text = $"Hello {Session.UserName},";
            TxblCurrentVersion.Text = $"({appVersion.ToString(fieldCount)})";
            TxblLatestVersion.Text = $"({latestVersion.ToString(fieldCount)})";

            BdrOverlay.Hide();
            OvcLoading.HideLoading();
            _isDataLoaded = true;
            Log.Event("Loaded data");
        }

        #endregion *** FORM METHODS ***

        #region *** METHODS ***

        private void InitTimers()
        {
            Log.Event("Initializing timers");

            // The timer runs at Background dispatcher priority, with a one-second interval built
            // by Humanizer's Seconds().
            _loadingTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = 1.Seconds(),
            };
            // Each call creates a new timer and subscribes the same tick handler to it.
            _loadingTimer.Tick += LoadingTimer_OnTick;
            _loadingTimer.Start();
        }

        #endregion *** METHODS ***
    }
}
