/*
 * Drives the updater screen that runs before the main window. On the first Loaded event a
 * one-second background-priority timer fires once and runs LoadData, which builds the
 * UpdaterViewModel off the UI thread. If the view model reports an error, the error panel is shown
 * and the user leaves with the Continue button. Otherwise LaunchUpdater starts the external
 * updater and polls until the main executable's last-write time changes. Closing the window then
 * either restarts the app, when _needRestartApp is set, or opens a new MainWindow.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.ViewModels;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Humanizer;
using Telerik.Windows.Controls;
using static Common.Log;

namespace AdmissionsPlus.Views.Windows
{
    public partial class UpdaterWindow
    {
        public UpdaterViewModel UpdaterViewModel;
        private DispatcherTimer _loadingTimer;
        private bool _isDataLoaded;
        /// <summary>
        /// Set only when the main executable's write time has changed. OnClosing reads it to choose
        /// between restarting and opening the main window.
        /// </summary>
        private bool _needRestartApp;

        #region Methods

        private async void LoadData()
        {
            Event("Loading data");

            await Task.Run(() => UpdaterViewModel = new UpdaterViewModel());

            DataContext = UpdaterViewModel;

            _isDataLoaded = true;

            // On the error path LaunchUpdater is never called, so _needRestartApp stays false and
            // Continue leads to the main window.
            if (UpdaterViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
            {
                await 1.Seconds().Sleep();

                BdrMainOverlay.Hide(false);
                OvcLoading.HideLoading();

                TxblErrorMessage.Text = UpdaterViewModel.ErrorMessage;

                BdrError.Show();

                Event("Loaded data");

                return;
            }

            await 1.Seconds().Sleep();

            BdrMainOverlay.Hide(false);
            OvcLoading.HideLoading();

            _isDataLoaded = true;

            Event("Loaded data");

            LaunchUpdater();
        }

        private void InitTimers()
        {
            Event("Initializing timers");

            _loadingTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = 1.Seconds() };

            _loadingTimer.Tick += LoadingTimer_OnTick;
            _loadingTimer.Start();
        }

        private async void LaunchUpdater()
        {
            Event("Launching Updater");

            SpnWarning.Show();

            TxblMessages.Text = "Just a moment, we're improving your Pelvania Enrolment App experience";

            PgbProgress.IsIndeterminate = true;
            PgbProgress.Value = 40;

            var mainAppPath = Path.Combine(Session.ExecutingLocation, "Pelvania Enrolment App.exe");
            // The write time is taken before launching so that a different value later shows the
            // executable was rewritten; ToFileTime gives a comparable long tick count.
            long previousModifiedTime = File.GetLastWriteTime(mainAppPath).ToFileTime();

            bool result = false;
            // If App.LaunchUpdater returns false, polling is skipped and the failure message below
            // is shown at once.
            await Task.Run(() => result = App.LaunchUpdater());

            if (result)
            {
                int counter = 0;

                // counter counts only seconds spent after the updater process is gone, because the
                // running-process branch continues without adding to it. Up to 301 such checks (0
                // through 300) are made, and time spent waiting for the updater process itself has
                // no limit.
                while (counter <= 300)
                {
                    try
                    {
                        if (Process.GetProcessesByName("Pelvania Enrolment App Updater").Any())
                        {
                            await 1.Seconds().Sleep();

                            continue;
                        }

                        // A missing executable uses up one counted second and is checked again.
                        if (File.Exists(mainAppPath).Equals(false))
                        {
                            await 1.Seconds().Sleep();

                            counter++;

                            continue;
                        }

                        var modifiedTime = File.GetLastWriteTime(mainAppPath).ToFileTime();

                        // Equal timestamps mean no change yet, so the loop waits a second and
                        // checks again. Any difference is treated as a successful update.
                        if (previousModifiedTime != modifiedTime)
                        {
                            _needRestartApp = true;

                            Event("App updated to the newer version");

                            TxblMessages.FontWeight = FontWeights.Medium;
                            TxblMessages.Foreground = SharedConstants.COLOR_GREEN;
                            TxblMessages.Text = "Updated successfully";

                            await 1.Seconds().Sleep();

                            TxblMessages.Text = "The Pelvania Enrolment App will now be restarted";

                            await 1.Seconds().Sleep();

                            // Close raises OnClosing, which restarts the app because
                            // _needRestartApp is now set.
                            Close();

                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failed process or file queries are logged and fall through to the
                        // counted one-second wait below.
                        Event("Cannot check app version", ex, SharedEnums.LogLevel.Warn);
                    }

                    await 1.Seconds().Sleep();

                    counter++;
                }
            }

            // Reached when the launch returned false or the counter passed 300 without a change in
            // write time.
            TxblMessages.FontWeight = FontWeights.Medium;
            TxblMessages.Foreground = SharedConstants.COLOR_RED;
            TxblMessages.Text = "Updated failed";

            await 2.Seconds().Sleep();

            Event("Opening Main screen");

            Event("Closed");
            // _needRestartApp is false here, so OnClosing opens a new MainWindow.
            Close();
        }

        #endregion Methods

        public UpdaterWindow()
        {
            InitializeComponent();

            Event("Initialized");

            OvcLoading.SwitchMode(SharedEnums.LoadingMode.FullyVertical, true);
            OvcLoading.UpdateTitle("Pelvania Enrolment Updater");

            SpnWarning.Hide();

            TxblCurrentYear.Text = DateTime.Now.Year.ToString();
            TxblMessages.Text = "Click the button below to update the Pelvania Enrolment App to the latest version";
            PgbProgress.IsIndeterminate = false;
            PgbProgress.Value = 0;
        }

        #region Events

        private void UpdaterWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Later Loaded events do not start another load.
            if (_isDataLoaded)
                return;

            Event("Loaded");

            OvcLoading.ShowLoading("Loading update data");

            InitTimers();
        }

        private void UpdaterWindow_OnClosing(object sender, CancelEventArgs e)
        {
            Event("Closing");

            if (_needRestartApp)
            {
                Event("Restarting the Pelvania Enrolment App");

                // Returning here skips opening a MainWindow when the app is being restarted.
                App.Restart();

                return;
            }

            Event("Opening the main screen");

            var window = new MainWindow();

            // The cancel flag is never set, so the close goes ahead after the new main window is
            // shown.
            Hide();
            window.Show();
        }

        private void BtnContinue_OnClick(object sender, RoutedEventArgs e)
        {
            Event("Button Continue is OnClick");

            // Closing runs OnClosing, which opens the main window unless a restart is pending.
            Close();
        }

        private void LoadingTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                // Same one-shot pattern as the settings page: if stopping throws, a new timer is
                // started, and LoadData still runs right after.
                _loadingTimer.Stop();
                _loadingTimer = null;
            }
            catch (Exception ex)
            {
                Event("Loading timer crashed. Try to initialize again", ex, SharedEnums.LogLevel.Error);

                InitTimers();
            }

            LoadData();
        }

        #endregion Events
    }
}
