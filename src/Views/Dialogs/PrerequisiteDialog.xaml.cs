/*
 * Code-behind for a dialog that records the user's choice to retry. Try Again stores true and
 * closes the window, and the caller reads it through GetResult, which stays null if the window is
 * closed any other way. Clicking the download text opens a fixed web address, and if that fails
 * the error is logged and not rethrown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Common;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class PrerequisiteDialog
    {
        private bool? _dialogResult = null;

        public bool? GetResult()
        {
            return _dialogResult;
        }


        public PrerequisiteDialog()
        {
            InitializeComponent();

            Log.Event("Initialized");
        }

        private void BtnTryAgain_OnClick(object sender, RoutedEventArgs e)
        {
            _dialogResult = true;
            Close();
        }

        private void TxblDownloadPrerequisite_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock DownloadPrerequisite is OnPreviewMouseLeftButtonDown.");

            try
            {
                // UseShellExecute is set so that the shell opens the address with the default
                // handler; without it Process.Start would try to run the address as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://go.microsoft.com/fwlink/p/?LinkId=2124703") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open prerequisite url :https://go.microsoft.com/fwlink/p/?LinkId=2124703", ex, Common.Shared.SharedEnums.LogLevel.Error);
            }
        }
    }
}
