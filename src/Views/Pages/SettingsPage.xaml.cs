/*
 * Loads this page's data once, after a delay. On the first Loaded event a one-second
 * background-priority dispatcher timer starts, and its first tick discards the timer and runs
 * LoadData. LoadData puts a message on the main window's loading overlay, checks RbtnGeneral,
 * builds the SettingsViewModel off the UI thread, binds it, makes sure the main window's activity
 * timer runs, then hides the overlays. _isDataLoaded stops later Loaded events from starting
 * another load. The header radio buttons switch between the General and Others grids by their
 * position in the header panel.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.ViewModels;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Models;
using Common.Shared;
using MaterialDesignThemes.Wpf;
using Humanizer;
using static Common.Log;

namespace AdmissionsPlus.Views.Pages
{
    public partial class SettingsPage
    {
        public SettingsViewModel SettingsViewModel;

        #region Fields

        private const string MESSAGE_LOADING = "Loading Settings page data";

        private DispatcherTimer _loadingTimer;
        private bool _isDataLoaded;

        #endregion Fields

        #region Methods

        private async Task LoadData()
        {
            Event("Loading data");

            App.MainWindow.OvcLoading.UpdateMessage(MESSAGE_LOADING, SharedEnums.MessageType.Standard);

            RbtnGeneral.Check();

            await TimeSpan.Zero.Sleep();

            // The view model is built on a thread-pool thread so its constructor doesn't block the
            // UI, and DataContext is then set back on the UI thread after the await.
            await Task.Run(() => SettingsViewModel = new SettingsViewModel());

            DataContext = SettingsViewModel;

            _isDataLoaded = true;

            // The activity timer and tracking start only when the timer is not already enabled, so
            // loading again does not restart it.
            if ((App.MainWindow.ActivityTimer?.IsEnabled).ToBoolean().Equals(false))
            {
                App.MainWindow.ActivityTimer?.Start();
                App.MainWindow.TrackActivity();
            }

            BdrMainOverlay.Hide(false);

            App.MainWindow.OvcLoading.UpdateTitle("Settings");

            await 300.Milliseconds().Sleep();

            App.MainWindow.OvcLoading.HideLoading();

            // Clearing the flag after the notification means a refresh is announced only once.
            if (Session.IsRefreshing)
            {
                NotificationHelpers.ShowNotification("Settings", "Refresh successfully");

                Session.IsRefreshing = false;
            }

            Event("Loaded data");
        }

        private void InitTimers()
        {
            Event("Initializing timers");

            // Background priority runs the tick below input and rendering work, and the one-second
            // interval gives the page time to appear before loading begins.
            _loadingTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = 1.Seconds() };

            _loadingTimer.Tick += LoadingTimer_OnTick;
            _loadingTimer.Start();
        }

        #endregion Methods

        #region Sections

        /// <summary>
        /// Position of the last handled header button; -1 means none yet, so the first Checked
        /// event always passes the repeat guard.
        /// </summary>
        private int _lastStepIndex = -1;

        #endregion Sections

        public SettingsPage()
        {
            InitializeComponent();

            Event("Initialized");
        }

        #region Events

        private void SettingsPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the page is shown again; once data is loaded no new timer
            // is made.
            if (_isDataLoaded)
                return;

            Event("Loaded");

            InitTimers();
        }

        private void SettingsPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Event("Unloaded");

            SnackbarHelpers.Untrack(SnbSettings);
        }

        private async void LoadingTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                // Stopping and clearing the timer makes the load run once. If this throws, a new
                // timer is started, but LoadData is still awaited below.
                _loadingTimer.Stop();
                _loadingTimer = null;
            }
            catch (Exception ex)
            {
                Event("Loading timer crashed. Try to initialize again", ex, SharedEnums.LogLevel.Error);

                InitTimers();
            }

            await LoadData();
        }

        private void RbtnSettings_OnChecked(object sender, RoutedEventArgs e)
        {
            Event("RadioButton Settings is OnChecked");

            // Position in SpnSettingsHeaders picks the grid: 0 shows GrdGeneral, 1 shows
            // GrdOthers. Any other index is still stored but changes nothing visible.
            var currentStepIndex = SpnSettingsHeaders.Children.IndexOf((RadioButton)sender);

            if (_lastStepIndex == currentStepIndex)
                return;

            _lastStepIndex = currentStepIndex;

            Event($"RadioButton Settings is OnChecked with index: {_lastStepIndex}");

            switch (_lastStepIndex)
            {
                case 0:
                    GrdGeneral.Show();
                    GrdOthers.Hide(false);

                    break;
                case 1:
                    GrdGeneral.Hide(false);
                    GrdOthers.Show();

                    break;
            }
        }

        #endregion Events
    }
}
