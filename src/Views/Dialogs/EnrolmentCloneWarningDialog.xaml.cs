/*
 * Warns that the school domain is an enrolment clone and shows the domain, with the clone marker
 * stripped, as an API URL. On the first load a loading overlay appears, and a one-second
 * background timer hides it once. Continue closes with a true result. The URL opens in the shell.
 * After a confirmed reset, the switch-school link sets NeedOpenConnectionSettings and closes, so
 * the caller can act on it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AdmissionsPlus.Helpers;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Shared;
using Humanizer;
using Telerik.Windows.Controls;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EnrolmentCloneWarningDialog.xaml
    /// </summary>
    public partial class EnrolmentCloneWarningDialog : BaseDialog
    {
        private bool? _dialogResult = null;
        private System.Windows.Threading.DispatcherTimer _loadingTimer;
        /// <summary>
        /// Set on the first timer tick, so a repeated Loaded event does not show the overlay or
        /// start another timer.
        /// </summary>
        private bool _isDataLoaded;
        /// <summary>
        /// Read by the caller after the dialog closes; true only when the user confirmed the reset
        /// from the switch-school link.
        /// </summary>
        public bool NeedOpenConnectionSettings = false;
        #region Methods

        public bool? GetResult()
        {
            return _dialogResult;
        }
        private void LoadData()
        {
            Log.Event("Loading data");

            OvcLoading.HideLoading();
            this._isDataLoaded = true;

            Log.Event("Loaded data");

        }

        private void InitTimers()
        {
            Log.Event("Initializing timers");

            // At Background priority the tick waits behind pending layout and rendering, so the
            // overlay stays visible for at least about one second.
            _loadingTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background){ Interval = 1.Seconds() };
            this._loadingTimer.Tick += LoadingTimer_OnTick;
            this._loadingTimer.Start();
        }

        #endregion

        #region Constructors

        public EnrolmentCloneWarningDialog(string schoolDomain)
        {
            InitializeComponent();
            Log.Event("Initialized");

            // Every occurrence of the marker is removed; for example, "schoolenrolmentclone"
            // becomes "school" before the conversion to a URL.
            schoolDomain = schoolDomain.Replace("enrolmentclone", string.Empty);
            TxblSchoolUrl.Text = schoolDomain.ToApiUrl();
        }

        #endregion

        #region Events

        private void EnrolmentCloneWarningDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isDataLoaded) return;
            Log.Event("Loaded");

            OvcLoading.ShowLoading();

            InitTimers();
        }

        private void BtnRaiseTicket_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button RaiseTicket is OnClick");
            new RaiseTicketDialog(SharedEnums.FeedbackType.DatabaseError, true).ShowModal();
        }

        private void BtnContinue_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Continue is OnClick");
            _dialogResult = true;
            this.Close();
        }

        private void LoadingTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                // Stopping and dropping the timer makes the tick fire once; LoadData runs
                // afterwards whether or not this step succeeded.
                this._loadingTimer.Stop();
                this._loadingTimer = null;
            }
            catch (Exception exception)
            {
                Log.Event("Loading timer crashed. Try to initialize again", exception, SharedEnums.LogLevel.Error);
                this.InitTimers();
            }

            this.LoadData();
        }

        private void TxblSchoolUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock SchoolUrl is OnPreviewMouseLeftButtonDown.");
            try
            {
                // UseShellExecute hands the URL text to the operating system, which opens it with
                // its default handler.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(TxblSchoolUrl.Text) { UseShellExecute = true });
            }
            catch (Exception exception)
            {
                Log.Event($"Cannot open school url :{Session.SchoolApiUrl}",exception, SharedEnums.LogLevel.Error);
            }
        }

        private void TxblSwitchSchool_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock SwitchSchool is OnPreviewMouseLeftButtonDown.");

            var confirmResetDialog = new ConfirmResetDialog();
            confirmResetDialog.ShowModal();

            // A null or false answer from the reset confirmation leaves this dialog open and
            // unchanged.
            if (!confirmResetDialog.GetResult().ToBoolean()) return;

            NeedOpenConnectionSettings = true;
            this.Close();
        }

        #endregion

    }
}
