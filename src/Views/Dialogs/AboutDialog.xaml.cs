/*
 * Shows the running assembly version, the proxy settings, the current year and the current
 * session's school name, address and URL, filled in by LoadData when the dialog loads. Its
 * handlers open the folder of the latest log file in Explorer, open the school URL through the
 * shell, and run a reset confirmation. When the reset is confirmed, the public
 * NeedOpenConnectionSettings flag is set and the dialog closes, so the flag can be read once the
 * dialog is gone.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using AdmissionsPlus.Helpers;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    ///     Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : BaseDialog
    {
        /// <summary>
        /// Stays false unless the reset confirmation returns true. It is set just before Close, so
        /// its value is final once the dialog has closed.
        /// </summary>
        public bool NeedOpenConnectionSettings;

        public AboutDialog()
        {
            InitializeComponent();
            Log.Event("Initialized");

            Title = "About Pelvania Enrolment App";
        }

        #region ***** FORM EVENTS *****

        private void AboutDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Event("Loaded");
            LoadData();
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void BtnOpenLog_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button OpenLog is OnClick");

            try
            {
                // The call returns a file path, not a folder, and the folder is taken from it
                // below. An empty or whitespace path means no log file exists yet.
                var folderPath = Common.Log.GetLatestLogFilePath();
                if (folderPath.IsNullOrWhiteSpace())
                {
                    Log.Event("Log folder has not been created yet", LogLevel.Error);
                    SnbAbout.ShowMessage("Log folder has not been created yet, please try again later", MessageType.Error);
                    return;
                }

                // Explorer opens on the directory holding the latest log file. For example,
                // a\b\app.log gives a\b.
                Process.Start("explorer.exe", System.IO.Path.GetDirectoryName(folderPath));
                // The handler is async void, so an exception raised after this await is still
                // caught by the surrounding try.
                await ThreadHelpers.Sleep();
                Log.Event("Opened log folder");
                SnbAbout.ShowMessage("Opened log folder!");
            }
            catch (Exception ex)
            {
                // Any failure, including Process.Start throwing, is logged and shown in the
                // snackbar instead of propagating.
                Log.All("Could not open log folder", ex, LogLevel.Error);
                SnbAbout.ShowMessage("Could not open log folder, please run application as Administrator and try again!", MessageType.Error);
            }
        }

        private void TxblSchoolUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock SchoolUrl is OnPreviewMouseLeftButtonDown.");

            try
            {
                // UseShellExecute hands the URL to the shell's default handler instead of trying
                // to run it as an executable.
                Process.Start(new ProcessStartInfo(Session.SchoolApiUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot open school url :{Session.SchoolApiUrl}", ex, LogLevel.Error);
            }
        }

        private void TxblResetSchoolData_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock ResetSchoolData is OnPreviewMouseLeftButtonDown.");

            var dialog = new ConfirmResetDialog();
            dialog.ShowModal();
            // Any result that does not convert to true returns here and leaves the flag false.
            if (!dialog.GetResult().ToBoolean())
            {
                return;
            }

            // close this dialog and re-display connection settings dialog
            NeedOpenConnectionSettings = true;
            Close();
        }

        #endregion ***** FORM EVENTS *****

        #region ***** FORM METHODS *****

        private void LoadData()
        {
            TxblVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToShortForm();

            // Each proxy field falls back to an empty string when the settings or the proxy are
            // null, so no text box receives null.
            TxtProxyHost.Text = App.AppSettings?.Proxy?.Host ?? string.Empty;
            TxtProxyPort.Text = App.AppSettings?.Proxy?.Port ?? string.Empty;
            TxtProxyUsername.Text = App.AppSettings?.Proxy?.Username ?? string.Empty;

            TxblCurrentYear.Text = DateTime.Now.Year.ToString();

            // With no proxy configured, the fields are disabled as well as left empty.
            if (App.AppSettings?.Proxy == null)
            {
                TxtProxyHost.Disable();
                TxtProxyPort.Disable();
                TxtProxyUsername.Disable();
            }

            TxblSchoolName.Text = Session.SchoolName;
            TxblSchoolAddress.Text = Session.SchoolAddress;
            // The same session URL is opened by the click handler on this text block.
            TxblSchoolUrl.Text = Session.SchoolApiUrl;
        }

        #endregion ***** FORM METHODS *****
    }
}
