/*
 * Shows an update prompt that compares the running assembly's version with the session's latest
 * known version. On the first Loaded event it shows a loading overlay and starts a one-second
 * background-priority timer. That timer's tick discards the timer and calls LoadData, which fills
 * in the version and greeting texts, builds the release-notes view model on a worker thread, hides
 * the overlay and marks the data as loaded. The release-notes grid starts hidden; the
 * release-notes text opens it and its close button hides it again. Continue closes the dialog with
 * a true result that callers read through GetResult, while Download and Raise Ticket leave the
 * dialog open.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Views.Controls;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Shared;
using Humanizer;
using SharedEnums = Common.Shared.SharedEnums;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class NewVersionAvailableDialog : BaseDialog
    {
        /// <summary>
        /// The Download button opens this through the shell; if that fails, the error is logged and
        /// nothing else happens.
        /// </summary>
        private const string InstallerUrl = "https://downloads.example/enrolment-app/EnrolmentAppInstaller.exe";

        /// <summary>
        /// Stays null unless Continue is clicked, so closing the window any other way gives
        /// GetResult callers no result.
        /// </summary>
        private bool? _dialogResult = null;

        private DispatcherTimer _loadingTimer;

        /// <summary>
        /// Set at the end of LoadData and checked on Loaded, so a later Loaded event does not show
        /// the overlay and start the timer again.
        /// </summary>
        private bool _isDataLoaded;

        #region ========== Public methods ==========

        /// <summary>
        /// Get open close window result
        /// </summary>
        /// <returns></returns>
        public bool? GetResult()
        {
            return _dialogResult;
        }

        #endregion

        #region ========== Private methods ==========

        /// <summary>
        /// Load Data
        /// </summary>
        private async void LoadData()
        {
            Log.Event("Loading data");

            var currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            Version latestVersion;
            // TryParse leaves latestVersion null when the session value is missing or malformed,
            // and the next step then uses the current version, so no difference is shown.
            Version.TryParse(Session.AppLatestVersion, out latestVersion);
            latestVersion = latestVersion == null
                ? currentVersion
                : new Version(latestVersion.Major, latestVersion.Minor, Math.Max(latestVersion.Build, 0), Math.Max(latestVersion.Revision, 0));

            var needToFormatToString = currentVersion != latestVersion && (currentVersion.Revision > 0 || latestVersion.Revision > 0);

            TxblCurrentVersion.Text = TxblAppCurrentVersion.Text = currentVersion.ToString(needToFormatToString ? 4 : 3);
            TxblLatestVersion.Text = TxblAppLatestVersion.Text = latestVersion.ToString(needToFormatToString ? 4 : 3);

            TxblGreetings.Text = "Hello " + Session.UserName + ",";

            // The release notes list the changelog's versions, read off the UI thread as the updater window reads them.
            GrdAppVersions.DataContext = await Task.Run(() => new UpdaterViewModel());

            // The default message is shown, with the release notes and overlay hidden until the
            // user opens them.
            SpnDefaultMessage.Show();
            GrdAppVersions.Hide();
            BdrOverlay.Hide();

            OvcLoading.HideLoading();

            _isDataLoaded = true;

            Log.Event("Loaded data");
        }

        /// <summary>
        /// Init timers
        /// </summary>
        private void InitTimers()
        {
            Log.Event("Initializing timers");

            // One delayed tick at background priority lets the loading overlay render before
            // LoadData starts its work on the UI thread.
            _loadingTimer = new DispatcherTimer(DispatcherPriority.Background) {Interval = 1.Seconds()};
            _loadingTimer.Tick += LoadingTimer_OnTick;
            _loadingTimer.Start();
        }

        #endregion

        /// <summary>
        /// Init
        /// </summary>
        public NewVersionAvailableDialog()
        {
            InitializeComponent();
            Log.Event("Initialized");
        }

        /// <summary>
        /// On loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewVersionAvailableDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isDataLoaded)
            {
                return;
            }

            Log.Event("Loaded");

            OvcLoading.ShowLoading();
            InitTimers();
        }

        /// <summary>
        /// On click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRaiseTicket_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button RaiseTicket is OnClick");

            new RaiseTicketDialog(SharedEnums.FeedbackType.ReportProblem, true).ShowModal();
        }

        /// <summary>
        /// On click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnContinue_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Continue is OnClick");

            // Continue is the only action in this dialog that sets a result before closing.
            _dialogResult = true;
            Close();
        }

        /// <summary>
        /// On click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDownload_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Download is OnClick");

            try
            {
                Process.Start(new ProcessStartInfo(InstallerUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot open HelpUrl :{InstallerUrl}", ex, SharedEnums.LogLevel.Error);
            }
        }

        /// <summary>
        /// On click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCloseAppVersions_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button CloseAppVersions is OnClick");

            GrdAppVersions.Hide();
        }

        /// <summary>
        /// On tick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadingTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                // Stopping and dropping the timer makes it fire once per start, so LoadData runs
                // once.
                _loadingTimer.Stop();
                _loadingTimer = null;
            }
            catch (Exception exception)
            {
                Log.Event("Loading timer crashed. Try to initialize again", exception, SharedEnums.LogLevel.Error);
                InitTimers();
            }

            LoadData();
        }

        /// <summary>
        /// On mouse click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxblReleaseNotes_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock ReleaseNotes is OnPreviewMouseLeftButtonDown");

            GrdAppVersions.Show();
        }
    }
}
