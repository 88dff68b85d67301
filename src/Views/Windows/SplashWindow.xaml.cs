/*
 * Splash screen that runs startup checks and then picks which window replaces it. Loading starts a
 * one-second timer, and its first tick stops the timer and awaits LoadData. LoadData works on a
 * worker thread: it posts progress text through the dispatcher, stores the running assembly
 * version in the settings, configures the proxy and keeps the code returned by
 * App.CheckForUpdates. It then sets _isDataLoaded and closes the window. The Closing handler reads
 * the stored code, hides the splash and shows the updater, reinstall or main window while the
 * close goes ahead.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Settings;
using Common.Shared;
using Humanizer;
using System.Windows.Threading;

namespace AdmissionsPlus.Views.Windows
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashWindow : BaseWindow
    {
        private DispatcherTimer _loadingTimer;
        /// <summary>
        /// This flag is set once LoadData ends, whether its checks succeeded or failed. Loaded does
        /// not restart the timer after that, and Closing opens no window until it is true.
        /// </summary>
        private bool _isDataLoaded;
        private readonly EnrolmentAppSettings _appSettings;
        /// <summary>
        /// LoadData writes this on the worker thread, and the Closing handler reads it later to
        /// choose the next window.
        /// </summary>
        private SharedEnums.UpdaterResponseCodes _updaterResponseCodes;

        #region <----- INITIALIZERS ----->

        private void InitTimers()
        {
            Log.Event(Log.Me());
            // Background priority puts the tick behind pending input and layout work, with one
            // tick per second until it is stopped.
            _loadingTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = 1.Seconds()
            };
            _loadingTimer.Tick += LoadingTimer_OnTick;
            _loadingTimer.Start();
        }

        #endregion <----- INITIALIZERS ----->

        #region <----- METHODS ----->

        private async Task LoadData()
        {
            Log.Event(Log.Me());
            try
            {
                // The checks run on a thread-pool thread so the Thread.Sleep pauses do not freeze
                // the splash. Every text change goes through Dispatcher.Invoke because
                // TxblMessages belongs to the UI thread.
                await Task.Run(() =>
                {
                    #region <<Loading System Environment>>

                    Log.Event("Checking system requirements...");
                    Dispatcher.Invoke(() => TxblMessages.Text = "Checking system requirements...");
                    Thread.Sleep(500.Milliseconds());

                    #endregion <<Loading System Environment>>

                    #region <<Checking for version updating>>

                    Log.Event("Checking app version...");
                    Dispatcher.Invoke(() => TxblMessages.Text = "Checking app version...");
                    CheckAppVersion();
                    Thread.Sleep(500.Milliseconds());

                    #endregion <<Checking for version updating>>

                    #region <<Checking for database updating>>

                    Log.Event("Checking local database...");
                    Dispatcher.Invoke(() => TxblMessages.Text = "Checking local database...");
                    Thread.Sleep(500.Milliseconds());

                    #endregion <<Checking for database updating>>

                    #region <<Checking for updates>>

                    Log.Event("Checking for updates");
                    Dispatcher.Invoke(() => TxblMessages.Text = "Checking for updates...");

                    // The proxy is configured before App.CheckForUpdates runs. A
                    // UriFormatException thrown anywhere in this block is reported below as
                    // invalid proxy settings.
                    _appSettings.GetProxy().ConfigureProxy(true);

                    _updaterResponseCodes = App.CheckForUpdates();
                    // These cases only change the message and the pause length. The window that
                    // follows is chosen later from _updaterResponseCodes in
                    // SplashWindow_OnClosing.
                    switch (_updaterResponseCodes)
                    {
                        case SharedEnums.UpdaterResponseCodes.Disabled:
                            Thread.Sleep(500.Milliseconds());
                            Log.Event("Auto-Updater has been disabled!");

                            Log.Event("Starting Pelvania Enrolment App");
                            Dispatcher.Invoke(() => TxblMessages.Text = "Starting Pelvania Enrolment App");
                            Thread.Sleep(500.Milliseconds());
                            break;

                        case SharedEnums.UpdaterResponseCodes.PublicUpdateFound:
                            Log.Event("New version of A+ SIMS App found...");
                            Dispatcher.Invoke(() => TxblMessages.Text = "New version of the Pelvania Enrolment App found...");
                            Thread.Sleep(1.Seconds());

                            Log.Event("Starting Pelvania Enrolment Updater");
                            Dispatcher.Invoke(() => TxblMessages.Text = "Starting Pelvania Enrolment Updater");
                            Thread.Sleep(1.Seconds());
                            break;

                        // Both missing-files codes show the same message here and lead to the same
                        // branch when the window closes.
                        case SharedEnums.UpdaterResponseCodes.MissingSystemFiles:
                        case SharedEnums.UpdaterResponseCodes.MissingLocalDatabase:
                            Log.Event("Missing system files...");
                            Dispatcher.Invoke(() => TxblMessages.Text = $"Missing system files...");
                            Thread.Sleep(1.Seconds());
                            break;

                        default:
                            Thread.Sleep(500.Milliseconds());
                            Log.Event("Starting Pelvania Enrolment App");
                            Dispatcher.Invoke(() => TxblMessages.Text = "Starting Pelvania Enrolment App");
                            Thread.Sleep(500.Milliseconds());
                            break;
                    }

                    #endregion <<Checking for updates>>
                });
                Log.Event(Log.Me());
            }
            catch (UriFormatException exc)
            {
                Log.All("Invalid proxy settings...", exc, SharedEnums.LogLevel.Error);
                Thread.Sleep(1.Seconds());
                Dispatcher.Invoke(() => TxblMessages.Text = "Invalid proxy settings...");
            }
            catch (Exception exc)
            {
                Log.All("Cannot load Splash screen properly.", exc, SharedEnums.LogLevel.Error);
            }

            // The flag must be set before Close, because the Closing handler returns without
            // opening any window while it is false.
            _isDataLoaded = true;
            Close();
        }

        /// <summary>
        /// A stored version string that cannot be parsed is only logged. In every case the setting
        /// is then overwritten with the executing assembly's version and saved.
        /// </summary>
        private void CheckAppVersion()
        {
            Version appVersion = null;
            try
            {
                appVersion = new Version(App.AppSettings.AppVersion);
            }
            catch (Exception exc)
            {
                Log.Event("Cannot load app version", exc, SharedEnums.LogLevel.Error);
            }

            App.AppSettings.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            App.AppSettings.Save();
        }

        /// <summary>
        /// Returns true when the executable's folder holds any .pdb file, or when that folder or
        /// its parent is named Debug, ignoring case. For example, bin\Debug\net6.0 matches on its
        /// parent, but a grandparent named Debug does not, because the loop stops when level
        /// reaches 2.
        /// </summary>
        private bool IsDebugFolder()
        {
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (dir == null)
                return false;

            string[] pdbFiles = Directory.GetFiles(dir, "*.pdb");

            if (pdbFiles.Any())
                return true;

            DirectoryInfo parent = new DirectoryInfo(dir);
            var level = 0;
            while (parent != null)
            {
                if (string.Equals(parent.Name, "Debug", StringComparison.OrdinalIgnoreCase))
                    return true;

                parent = parent.Parent;

                level++;

                if (level == 2)
                    return false;
            }

            // Reached only when the walk hits a drive root before two levels. pdbFiles is empty by
            // this point, so this returns false.
            return pdbFiles.Any();
        }

        #endregion <----- METHODS ----->

        #region <----- METHODS ----->

        public SplashWindow()
        {
            InitializeComponent();
            Log.Event(Log.Me());

            // The settings instance is kept so LoadData can configure the proxy from it.
            _appSettings = EnrolmentAppSettings.Instance;
        }

        #endregion <----- METHODS ----->

        #region <----- EVENT HANDLERS ----->

        private void SplashWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Skips restarting the timer and the checks if Loaded fires again after loading has
            // finished.
            if (_isDataLoaded)
                return;

            Log.Event(Log.Me());
            InitTimers();
        }

        private void SplashWindow_OnClosing(object sender, CancelEventArgs e)
        {
            Log.Event(Log.Me());
            // A close that happens before loading finishes shuts the splash without opening any
            // other window.
            if (!_isDataLoaded)
                return;

            switch (_updaterResponseCodes)
            {
                case SharedEnums.UpdaterResponseCodes.MissingLocalDatabase:
                case SharedEnums.UpdaterResponseCodes.MissingSystemFiles:
                    Log.Event("Opening Reinstall screen");
                    Log.Event(Log.Me());
                    // When running from a debug build folder, the missing-files result is ignored
                    // and the main window opens instead of the reinstall screen.
                    if (IsDebugFolder())
                    {
                        Log.Event("Opening the debug main app");
                        Log.Event(Log.Me());

                        MainWindow mainWindow = new MainWindow();
                        // Each branch hides the splash and shows the next window, and the close is
                        // not cancelled, so the splash still closes after this handler returns.
                        Hide();
                        mainWindow.Show();
                    }
                    else
                    {

                        ReinstallWindow reinstallWindow = new ReinstallWindow();
                        Hide();
                        reinstallWindow.Show();
                    }
                    break;
                case SharedEnums.UpdaterResponseCodes.PublicUpdateFound:
                    Log.Event("Opening Updater screen");
                    Log.Event(Log.Me());

                    UpdaterWindow updaterWindow = new UpdaterWindow();
                    Hide();
                    updaterWindow.Show();
                    break;
                default:
                    Log.Event("Opening the main app");
                    Log.Event(Log.Me());

                    MainWindow main = new MainWindow();
                    Hide();
                    main.Show();
                    break;
            }
        }

        /// <summary>
        /// The handler is async void because it handles an event. LoadData catches its own
        /// exceptions, and stopping the timer first keeps the checks from starting on each tick.
        /// </summary>
        private async void LoadingTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                _loadingTimer.Stop();
                _loadingTimer = null;
            }
            catch (Exception exc)
            {
                Log.Event(Log.Me(), exc, SharedEnums.LogLevel.Error);

                InitTimers();
            }

            await LoadData();
        }

        #endregion <----- EVENT HANDLERS ----->
    }
}
