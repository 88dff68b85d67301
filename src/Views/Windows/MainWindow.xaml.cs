/*
 * Runs the application's main shell: it drives startup, signing in and choosing an application
 * form and staff member, swaps the Enrolment and Settings pages from the sidebar, and handles
 * sign-out, staff switching, the inactivity timeout and resetting the local database. The Loaded
 * event arms a one-second timer whose tick runs LoadData. LoadData and InitializeData chain
 * CheckConnectionSettings, CheckDatabase, DownloadData, SignIn, SelectApplicationForm and
 * SelectStaff, and stop at the first step that returns false; that step has already shown its
 * error block and retry link on the welcome panel. These steps share the loading overlay
 * OvcLoading, the welcome panel's error borders, the flags on MainViewModel and the static
 * Session. Input seen by the pre-process handler restarts ActivityTimer, and its tick offers to
 * extend the session or signs the user out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AdmissionsPlus.Helpers;
using static AdmissionsPlus.Helpers.Enums;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using AdmissionsPlus.Views.Controls;
using AdmissionsPlus.Views.Dialogs;
using AdmissionsPlus.Views.Pages;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Humanizer;
using MaterialDesignThemes.Wpf;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using Point = System.Windows.Point;

namespace AdmissionsPlus.Views.Windows
{
    /// <summary>
    /// Main window of the application.
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Created on a worker thread in LoadData and then used as the DataContext. The startup
        /// steps read its flags (NeedDatabaseCreation, IsDatabaseLocked, NeedDownloadData,
        /// HasDatabaseLoadError) and its ErrorMessage.
        /// </summary>
        public MainViewModel MainViewModel;
        /// <summary>
        /// Read by Refresh and ResetDatabase. ResetDatabase checks the server status only while
        /// this is set, and sets it to null after the database file has been moved away.
        /// </summary>
        public EnrolmentViewModel EnrolmentViewModel;
        public EnrolmentProcessDialog EnrolmentProcessDialog;
        public Student CurrentStudent;
        /// <summary>
        /// Copied from MainViewModel.GradeQualifications each time SelectStaff runs.
        /// </summary>
        public List<Qualification> GradeQualifications { get; set; }
        public List<ReceivedDate> ReceivedDates { get; set; }
        /// <summary>
        /// While this is true and the Enrolment screen is current, clicking another sidebar item
        /// asks for confirmation first. Opening any screen sets it back to false.
        /// </summary>
        public bool IsInProgress;
        /// <summary>
        /// While true, the inactivity tick stops the timer and stops tracking input, then returns
        /// without showing the timeout dialog or signing out.
        /// </summary>
        public bool IsSyncing;
        public SharedEnums.LoadingMode LoadingMode;
        public string LoadingTitle;
        /// <summary>
        /// Inactivity countdown with an interval of Session.AppTimeOut minutes. Every counted input
        /// restarts it. Sign-out, closing and window teardown set it to null, so the input handler
        /// and later ticks find nothing to restart.
        /// </summary>
        public DispatcherTimer ActivityTimer;
        public bool EnableOfferContract { get; set; }

        /// <summary>
        /// Pointer position recorded when the inactivity timer last fired. A mouse event with no
        /// buttons pressed at exactly this position is not counted as activity.
        /// </summary>
        private Point _inactiveMousePosition = new Point(0, 0);
        /// <summary>
        /// Runs from the moment the user chooses to skip the reconnection prompt. NotifyTeacher
        /// stays silent until it shows 10 minutes.
        /// </summary>
        private Stopwatch _stopWatch;
        /// <summary>
        /// One-shot timer: its first tick stops it, discards it and calls LoadData.
        /// </summary>
        private DispatcherTimer _loadingTimer;
        /// <summary>
        /// Snapshot of each top-level sidebar item's expanded flag, taken after a key-driven expand
        /// or collapse and reapplied when the pane reopens.
        /// </summary>
        private List<(RadNavigationViewItem radNavigationViewItem, bool isExpanded)> _menuStates;
        /// <summary>
        /// Name of the screen currently shown. A new selection with the same name is ignored. It is
        /// emptied on database reset and before SelectStaff reselects Enrolment, so the next
        /// selection always builds a page.
        /// </summary>
        private string _currentMenu = string.Empty;

        /// <summary>
        /// Guard so NotifyTeacher does not open a second prompt while one is already in progress.
        /// </summary>
        private bool _isShowingNotification;
        /// <summary>
        /// Set when the user picks "don't show again" on the reconnection prompt, and cleared after
        /// the user picks the sign-in option.
        /// </summary>
        private bool _isNotificationSkipped;
        /// <summary>
        /// Set by any key press in the sidebar. Expand and collapse events take a new snapshot of
        /// menu states only while it is set, and UpdateMenuItemsStatus clears it.
        /// </summary>
        private bool _isMenuClicking;
        /// <summary>
        /// Tells the closing handler that this is a sign-out, so it skips the quit confirmation and
        /// the application shutdown.
        /// </summary>
        private bool _isSignOut;
        /// <summary>
        /// Set once sign-in succeeds. After that, a repeated Loaded event does not restart the
        /// startup sequence.
        /// </summary>
        private bool _isDataLoaded;

        public MainWindow()
        {
            InitializeComponent();

            Log.Event("Initialized");

            // Puts the overlay in full mode before the window is shown, so the loading screen
            // covers everything until startup finishes.
            OvcLoading.SwitchMode(SharedEnums.LoadingMode.Full);
            LoadingMode = SharedEnums.LoadingMode.Full;
            LoadingTitle = "Pelvania Enrolment App";
        }

        #region "Events - Window"
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised again when the window re-enters the visual tree. Once sign-in
            // has succeeded, this prevents a second startup run and a second set of timers.
            if (_isDataLoaded)
            {
                return;
            }

            Log.Event("Loaded");

            // Registers this window as App.MainWindow. ResetDatabase reaches controls and view
            // models through this reference, and the closing handler treats a null value as "close
            // without asking".
            App.MainWindow = this;

            OvcLoading.ShowLoading("Pelvania Enrolment App", "Loading data");

            // Loading is not started here. It is deferred to the first tick of a one-second timer
            // at Background dispatcher priority, which runs after the window has had a chance to
            // render the overlay.
            InitTimers();
        }

        /// <summary>
        /// Subscribed only between TrackActivity and UntrackActivity. Each mouse, keyboard or touch
        /// input that counts stops and restarts the inactivity countdown.
        /// </summary>
        private void MainWindow_OnPreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            try
            {
                var currentInput = e.StagingItem.Input;
                // Any other kind of input is ignored and leaves the countdown running.
                if (!(currentInput is MouseEventArgs) && !(currentInput is KeyboardEventArgs) && !(currentInput is TouchEventArgs))
                {
                    return;
                }
                var currentMouse = e.StagingItem.Input as MouseEventArgs;

                // ignore mouse move without any button pressed? (also e.g. when running over a button)
                if (currentMouse != null && currentMouse.LeftButton == MouseButtonState.Released &&
                    currentMouse.RightButton == MouseButtonState.Released &&
                    currentMouse.MiddleButton == MouseButtonState.Released &&
                    currentMouse.XButton1 == MouseButtonState.Released && currentMouse.XButton2 == MouseButtonState.Released && _inactiveMousePosition == currentMouse.GetPosition(this))
                {
                    return;
                }

                // The timer is null after sign-out or closing, so there is nothing to restart.
                if (ActivityTimer == null)
                {
                    return;
                }

                // Stopping and then starting a DispatcherTimer resets its countdown to the full
                // interval.
                ActivityTimer.Stop();
                ActivityTimer.Start(); // restart timer
            }
            catch (Exception ex)
            {
                Log.Event("Cannot detect user input", ex);
            }

        }

        /// <summary>
        /// A close triggered by sign-out, or a close before App.MainWindow was registered, goes
        /// through without confirmation. Otherwise the user is asked to confirm: declining cancels
        /// the close, and accepting stops the inactivity timer and shuts down the whole
        /// application.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (_isSignOut || App.MainWindow == null)
            {
                ActivityTimer?.Stop();
                ActivityTimer = null;
                return;
            }

            var dialog = new ConfirmQuitDialog();
            dialog.ShowModal();

            var result = dialog.GetResult().ToBoolean();

            if (!result)
            {
                // Setting Cancel keeps the window open, and the timers keep running.
                e.Cancel = true;
                return;
            }

            ActivityTimer?.Stop();

            Log.Event("Closing application");

            System.Windows.Application.Current.Shutdown();
        }

        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            // Removes this window from the shared list of window layers. The Contains check makes
            // this a no-op when the window was never added.
            if (SharedObjects.WindowLayers.Contains(this))
            {
                SharedObjects.WindowLayers.Remove(this);
            }
        }

        private void MainWindow_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While the loading overlay is showing, key presses are marked handled in the preview
            // stage, so they never reach the controls underneath.
            if (OvcLoading.IsShowing)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region "Events - Topbar"
        private async void BtnRefresh_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Refresh is OnClick.");

            await Refresh();
        }

        private void BtnUserInfo_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button UserInfo clicked.");

            // A second click on the user-info button acts as a toggle and closes the panel.
            if (GrdUserInfoOverlay.IsVisible)
            {
                HideOverlayPanels();
                return;
            }

            // Passing the user-info grid keeps it from being hidden, while every header tag is
            // still reset. This button's tag is then set to the active style.
            HideOverlayPanels(GrdUserInfoOverlay);

            BtnUserInfo.Tag = "HeaderItemActive";
            GrdUserInfoOverlay.Show();
        }
        #endregion

        #region "Events - Navigation User Info"
        private void BtnKnowledgeBase_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button KnowledgeBase clicked.");

            HideOverlayPanels();

            try
            {
                Log.Event("Opened Pelvania Enrolment App knowledge base url.");
                // Opens the knowledge-base address through the shell, so the default handler for
                // the link runs. A failure is only logged.
                Process.Start(new ProcessStartInfo("https://api.enrolment.example/api/sims_apis_v2/sims_app_knowledge_base_url") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open Pelvania Enrolment App knowledge base url.", ex);
            }
        }

        private void BtnFeedback_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Feedback clicked.");

            // The tag shows the active style from before the feedback dialog opens until after it
            // returns.
            BtnFeedback.Tag = "HeaderItemActive";
            new RaiseTicketDialog(SharedEnums.FeedbackType.Suggestion).ShowModal();
            BtnFeedback.Tag = "HeaderItemInactive";
        }

        private void BtnDownloadData_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button DownloadData clicked.");

            SnbMain.ShowMessage("Coming soon!");
        }

        private async void BtnApplicationFormSettings_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button ApplicationFormSettings clicked.");

            HideOverlayPanels();

            // Forcing the dialog lets the user change a form that is already chosen. Cancelling
            // returns false, and nothing else changes.
            if (!SelectApplicationForm(true))
            {
                return;
            }

            // Refreshes only when an Enrolment page is present under the sidebar. Passing true
            // skips the refresh confirmation dialog.
            if (NvSidebar.FindChildByType<EnrolmentPage>() != null)
            {
                await Refresh(true);
            }

            HideOverlayPanels();
        }

        private void BtnStaffSettings_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button StaffSettings clicked.");

            // Forced, so the staff dialog opens even when a staff member is already set. The
            // result is not used.
            SelectStaff(true);
        }
        #endregion

        #region "Events - Navigation Sidebar"
        private void NvSidebar_OnPaneOpened(object sender, RoutedEventArgs e)
        {
            Log.Event("Side bar opened.");

            // The pane can open before LoadData has created the list, so an empty list is created
            // here.
            if (_menuStates == null)
            {
                _menuStates = new List<(RadNavigationViewItem radNavigationViewItem, bool isExpanded)>();
            }

            foreach (var navigationViewItem in NvSidebar.Items)
            {
                if (!(navigationViewItem is RadNavigationViewItem menuItem))
                {
                    continue;
                }

                // FirstOrDefault over a list of value tuples returns a default tuple for an item
                // with no snapshot, so that item is collapsed.
                menuItem.IsExpanded = _menuStates.FirstOrDefault(mi => mi.radNavigationViewItem == menuItem).isExpanded;
            }
        }

        private void NvSidebar_OnPaneClosed(object sender, RoutedEventArgs e)
        {
            Log.Event("Side bar close.");

            // When the pane collapses, the small version label and school logo are shown in its
            // place.
            TxblSmallAppVersion.Show();
            BdrSmallSchoolLogo.Show();
        }

        private void NvSidebar_OnItemExpanded(object sender, RoutedEventArgs e)
        {
            Log.Event("Side bar item expanded.");

            // Expansions set by code, such as the restore on pane open, do not overwrite the
            // snapshot, because only a key press in the sidebar sets the flag.
            if (!_isMenuClicking)
            {
                return;
            }

            UpdateMenuItemsStatus();
        }

        private void NvSidebar_OnItemCollapsed(object sender, RoutedEventArgs e)
        {
            Log.Event("Side bar item collapsed.");

            if (!_isMenuClicking)
            {
                return;
            }

            UpdateMenuItemsStatus();
        }

        private void NvSidebar_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key press marks the next expand or collapse as user-driven.
            _isMenuClicking = true;

            // Because && binds tighter than ||, Escape is always swallowed, while Space is
            // swallowed only when it comes from a navigation item or from the navigation view
            // itself.
            if (e.Key == Key.Escape || e.Key == Key.Space && (e.OriginalSource is RadNavigationViewItem || e.OriginalSource is RadNavigationView))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs before the selection changes, so it can keep the user on the Enrolment screen while
        /// work there is in progress.
        /// </summary>
        private void NvSidebar_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is FrameworkElement originalSource))
            {
                return;
            }

            // A click usually lands on a child element of the item's template, so the code walks
            // up the tree to find the enclosing navigation item.
            var navItem = originalSource as RadNavigationViewItem ?? originalSource.ParentOfType<RadNavigationViewItem>();
            if (navItem == null)
            {
                return;
            }

            // Only top-level items go through this check. Clicks on nested sub-items are never
            // intercepted here.
            if (!NvSidebar.Items.Contains(navItem))
            {
                return;
            }

            var nviContent = navItem.Content as DependencyObject;
            if (nviContent == null)
            {
                return;
            }

            // The label is either the content itself or the first TextBlock found inside the
            // content.
            var currentMenu = (nviContent as TextBlock) ?? nviContent.FindChildByType<TextBlock>();
            // Clicking the screen that is already shown needs no confirmation.
            if (_currentMenu == currentMenu.Text)
            {
                return;
            }

            // do not allow to change screen if current screen is doing something
            if (_currentMenu == "Enrolment")
            {
                var isInProgress = IsInProgress;

                if (isInProgress)
                {
                    Log.Event("Switching to menu " + currentMenu.Text + " while working in progress on menu " + _currentMenu);

                    var dialog = new ConfirmDialog("You are in the process of updating data. Are you sure you want to leave?", "Confirm", "Confirm", "Cancel");
                    dialog.ShowModal();

                    var result = dialog.GetResult().ToBoolean();

                    if (!result)
                    {
                        // Marking the event handled stops the click from reaching the item, so the
                        // selection stays on Enrolment.
                        e.Handled = true;
                        return;
                    }

                    // After the user confirms, the clicked item is selected directly.
                    NvSidebar.SelectedIndex = NvSidebar.Items.IndexOf(navItem);
                }
            }
        }

        /// <summary>
        /// Builds a new page whenever the selected item maps to a screen name different from the
        /// current one. The name comes from a TextBlock tagged "MenuItem" for top-level items, or
        /// from the content string for a sub-item of a top-level item.
        /// </summary>
        private async void NvSidebar_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count <= 0)
            {
                return;
            }

            // Items that are not navigation items are marked handled and ignored.
            if (!(e.AddedItems[0] is RadNavigationViewItem selectedItem))
            {
                e.Handled = true;
                return;
            }

            BtnRefresh.Enable();
            BtnApplicationFormSettings.Enable();
            BtnStaffSettings.Enable();

            var currentMenu = string.Empty;
            if (NvSidebar.Items.Contains(selectedItem))
            {
                var nviContent = selectedItem.FindChildByTag<TextBlock>("MenuItem");
                if (nviContent != null)
                {
                    currentMenu = nviContent.Text;
                }
            }
            else
            {
                foreach (RadNavigationViewItem item in NvSidebar.Items)
                {
                    var contains = item != null && item.Items.Count != 0 && item.Items.Contains(selectedItem);
                    if (contains)
                    {
                        currentMenu = selectedItem.Content.ToString();
                    }
                }
            }

            // Reselecting the same screen keeps the existing page and its state.
            if (currentMenu == _currentMenu)
            {
                return;
            }

            // The name is stored before the overlay is shown, so the loading message and the log
            // name the new screen.
            _currentMenu = currentMenu;

            OvcLoading.SwitchMode(SharedEnums.LoadingMode.Full);
            OvcLoading.ShowLoading("Pelvania Enrolment App", $"Opening {_currentMenu} screen", null);
            Log.Event("Side bar menu selected item changed: " + _currentMenu + ".");

            // sleep so that user can see the loading icon while switching screens
            await Common.Helpers.ThreadHelpers.Sleep();

            var mainContainer = new Grid { Background = SharedConstants.COLOR_BACKGROUND };
            mainContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(64) });
            mainContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100.0, GridUnitType.Star) });

            // Only "Enrolment" and "Settings" build a page. Any other name, including an empty
            // one, only hides the overlay and leaves the container as it was.
            switch (_currentMenu)
            {
                case "Enrolment":
                {
                    // The chained assignment sets both the tracked screen name and the visible
                    // page title to the same text.
                    App.AppTracking.CurrentScreen = TxblPageTitle.Text = "Enrolment";

                    // The page height is the sidebar height minus the 64-unit header, for example
                    // 900 gives 836.
                    var page = new EnrolmentPage { Tag = "Enrolment", Height = NvSidebar.Height - 64 };
                    BdrPageContainer.Child = page;
                    // A Z-index of 9999 draws the page above anything else in its panel.
                    Panel.SetZIndex(page, 9999);
                    break;
                }
                case "Settings":
                {
                    App.AppTracking.CurrentScreen = TxblPageTitle.Text = "Settings";

                    var page = new SettingsPage { Tag = "Settings", Height = NvSidebar.Height - 64 };
                    BdrPageContainer.Child = page;
                    Panel.SetZIndex(page, 9999);
                    break;
                }

                default:
                    OvcLoading.HideLoading();
                    return;
            }

            // Opening a screen clears the in-progress flag, so leaving it does not prompt until
            // something sets the flag again.
            IsInProgress = false;
            Log.Event("Opening " + _currentMenu + " screen.");
        }
        #endregion

        #region "Events - Overlays Panel"
        private void GrdMain_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press whose source is not a FrameworkElement still closes the overlays.
            if (!(e.OriginalSource is FrameworkElement originalSource))
            {
                HideOverlayPanels();
                return;
            }

            // do not close snackbar
            if (originalSource.FindParentByType<Snackbar>() != null)
            {
                return;
            }

            HideOverlayPanels();
        }

        private async void GrdAbout_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOverlayPanels();

            Log.Event("Grid About is OnPreviewMouseLeftButtonDown.");

            try
            {
                Log.Event("Opened About dialog.");
                var dialog = new AboutDialog();
                dialog.ShowModal();

                // When the About dialog asks for the connection settings, this is handled as a
                // request to reset the local database.
                var needResetDatabase = dialog.NeedOpenConnectionSettings;
                if (needResetDatabase)
                {
                    // stop all sync process first
                    OvcLoading.ShowLoading("Resetting database...");
                    // Any exception thrown by the reset is caught below and only logged.
                    await StopSyncAndResetDatabase();
                }
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open About dialog", ex);
            }
        }

        private void GrdOpenWebsite_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideOverlayPanels();

            Log.Event("Grid OpenWebsite is OnPreviewMouseLeftButtonDown.");

            try
            {
                Log.Event("Opened Admissions+ website.");
                // Opens the school's API address from the session through the shell.
                Process.Start(new ProcessStartInfo(Session.SchoolApiUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open Admissions+ website", ex);
            }
        }
        #endregion

        #region "Events - Welcome Panel"
        private async void TxblConnectionSettings_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock ConnectionSettings is OnPreviewMouseLeftButtonDown");

            // Retry link on the welcome panel. It reruns the whole connection, reset, download,
            // sign-in, form and staff chain.
            await InitializeData();
        }

        /// <summary>
        /// Retry link shown after sign-in is cancelled. It repeats only the last three startup
        /// steps, and like LoadData it marks data as loaded once sign-in succeeds.
        /// </summary>
        private void TxblSignInError_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock SignInError is OnPreviewMouseLeftButtonDown");

            if (!SignIn())
            {
                return;
            }

            _isDataLoaded = true;

            if (!SelectApplicationForm())
            {
                return;
            }

            if (!SelectStaff())
            {
                return;
            }

            Log.Event("Loaded data");
        }

        /// <summary>
        /// Retry link for the application-form step. The staff step follows only when a form is
        /// chosen.
        /// </summary>
        private void TxblApplicationFormError_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock ApplicationFormError is OnPreviewMouseLeftButtonDown");

            if (!SelectApplicationForm())
            {
                return;
            }

            SelectStaff();
        }

        private void TxblStaffError_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock StaffError is OnPreviewMouseLeftButtonDown");

            SelectStaff();
        }
        #endregion

        #region "Events - Timers"
        private void LoadingTimer_OnTick(object sender, EventArgs e)
        {
            // The timer is one-shot: the first tick discards it. If stopping it fails, fresh
            // timers are built, and LoadData still runs in both cases.
            try
            {
                _loadingTimer.Stop();
                _loadingTimer = null;
            }
            catch (Exception ex)
            {
                Log.Event("Loading timer crashed. Try to initialize again", ex);

                InitTimers();
            }

            LoadData();
        }

        /// <summary>
        /// Fires after Session.AppTimeOut minutes without counted input.
        /// </summary>
        private void ActivityTimer_OnTick(object sender, EventArgs e)
        {
            // do not run event when window is exiting
            if (System.Windows.PresentationSource.FromVisual(this) == null || !IsLoaded)
            {
                ActivityTimer?.Stop();
                ActivityTimer = null;
                return;
            }

            // Records the pointer position so that mouse events from a pointer resting there are
            // not taken as activity later.
            _inactiveMousePosition = Mouse.GetPosition(this);

            Log.Event("Show expire dialog due to inactivity");

            // Stops the countdown and input tracking before any dialog opens, so input inside the
            // dialog cannot restart the timer behind it.
            ActivityTimer?.Stop();
            UntrackActivity();

            if (IsSyncing)
            {
                return;
            }

            var dialog = new SessionTimeoutDialog();
            dialog.ShowModal();

            var result = dialog.GetResult().ToBoolean();
            // When the user chooses to stay signed in, input tracking resumes and the countdown
            // restarts from its full interval.
            if (result)
            {
                Log.Event("User selects to stay signed in");

                TrackActivity();
                ActivityTimer?.Start(); // restart timer

                return;
            }

            Log.Event($"App idles for {Session.AppTimeOut} minutes");
            Log.Event("App signs out automatically");

            // The session is cleared as the sign-out menu clears it.
            Session.Initialize();
            // The staging setting picks between the staging and production API host suffixes. A
            // null AppSettings gives null, which is not equal to true, so the production suffix is
            // used.
            Session.ApiUrlSuffix = App.AppSettings?.IsStaging.ToBoolean() == true ? ".enrolment-staging.example/" : ".enrolment.example/";

            // Makes OnClosing skip the quit confirmation and the application shutdown.
            _isSignOut = true;

            ActivityTimer?.Stop();
            // Setting the timer to null means no later input handler or tick can restart it.
            ActivityTimer = null;

            // sign out
            // sometimes the MainWindow has stopped its lifetime!!! so we need a try catch
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Log.Event("Cannot close application properly", ex);
            }
        }
        #endregion

        #region "Events - Sign out and sign in"
        /// <summary>
        /// Signing out means confirming, clearing the session, restoring the API suffix and closing
        /// this window. The flag set below keeps the closing handler from asking again or shutting
        /// down.
        /// </summary>
        private void BdrSignOut_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border SignOut clicked.");

            HideOverlayPanels();

            var dialog = new ConfirmDialog("Do you want to sign out?", "Confirm", "Sign out");
            dialog.ShowModal();

            if (!dialog.GetResult().ToBoolean())
            {
                return;
            }

            Session.Initialize();
            Session.ApiUrlSuffix = App.AppSettings?.IsStaging.ToBoolean() == true ? ".enrolment-staging.example/" : ".enrolment.example/";

            Log.Event("Signed out.");
            Log.Event("Opening Sign in screen.");

            _isSignOut = true;

            ActivityTimer?.Stop();
            ActivityTimer = null;

            Close();
        }
        #endregion

        #region "Events - Current Staff"
        /// <summary>
        /// Switches staff without closing the window. After confirmation it stops the Enrolment
        /// timers, clears the user's session fields and returns the shell to its welcome state,
        /// then runs sign-in, the form step and the staff step again.
        /// </summary>
        private async void BdrCurrentStaff_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border CurrentStaff is OnPreviewMouseLeftButtonDown");

            var dialog = new ConfirmDialog("Are you sure you want to log out?\nThis will end your current session so you can either log in again or switch to a different staff account.");
            dialog.ShowModal();

            if (!dialog.GetResult().ToBoolean())
            {
                return;
            }

            OvcLoading.ShowLoading();
            await ThreadHelpers.Sleep();

            // All the changes run on the UI thread through Dispatcher.Invoke. The worker task only
            // waits for them, and awaiting it resumes this handler once they are done.
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    // Finds the page shown in the sidebar content so its timers can be stopped
                    // before the page is detached.
                    var mainContainer = NvSidebar.Content as Grid;
                    var currentMenu = mainContainer?.FindChildByType<BasePage>();
                    if (currentMenu?.Tag as string == "Enrolment")
                    {
                        var enrolmentPage = currentMenu as EnrolmentPage;
                        enrolmentPage?.StopAllTimers();
                    }

                    // Only the user's identity fields are cleared. The chosen application form
                    // stays in the session, so the later form step passes through without a dialog
                    // while it is still set.
                    Session.UserToken = string.Empty;
                    Session.UserEmail = string.Empty;
                    Session.UserName = string.Empty;
                    Session.CurrentStaff = null;

                    BdrPageContainer.Child = new Grid();

                    // Clearing the selection makes SelectStaff select Enrolment again and build a
                    // fresh page.
                    NvSidebar.SelectedIndex = -1;

                    TxblUserEmail.Text = "Pelvania Enrolment App";

                    BdrCurrentStaff.Hide();

                    BdrDisconnectedConnection.Hide();
                    BdrPoorConnection.Hide();
                    BdrFairConnection.Hide();
                    BdrExcellentConnection.Hide();

                    GrdWelcome.Show();
                    SpnError.Hide();

                    BtnRefresh.Disable();
                    BtnApplicationFormSettings.Disable();
                    BtnStaffSettings.Disable();

                    BdrConnectionSettings.Hide();
                    BdrDownloadData.Hide();
                    BdrSignInError.Hide();
                    BdrApplicationFormError.Hide();

                    // The menu stays locked until sign-in succeeds again.
                    NviEnrolment.Disable();
                    NviSettings.Disable();
                });
            });

            await ThreadHelpers.Sleep();

            HideOverlayPanels();
            OvcLoading.HideLoading();

            // Each step below hides the overlay on its own failure path, and the chain stops at
            // the first step that returns false.
            if (!SignIn())
            {
                return;
            }

            OvcLoading.ShowLoading();

            if (!SelectApplicationForm())
            {
                return;
            }

            OvcLoading.ShowLoading();

            SelectStaff();
        }
        #endregion

        #region "Methods - Loading data"
        /// <summary>
        /// Async void, started from the loading-timer tick. It runs the full startup chain,
        /// re-showing the overlay between steps, and returns at the first failing step, leaving
        /// that step's error block and retry link visible.
        /// </summary>
        private async void LoadData()
        {
            Log.Event("Loading data");
            Log.All($"Application version: {Assembly.GetExecutingAssembly().GetName().Version}");

            _menuStates = new List<(RadNavigationViewItem radNavigationViewItem, bool isExpanded)>();

            // The view model is constructed on a worker thread. The DataContext is assigned after
            // the await, back on the UI thread.
            await Task.Run(() =>
            {
                MainViewModel = new MainViewModel();
            });

            DataContext = MainViewModel;

            TxblUserEmail.Text = "Pelvania Enrolment App";

            OvcLoading.UpdateMessage("Checking available memory", SharedEnums.MessageType.Info);
            await Common.Helpers.ThreadHelpers.Sleep();

            // Low memory only produces a warning, and loading continues.
            if (App.AvailableRam() < Helpers.Constants.APP_MINIMUM_AVAILABLE_RAM)
            {
                new LowComputerMemoryWarningDialog().ShowModal();
            }

            // Returns true at once unless a new database has to be created.
            if (!await CheckConnectionSettings())
            {
                return;
            }

            OvcLoading.ShowLoading();
            OvcLoading.SwitchMode(SharedEnums.LoadingMode.Full);
            OvcLoading.UpdateTitle("Pelvania Enrolment App");

            // When the database file is locked, the user must choose another file path or the
            // application shuts down.
            if (MainViewModel.IsDatabaseLocked)
            {
                var dialog = new ChangeDatabaseFilePathDialog();
                dialog.ShowModal();

                if (!dialog.GetResult().ToBoolean())
                {
                    // Return right after Shutdown, so the rest of the chain does not run during
                    // shutdown.
                    System.Windows.Application.Current.Shutdown();
                    return;
                }

                // The new path is treated as a fresh database, so the repeated connection check
                // goes through the reset and the connection dialog.
                MainViewModel.IsDatabaseLocked = false;
                MainViewModel.NeedDatabaseCreation = true;

                if (!await CheckConnectionSettings())
                {
                    return;
                }

                OvcLoading.ShowLoading();
                OvcLoading.SwitchMode(SharedEnums.LoadingMode.Full);
                OvcLoading.UpdateTitle("Pelvania Enrolment App");
            }

            if (!CheckDatabase())
            {
                return;
            }

            if (!await DownloadData())
            {
                return;
            }

            if (!SignIn())
            {
                return;
            }

            _isDataLoaded = true;

            // The overlay is shown again before the form step. The form and staff steps hide it on
            // their own paths.
            OvcLoading.ShowLoading();

            if (!SelectApplicationForm())
            {
                return;
            }

            OvcLoading.ShowLoading();

            if (!SelectStaff())
            {
                return;
            }

            Log.Event("Loaded data");
        }

        /// <summary>
        /// Runs the same chain as LoadData without the memory check, the view-model creation or the
        /// overlay refresh between steps. The welcome-panel retry link calls it with a reset, and
        /// StopSyncAndResetDatabase calls it without one.
        /// </summary>
        private async Task InitializeData(bool needResetDatabase = true)
        {
            // Passing false skips only the reset. The connection dialog still opens when a new
            // database is needed.
            if (!await CheckConnectionSettings(needResetDatabase))
            {
                return;
            }

            OvcLoading.ShowLoading();
            OvcLoading.SwitchMode(SharedEnums.LoadingMode.Full);
            OvcLoading.UpdateTitle("Pelvania Enrolment App");

            if (MainViewModel.IsDatabaseLocked)
            {
                var dialog = new ChangeDatabaseFilePathDialog();
                dialog.ShowModal();

                if (!dialog.GetResult().ToBoolean())
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }

                MainViewModel.IsDatabaseLocked = false;
                MainViewModel.NeedDatabaseCreation = true;

                // The repeated check uses the default, so it does reset the database.
                if (!await CheckConnectionSettings())
                {
                    return;
                }
            }

            if (!CheckDatabase())
            {
                return;
            }

            if (!await DownloadData())
            {
                return;
            }

            if (!SignIn())
            {
                return;
            }

            _isDataLoaded = true;

            if (!SelectApplicationForm())
            {
                return;
            }

            if (!SelectStaff())
            {
                return;
            }

            Log.Event("Initialized data");
        }

        /// <summary>
        /// Returns true at once when no new database is needed or when the database is locked,
        /// since the caller handles the lock. Otherwise it can reset first, then opens the
        /// connection dialog. Success needs both reachable servers and a valid login, and it flags
        /// the data for download.
        /// </summary>
        private async Task<bool> CheckConnectionSettings(bool needResetDatabase = true)
        {
            if (!MainViewModel.NeedDatabaseCreation || MainViewModel.IsDatabaseLocked)
            {
                GrdWelcome.Hide();
                return true;
            }

            BdrPoorConnection.Hide();
            BdrFairConnection.Hide();
            BdrExcellentConnection.Hide();
            BtnApplicationFormSettings.Disable();
            NviEnrolment.Disable();
            NviSettings.Disable();

            // ResetDatabase runs only when a reset is wanted. In silent mode a missing database
            // file counts as success.
            if (needResetDatabase && !await ResetDatabase(true))
            {
                var errorDialog = new DatabaseErrorDialog(MainViewModel.ErrorMessage);
                errorDialog.ShowModal();

                // Choosing to retry calls this method again with the default reset. Retries
                // continue for as long as the user keeps choosing retry.
                if (errorDialog.GetResult().ToBoolean())
                {
                    return await CheckConnectionSettings();
                }

                // Failure state: the welcome panel shows only the connection-settings retry link.
                GrdWelcome.Show();
                SpnError.Show();
                BdrConnectionSettings.Show();
                BdrDownloadData.Hide();
                BdrSignInError.Hide();
                BdrApplicationFormError.Hide();
                HideOverlayPanels();
                OvcLoading.HideLoading();
                return false;
            }

            var dialog = new ConnectionSettingsDialog();
            dialog.ShowModal();

            // The version warnings appear whatever the connection outcome.
            CheckAppVersion(dialog.IsAppOutDated(), dialog.IsNewVersionAvailable());

            if (dialog.CanConnectToServers && dialog.IsValidLogin)
            {
                // A successful new connection requires a data download before sign-in.
                MainViewModel.NeedDownloadData = true;
                GrdWelcome.Hide();
                return true;
            }

            GrdWelcome.Show();
            SpnError.Show();
            BdrConnectionSettings.Show();
            BdrDownloadData.Hide();
            BdrSignInError.Hide();
            BdrApplicationFormError.Hide();
            HideOverlayPanels();
            OvcLoading.HideLoading();
            return false;
        }

        private void CheckAppVersion(bool isAppOutDated, bool isNewVersionAvailable)
        {
            // An out-of-date version takes precedence: only the deprecation warning is shown, and
            // the new-version notice is skipped.
            if (isAppOutDated)
            {
                new DeprecatedVersionWarningDialog().ShowModal();
                return;
            }

            if (isNewVersionAvailable)
            {
                new NewVersionAvailableDialog().ShowModal();
            }
        }

        private bool CheckDatabase()
        {
            // Passes unless the view model reported a load error. In that case the error text is
            // shown and the chain stops, without any retry block.
            if (!MainViewModel.HasDatabaseLoadError)
            {
                return true;
            }

            new LoadingDataErrorDialog(MainViewModel.ErrorMessage).ShowModal();
            return false;
        }

        /// <summary>
        /// Skipped unless a download is flagged. The download runs on a worker thread. A non-blank
        /// ErrorMessage afterwards, or an exception, shows the download retry block and returns
        /// false. Grade qualifications are loaded only after a successful download.
        /// </summary>
        private async Task<bool> DownloadData()
        {
            if (!MainViewModel.NeedDownloadData)
            {
                return true;
            }

            try
            {
                OvcLoading.UpdateMessage("Download data from Pelvania servers", SharedEnums.MessageType.Info);
                await Common.Helpers.ThreadHelpers.Sleep();

                await Task.Run(() =>
                {
                    MainViewModel.DownloadData();
                });

                if (MainViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
                {
                    GrdWelcome.Show();
                    SpnError.Show();
                    BdrConnectionSettings.Hide();
                    BdrDownloadData.Show();
                    BdrSignInError.Hide();
                    BdrApplicationFormError.Hide();
                    HideOverlayPanels();
                    OvcLoading.HideLoading();
                    return false;
                }

                GrdWelcome.Hide();
            }
            catch (Exception ex)
            {
                Log.Event("Cannot download data", ex);
                SnbMain.ShowMessage("Cannot download data from Pelvania servers", SharedEnums.MessageType.Error);
                GrdWelcome.Show();
                SpnError.Show();
                BdrConnectionSettings.Hide();
                BdrDownloadData.Show();
                BdrSignInError.Hide();
                BdrApplicationFormError.Hide();
                HideOverlayPanels();
                OvcLoading.HideLoading();
                return false;
            }

            MainViewModel.LoadGradeQualifications();
            return true;
        }

        /// <summary>
        /// When no form is chosen and exactly one is available, that form is marked selected and
        /// saved without a dialog. With two or more forms the dialog opens. A forced dialog that is
        /// cancelled returns false and leaves the panels alone. A cancel during startup shows the
        /// form error block and locks the menu.
        /// </summary>
        private bool SelectApplicationForm(bool isForceOpen = false)
        {
            if (Session.CurrentApplicationForm == null && MainViewModel.ApplicationForms.HasExactlyCount(1))
            {
                MainViewModel.ApplicationForms.First().IsSelected = true;
                MainViewModel.SaveApplicationForm(MainViewModel.ApplicationForms.First());
            }

            // When a form is set in the session and the dialog is not forced, the step passes
            // without a dialog.
            if (Session.CurrentApplicationForm != null && !isForceOpen)
            {
                OvcLoading.HideLoading();
                return true;
            }

            var dialog = new ApplicationFormSettingsDialog();
            dialog.ShowModal();

            if (dialog.GetResult().ToBoolean())
            {
                GrdWelcome.Hide();
                BdrConnectionSettings.Hide();
                BdrDownloadData.Hide();
                BdrSignInError.Hide();
                BdrApplicationFormError.Hide();
                SpnError.Hide();
                BtnApplicationFormSettings.Enable();
                OvcLoading.HideLoading();
                return true;
            }

            if (isForceOpen)
            {
                OvcLoading.HideLoading();
                return false;
            }

            GrdWelcome.Show();
            SpnError.Show();
            BdrConnectionSettings.Hide();
            BdrDownloadData.Hide();
            BdrSignInError.Hide();
            BdrApplicationFormError.Show();
            OvcLoading.HideLoading();
            NviEnrolment.Disable();
            NviSettings.Disable();
            return false;
        }

        /// <summary>
        /// Refreshes the current page. It returns early unless the sidebar content is a Grid with
        /// at least two children and a BasePage inside. Unless a form switch triggered it, the user
        /// confirms first. Picking connection settings shows only that dialog; otherwise the
        /// dialog's choice decides whether all data is downloaded again.
        /// </summary>
        public async Task Refresh(bool isSwitchingApplicationForm = false)
        {
            HideOverlayPanels();

            if (!(NvSidebar.Content is Grid mainContainer))
            {
                return;
            }

            if (mainContainer.Children.Count < 2)
            {
                return;
            }

            var currentPage = mainContainer.FindChildByType<BasePage>();
            if (currentPage == null)
            {
                return;
            }

            Log.Event($"{currentPage.Tag}");

            var needDownloadAllData = false;
            if (!isSwitchingApplicationForm)
            {
                var dialog = new RefreshDataDialog();
                dialog.ShowModal();

                if (!dialog.GetResult().ToBoolean())
                {
                    return;
                }

                if (dialog.NeedOpenConnectionSettings)
                {
                    var connectionSettingsDialog = new ConnectionSettingsDialog();
                    connectionSettingsDialog.ShowModal();

                    CheckAppVersion(connectionSettingsDialog.IsAppOutDated(), connectionSettingsDialog.IsNewVersionAvailable());
                    return;
                }

                needDownloadAllData = dialog.NeedDownloadAllData;
            }

            // The Enrolment page's timers are stopped before its refresh, and a failed page
            // refresh ends the method.
            if (currentPage.Tag as string == "Enrolment" && currentPage is EnrolmentPage enrolmentPage)
            {
                enrolmentPage.StopAllTimers();

                if (!await enrolmentPage.RefreshPage(needDownloadAllData))
                {
                    return;
                }
            }

            try
            {
                var selectedIndex = NvSidebar.SelectedIndex;

                // The session's refreshing flag is raised before the screen is reselected.
                Session.IsRefreshing = true;

                // Selecting another index and then the original one makes the selection handler
                // see a change, so the page for the original item is rebuilt. For example, index 0
                // goes to 1 and back to 0; index 2 goes to 0 and back to 2.
                NvSidebar.SelectedIndex = NvSidebar.SelectedIndex == 0 ? 1 : 0;
                NvSidebar.SelectedIndex = selectedIndex;

                await Task.Run(() =>
                {
                    // These reloads run on a worker thread. Any exception from them is caught
                    // below and only logged.
                    EnrolmentViewModel.ReloadEnrolmentStatusData(false);
                    EnrolmentViewModel.LoadData();
                });

                Log.Event("Refreshed data successfully.");
            }
            catch (Exception ex)
            {
                Log.Event("Refreshed data failed.", ex);
            }

            OvcLoading.UpdateTitle("Pelvania Enrolment App");
        }

        /// <summary>
        /// Cancelling sign-in shows the sign-in error block and locks the menu. On success the menu
        /// is unlocked and the overlay shown. An out-of-date version then shows the deprecation
        /// warning and returns false, which stops the chain.
        /// </summary>
        private bool SignIn()
        {
            var dialog = new StaffSignInDialog();
            dialog.ShowModal();

            if (!dialog.GetResult().ToBoolean())
            {
                GrdWelcome.Show();
                SpnError.Show();
                BdrConnectionSettings.Hide();
                BdrDownloadData.Hide();
                BdrSignInError.Show();
                BdrApplicationFormError.Hide();
                NviEnrolment.Disable();
                NviSettings.Disable();
                HideOverlayPanels();
                OvcLoading.HideLoading();
                return false;
            }

            NviEnrolment.Enable();
            NviSettings.Enable();

            OvcLoading.SwitchMode(SharedEnums.LoadingMode.Full);
            OvcLoading.ShowLoading();

            if (dialog.IsAppOutDated())
            {
                new DeprecatedVersionWarningDialog().ShowModal();
                return false;
            }

            if (dialog.IsNewVersionAvailable())
            {
                new NewVersionAvailableDialog().ShowModal();
            }

            return true;
        }

        /// <summary>
        /// Shows the staff dialog when no staff member is set or when forced, except in offline
        /// mode. It returns true in every case; the dialog result only decides whether the snackbar
        /// appears. The method then unlocks the shell.
        /// </summary>
        public bool SelectStaff(bool isForceOpen = false)
        {
            var isStaffSelected = false;

            if ((Session.CurrentStaff == null || isForceOpen) && !Session.IsOfflineMode)
            {
                var dialog = new StaffSignInDialog();
                dialog.ShowModal();

                isStaffSelected = dialog.GetResult().ToBoolean();
            }

            // The grade list is copied from the view model on every call.
            GradeQualifications = MainViewModel.GradeQualifications;

            if (isStaffSelected)
            {
                SnbMain.ShowMessage("Current staff: " + Session.CurrentStaff?.FullName);
            }

            UpdateCurrentStaffInfo(Session.CurrentStaff?.FullName, Session.CurrentStaff?.Email);

            GrdWelcome.Hide();
            BdrConnectionSettings.Hide();
            BdrDownloadData.Hide();
            BdrSignInError.Hide();
            BdrApplicationFormError.Hide();
            SpnError.Hide();
            BtnStaffSettings.Enable();
            NviEnrolment.Enable();
            NviSettings.Enable();

            // With no selection, clearing the menu name and the index guarantees that selecting
            // Enrolment counts as a change and builds the page. The overlay stays up while that
            // page opens.
            if (NvSidebar.SelectedIndex < 0)
            {
                _currentMenu = string.Empty;
                NvSidebar.SelectedIndex = -1;
                NvSidebar.SelectedItem = NviEnrolment;
                HideOverlayPanels();
                OvcLoading.ShowLoading();
            }
            else
            {
                OvcLoading.HideLoading();
            }

            HideOverlayPanels();
            return true;
        }
        #endregion

        #region "Methods - Database"
        /// <summary>
        /// Stops the Enrolment page's background processes and then resets the database. On success
        /// it flags creation, download and form selection, shows the connection block, optionally
        /// shows the administrator notice, and reruns the startup chain without a second reset.
        /// </summary>
        public async Task StopSyncAndResetDatabase(bool isForceReset = false)
        {
            var enrolmentPage = NvSidebar.FindChildByType<EnrolmentPage>();
            enrolmentPage?.StopSyncProcess();
            enrolmentPage?.StopRecalculateStudentDataProcess();
            enrolmentPage?.StopReDownloadColdDataProcess();
            enrolmentPage?.StopReUploadStudentDataProcess();
            enrolmentPage?.StopCheckEmbargo();

            // The sync flag is cleared before the reset and again on its failure path.
            Session.IsSyncing = false;

            if (!await ResetDatabase())
            {
                Session.IsSyncing = false;
                LoadingHelpers.UpdateMessage(string.Empty, SharedEnums.MessageType.Info);
                OvcLoading.Hide();
                return;
            }

            MainViewModel.NeedDatabaseCreation = true;
            MainViewModel.NeedDownloadData = true;
            MainViewModel.NeedSelectApplicationForm = true;

            GrdWelcome.Show();
            SpnError.Show();
            BdrConnectionSettings.Show();
            BdrDownloadData.Hide();
            BdrSignInError.Hide();
            BdrApplicationFormError.Hide();
            HideOverlayPanels();

            // Used when the server status was reset by an administrator. It shows a single-button
            // notice before the new download.
            if (isForceReset)
            {
                new ErrorDialog(
                    "An administrator has reset the Enrolment Server status. To ensure your local data is fresh and accurate, please re-download the data now." + Environment.NewLine + "Thank you for your cooperation.",
                    "Important Update Required",
                    "PROCEED TO DOWNLOAD",
                    "",
                    "",
                    true).ShowModal();
            }

            // False is passed because the database file was just moved away. The connection dialog
            // still opens because creation is now flagged.
            await InitializeData(false);

            LoadingHelpers.UpdateMessage(string.Empty, SharedEnums.MessageType.Info);
            OvcLoading.Hide();
        }

        /// <summary>
        /// While the enrolment view model exists, the server must be reachable first. The method
        /// then moves local.db into a Backup folder as backup_yyyyMMdd_HHmmss.db, clears the
        /// session's school, staff and form, drops the view model and initializes a new database.
        /// Silent mode treats a missing file as success, shows no snackbar on a name clash and
        /// skips the fatal dialog.
        /// </summary>
        private async Task<bool> ResetDatabase(bool isSilentDelete = false)
        {
            if (App.MainWindow.EnrolmentViewModel != null)
            {
                var isServerConnected = false;

                App.MainWindow.OvcLoading.ShowLoading("Checking Pelvania server status...");
                await Common.Helpers.ThreadHelpers.Sleep();

                // The status check runs on a worker thread, and its result is captured through the
                // closure.
                await Task.Run(() => isServerConnected = App.MainWindow.EnrolmentViewModel.CheckAdmissionsPlusServerStatus());

                if (!isServerConnected)
                {
                    new UnreachableServerWarningDialog(true).ShowModal();

                    App.MainWindow.OvcLoading.ShowLoading("Pelvania server status is unreachable...");
                    await Common.Helpers.ThreadHelpers.Sleep();
                    App.MainWindow.OvcLoading.HideLoading();
                    return false;
                }
            }

            try
            {
                var errorMessage = string.Empty;
                var backupDirectory = Path.Combine(Session.DatabaseDirectory, "Backup");
                var databaseFilePath = Path.Combine(Session.DatabaseDirectory, "local.db");
                // The timestamp goes down to the second, so two resets within the same second
                // produce the same name. The existence check below rejects the second one.
                var backupFilePath = Path.Combine(backupDirectory, $"backup_{DateTime.Now:yyyyMMdd_HHmmss}.db");

                if (!File.Exists(databaseFilePath))
                {
                    if (isSilentDelete)
                    {
                        Session.ServerLastResetAt = null;
                        Session.ServerLastResetSettingsAt = null;
                        return true;
                    }

                    errorMessage = "The local database file is not available. Please restart the application and try again.";
                    Log.Event(errorMessage, SharedEnums.LogLevel.Error);
                    SnbMain.ShowMessage(errorMessage, SharedEnums.MessageType.Error);
                    return false;
                }

                if (!Directory.Exists(backupDirectory))
                {
                    Directory.CreateDirectory(backupDirectory);
                }

                if (File.Exists(backupFilePath))
                {
                    errorMessage = "A backup file with the new name already exists. Please try again.";
                    Log.Event(errorMessage, SharedEnums.LogLevel.Error);

                    if (!isSilentDelete)
                    {
                        SnbMain.ShowMessage(errorMessage, SharedEnums.MessageType.Error);
                    }

                    return false;
                }

                // The Enrolment page's timers are stopped before the page is detached.
                if (NvSidebar.Content is Grid mainContainer)
                {
                    var currentPage = mainContainer.FindChildByType<BasePage>();
                    if (currentPage?.Tag as string == "Enrolment")
                    {
                        var enrolmentPage = currentPage as EnrolmentPage;
                        enrolmentPage?.StopAllTimers();
                    }
                }

                // Clearing the menu name, the page container and the selection drops the
                // references to the current page before the file is moved.
                _currentMenu = string.Empty;
                BdrPageContainer.Child = null;
                NvSidebar.SelectedIndex = -1;

                // Forces a full collection and waits for finalizers, so released objects are
                // finalized before the file is moved.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // File.Move throws when the destination already exists, which the check above
                // rules out.
                File.Move(databaseFilePath, backupFilePath);

                Log.Event("Backup database file successfully");

                Session.CurrentSchoolDomain = string.Empty;
                Session.CurrentStaff = null;
                Session.CurrentApplicationForm = null;

                BdrCurrentStaff.Hide();

                EnrolmentViewModel = null;

                // A new context is created now that the old file has been moved, and database
                // initialization is forced on it.
                new DbContext(null).Dispose();
                new DbContext(null).Database.Initialize(true);

                // The server-reset timestamps are cleared, so the next reset check starts fresh.
                Session.ServerLastResetAt = null;
                Session.ServerLastResetSettingsAt = null;
                return true;
            }
            catch (Exception ex)
            {
                Log.Event("Cannot reset database file", ex);

                if (!isSilentDelete)
                {
                    var dialog = new ErrorDialog(
                        "An error occurred while attempting to reset the database." + Environment.NewLine + "Please contact your IT Manager for assistance. The application will now close.",
                        "Database Reset Failure",
                        "CLOSE PELVANIA ENROLMENT APP",
                        "",
                        "",
                        true);
                    // A non-silent failure is fatal: after the dialog the application shuts down,
                    // and false is still returned.
                    dialog.ShowDialog();

                    System.Windows.Application.Current.Shutdown();
                }

                return false;
            }
        }
        #endregion

        #region "Methods - UI"
        public void UpdateAppInfo()
        {
            // The assembly version is shown in short form in both labels. The ?? operator turns a
            // null result into an empty string.
            TxblAppVersion.Text = TxblSmallAppVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToShortForm() ?? string.Empty;

            TxblUserEmail.Text = Session.UserEmail;
            GrdOpenWebsite.ToolTip = Session.SchoolApiUrl;
            BtnUserInfo.ToolTip = Session.UserEmail;
        }

        public void UpdateCurrentStaffInfo(string staffName, string staffEmail)
        {
            // A null or blank name hides the current-staff badge and clears its text.
            if (staffName.IsNullOrWhiteSpace())
            {
                BdrCurrentStaff.Hide();
                TxblCurrentStaff.Text = string.Empty;
                return;
            }

            BdrCurrentStaff.Show();
            TxblCurrentStaff.Text = staffName;
        }

        /// <summary>
        /// Async void. It hides all four indicators and then shows the one for the given strength,
        /// all through Dispatcher.Invoke, so it can be called from any thread. Poor, Fair and
        /// Excellent each call NotifyTeacher first; Disconnected does not. A value outside these
        /// four leaves every indicator hidden.
        /// </summary>
        public async void UpdateServerIndicatorStatus(ServerConnectionStrength connectionStrength)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    BdrDisconnectedConnection.Hide();
                    BdrPoorConnection.Hide();
                    BdrFairConnection.Hide();
                    BdrExcellentConnection.Hide();

                    switch (connectionStrength)
                    {
                        case ServerConnectionStrength.Disconnected:
                            BdrDisconnectedConnection.Show();
                            break;
                        case ServerConnectionStrength.Poor:
                            NotifyTeacher();
                            BdrPoorConnection.Show();
                            break;
                        case ServerConnectionStrength.Fair:
                            NotifyTeacher();
                            BdrFairConnection.Show();
                            break;
                        case ServerConnectionStrength.Excellent:
                            NotifyTeacher();
                            BdrExcellentConnection.Show();
                            break;
                    }
                });
            });
        }

        /// <summary>
        /// Prompts for sign-in when the servers become reachable. It stays silent while a prompt is
        /// in progress, or when both the live-sync key and the secret are present, since &amp;&amp;
        /// binds tighter than ||. After "don't show again" it stays silent for 10 minutes: a skip
        /// at minute 0 silences calls at minute 4, and the prompt returns at minute 10 or later.
        /// </summary>
        private void NotifyTeacher()
        {
            const int skipMinutes = 10;

            if (_isShowingNotification || Session.LiveSyncApiKey.IsNotNullOrWhiteSpace() && Session.LiveSyncApiSecret.IsNotNullOrWhiteSpace())
            {
                return;
            }

            _isShowingNotification = true;

            // A skip with no running stopwatch keeps the prompt suppressed.
            if (_isNotificationSkipped && (_stopWatch == null || !_stopWatch.IsRunning))
            {
                _isShowingNotification = false;
                return;
            }

            if (_isNotificationSkipped && _stopWatch.Elapsed.TotalMinutes < skipMinutes)
            {
                _isShowingNotification = false;
                return;
            }

            var dialog = new ConfirmDialog(
                "We have detected that you're now able to connect to the Pelvania services." + Environment.NewLine + "Please sign in to view live updates from students and other teachers.",
                "Connection Restored",
                "SWITCH NOW",
                $"DON'T SHOW AGAIN FOR {skipMinutes} MINUTES");
            dialog.ShowModal();

            var result = dialog.GetResult();
            // A null result means the dialog was closed without a choice. No skip is recorded, so
            // the prompt can return on the next call.
            if (!result.HasValue)
            {
                _isShowingNotification = false;
                return;
            }

            // The second button returns false. It records the skip and starts timing the 10
            // minutes.
            if (result == false)
            {
                _isShowingNotification = false;
                _isNotificationSkipped = true;
                _stopWatch = new Stopwatch();
                _stopWatch.Restart();
                return;
            }

            var signInDialog = new StaffSignInDialog();
            signInDialog.ShowModal();

            // After a successful sign-in the indicator is set to Fair and the staff badge is
            // updated.
            if (signInDialog.GetResult().ToBoolean())
            {
                UpdateServerIndicatorStatus(ServerConnectionStrength.Fair);
                UpdateCurrentStaffInfo(Session.CurrentStaff?.FullName, Session.CurrentStaff?.Email);
            }

            // Picking the sign-in option clears any earlier skip, whether or not the sign-in then
            // succeeded.
            _isNotificationSkipped = false;
            _isShowingNotification = false;
        }

        private void InitTimers()
        {
            Log.Event("Initializing timers");

            // One-second one-shot timer that starts the loading chain.
            _loadingTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = 1.Seconds() };
            _loadingTimer.Tick += LoadingTimer_OnTick;
            _loadingTimer.Start();

            // Session.AppTimeOut minutes become the interval; for example, 30 gives 30 minutes.
            // The timer is created without being started, and it starts when the input handler
            // restarts it, which requires TrackActivity to have subscribed.
            ActivityTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = Session.AppTimeOut.Minutes() };
            ActivityTimer.Tick += ActivityTimer_OnTick;
        }

        private void UpdateMenuItemsStatus()
        {
            // Rebuilds the snapshot from scratch with every top-level item's current expansion,
            // then clears the key-driven flag.
            _menuStates.Clear();

            foreach (var navigationViewItem in NvSidebar.Items)
            {
                if (navigationViewItem is RadNavigationViewItem menuItem)
                {
                    _menuStates.Add((menuItem, menuItem.IsExpanded));
                }
            }

            _isMenuClicking = false;
        }

        /// <summary>
        /// Sets every header button's tag to inactive, hides the user-info panel unless it is the
        /// grid passed in, and hides the application's snackbars. Passing null hides the panel
        /// whenever it is visible.
        /// </summary>
        private void HideOverlayPanels(Grid grid = null)
        {
            BtnRefresh.Tag = "HeaderItemInactive";
            BtnKnowledgeBase.Tag = "HeaderItemInactive";
            BtnFeedback.Tag = "HeaderItemInactive";
            BtnUserInfo.Tag = "HeaderItemInactive";

            if (GrdUserInfoOverlay != grid && GrdUserInfoOverlay.IsVisible)
            {
                Log.Event("Hide UserInfoOverlay panel");
                GrdUserInfoOverlay.Hide();
            }

            App.HideSnackBars();
        }

        public void TrackActivity()
        {
            // Subscribes to application-wide input preprocessing. Calling this twice subscribes
            // the handler twice, and one UntrackActivity call then removes only one of the two.
            InputManager.Current.PreProcessInput += MainWindow_OnPreProcessInput;
        }

        public void UntrackActivity()
        {
            // Removing a handler that is not subscribed is a no-op.
            InputManager.Current.PreProcessInput -= MainWindow_OnPreProcessInput;
        }
        #endregion
    }
}
