/*
 * Asks the user to confirm a data refresh and shows time estimates derived from the session's
 * recorded warm and cold sync durations. After close, callers read GetResult and the public flags.
 * A true result comes from both Confirm and the reset-school-data link, and
 * NeedOpenConnectionSettings tells the two apart. Confirm also copies the download-all checkbox
 * into NeedDownloadAllData.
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
using Humanizer.Localisation;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class RefreshDataDialog : BaseDialog
    {
        /// <summary>
        /// Read by the caller after close; only Confirm sets it, from the checkbox.
        /// </summary>
        public bool NeedDownloadAllData;

        public bool NeedOpenConnectionSettings;

        private bool? _dialogResult = null;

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

        /// <summary>
        /// Init
        /// </summary>
        public RefreshDataDialog()
        {
            InitializeComponent();
            Log.Event("Initialized");

            // Adds 10 s and rounds up to the next multiple of 10; for example, a warm duration of
            // 23 s gives ceil(3.3) * 10 = 40 s, shown as "40 seconds".
            var standardRefreshEstimation = Math.Ceiling((Session.WarmSyncDurationSeconds.ToDouble() + 10.0) / 10.0) * 10.0;
            // Adds cold time, warm time and 70 s; for example, cold 120 s and warm 23 s give 220
            // s, which Humanize with precision 1 and minutes as the largest unit shows as "3
            // minutes".
            var fullRefreshEstimation = Math.Ceiling((Session.ColdSyncDurationSeconds.ToDouble() + Session.WarmSyncDurationSeconds.ToDouble() + 70.0) / 10.0) * 10.0;

            // Uses generic wording when the rounded estimate comes out as zero.
            TxblStandardRefreshEstimation.Text = standardRefreshEstimation == 0.0 ? "• Takes a few seconds." : "• Takes around " + standardRefreshEstimation.Seconds().Humanize(1, maxUnit: TimeUnit.Minute, minUnit: TimeUnit.Second) + ".";
            TxblFullRefreshEstimation.Text = fullRefreshEstimation == 0.0 ? "• Takes minutes." : "• Takes around " + fullRefreshEstimation.Seconds().Humanize(1, maxUnit: TimeUnit.Minute, minUnit: TimeUnit.Second) + ".";
        }

        /// <summary>
        /// On click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnConfirm_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Confirm is OnClick");
            _dialogResult = true;

            NeedDownloadAllData = ChkDownloadAllData.IsChecked.ToBoolean();
            Close();
        }

        /// <summary>
        /// On click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Cancel is OnClick");
            // false marks an explicit cancel, as opposed to closing the window, which leaves the
            // result null.
            _dialogResult = false;

            Close();
        }

        /// <summary>
        /// On click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxblResetSchoolData_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock ResetSchoolData is OnPreviewMouseLeftButtonDown.");
            // This path returns true like Confirm but leaves NeedDownloadAllData unchanged.
            NeedOpenConnectionSettings = true;

            _dialogResult = true;
            Close();
        }
    }
}
