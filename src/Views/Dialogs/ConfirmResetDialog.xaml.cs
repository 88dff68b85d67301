/*
 * A confirmation dialog that shows a rough time estimate for the process and records a
 * confirmation when its button is clicked. The caller reads the outcome through GetResult after
 * the dialog closes.
 */
using Common;
using Common.Controls;
using Common.Extensions;
using Humanizer;
using Humanizer.Localisation;
using System;
using System.Windows;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ConfirmResetDialog.xaml
    /// </summary>
    public partial class ConfirmResetDialog : BaseDialog
    {
        private bool? _dialogResult;
        public bool? GetResult() => _dialogResult;

        public ConfirmResetDialog()
        {
            InitializeComponent();
            Log.Event("Initialized");

            // Adds 70 seconds to the summed sync durations, then rounds up to the next multiple of
            // 10. For example, a sum of 125 gives 195, then 19.5, then 20, then 200 seconds.
            // Because Humanize's minUnit is Minute, the shown text is at minute precision or
            // coarser.
            var estimatedTime = (Math.Ceiling(((AdmissionsPlus.Helpers.Session.ColdSyncDurationSeconds +
                                                AdmissionsPlus.Helpers.Session.WarmSyncDurationSeconds +
                                                AdmissionsPlus.Helpers.Session.HotSyncDurationSeconds)
                                               .ToDouble() + 70) / 10) * 10);
            TxblEstimatedTime.Text = estimatedTime == 0 ? string.Empty : "This process will take around " + TimeSpan.FromSeconds(estimatedTime).Humanize(maxUnit: TimeUnit.Day, minUnit: TimeUnit.Minute) + ".";
        }

        private void BtnCloseApp_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button CloseApp is OnClick");

            // Only this handler sets the result, so GetResult returns null when the dialog is
            // closed any other way.
            _dialogResult = true;
            this.Close();
        }
    }
}
