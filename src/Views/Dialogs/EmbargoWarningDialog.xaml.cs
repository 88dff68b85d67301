/*
 * Blocks the user with a warning whose only ways out are shutting down the whole application or
 * sending a support ticket. GetResult returns true only after the ticket dialog reports that a
 * ticket was sent; otherwise it returns null.
 */
using System.Windows;
using AdmissionsPlus.Helpers;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using MaterialDesignThemes.Wpf;
using SharedEnums = Common.Shared.SharedEnums;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EmbargoWarningDialog.xaml
    /// </summary>
    public partial class EmbargoWarningDialog : BaseDialog
    {
        private bool? _dialogResult = null;

        #region Methods

        public bool? GetResult()
        {
            return _dialogResult;
        }
        #endregion

        #region Constructors

        public EmbargoWarningDialog()
        {
            this.InitializeComponent();
            Log.Event("Initialized");
        }

        #endregion

        #region Events

        private void BtnCloseApp_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button CloseApp is OnClick");

            Log.Event("Closing application");
            // Ends the application directly instead of closing the dialog, so no result is set for
            // the caller.
            Application.Current.Shutdown();
        }

        private void BtnRaiseTicket_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button RaiseTicket is OnClick");
            var dialog = new RaiseTicketDialog(Common.Shared.SharedEnums.FeedbackType.DatabaseError);
            dialog.ShowModal();

            // If the ticket was cancelled or not sent, this dialog stays open and the user must
            // try again or quit.
            if (dialog.IsSent())
            {
                _dialogResult = true;
                Close();
            }
        }
        #endregion

    }
}
