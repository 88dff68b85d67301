/*
 * Startup falls back to this window when required files or the local database are missing. It
 * offers a link that opens the installer download, a button that opens a problem-report dialog,
 * and a close button. Loading starts a one-second timer whose single tick only stops and discards
 * it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Shared;
using Humanizer;
using AdmissionsPlus.Views.Dialogs;
using System.Windows.Threading;

namespace AdmissionsPlus.Views.Windows
{
    /// <summary>
    /// Interaction logic for ReinstallWindow.xaml
    /// </summary>
    public partial class ReinstallWindow : BaseWindow
    {
        private DispatcherTimer _loadingTimer;

        #region <----- INITIALIZERS ----->

        private void InitTimers()
        {
            Log.Event(Log.Me());
            // Background priority puts the tick behind pending input and layout work on the UI
            // thread.
            _loadingTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = 1.Seconds()
            };
            _loadingTimer.Tick += LoadingTimer_OnTick;
            _loadingTimer.Start();
        }

        #endregion <----- INITIALIZERS ----->

        #region <----- METHODS ----->

        public ReinstallWindow()
        {
            InitializeComponent();
            Log.Event(Log.Me());
        }

        #endregion <----- METHODS ----->

        #region <----- METHODS ----->
        #region <<Buttons>>

        private void BtnRaiseTicket_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event(Log.Me());
            RaiseTicketDialog raiseTicketWindow = new RaiseTicketDialog(SharedEnums.FeedbackType.Problem);
            raiseTicketWindow.ShowModal();

            // The window closes only after a report was actually sent, so dismissing the dialog
            // leaves the user here.
            if (raiseTicketWindow.IsSent())
                Close();
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event(Log.Me());
            Close();
        }

        #endregion <<Buttons>>
        #endregion <----- METHODS ----->

        #region <----- EVENT HANDLERS ----->

        private void ReinstallWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Event(Log.Me());
            InitTimers();
        }

        private void LoadingTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                // Stopping on the first tick makes the timer fire once, and clearing the field
                // drops the only reference this window holds to it.
                _loadingTimer.Stop();
                _loadingTimer = null;
            }
            catch (Exception exc)
            {
                Log.Event(Log.Me(), exc, SharedEnums.LogLevel.Error);

                InitTimers();
            }
        }

        private void TxblDownloadUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event(Log.Me());
            try
            {
                // UseShellExecute hands the address to the shell, which opens it in the default
                // browser rather than running it as a process.
                Process.Start(new ProcessStartInfo("https://downloads.example/installer/EnrolmentAppInstaller.exe") { UseShellExecute = true });
            }
            catch (Exception exc)
            {
                // Launch failures are logged and swallowed, so clicking the link never throws out
                // of this handler.
                Log.Event($"Cannot open HelpUrl :https://downloads.example/installer/EnrolmentAppInstaller.exe", exc, SharedEnums.LogLevel.Error);
            }
        }
        #endregion <----- EVENT HANDLERS ----->
    }
}
