/*
 * Reports a database failure. The constructor logs the given message and the local database file
 * path. One button opens a modal ticket dialog and leaves this one open; the other closes with a
 * true result that the caller reads through GetResult.
 */
using System.Windows;
using AdmissionsPlus.Helpers;
using Common;
using Common.Controls;
using Common.Extensions;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DatabaseErrorDialog.xaml
    /// </summary>
    public partial class DatabaseErrorDialog : BaseDialog
    {
        private bool? _dialogResult = null;

        #region Methods

        public bool? GetResult()
        {
            return _dialogResult;
        }
        #endregion

        #region Constructors

        public DatabaseErrorDialog(string message)
        {
            this.InitializeComponent();
            Log.Event("Initialized");

            Log.Event($"Message: {message}");

            // The path joins the session's database directory with a fixed file name and is used
            // only for the log entry below.
            var databasePath = System.IO.Path.Combine(Session.DatabaseDirectory, "local.db");
            Log.Event($"Database file path: {databasePath}");
        }

        #endregion

        #region Events

        private void BtnRaiseTicket_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button RaiseTicket is OnClick");
            // The ticket dialog is modal, so this dialog keeps its null result and stays open
            // after the ticket dialog returns.
            new RaiseTicketDialog(Common.Shared.SharedEnums.FeedbackType.DatabaseError, true).ShowModal();
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Close is OnClick");

            _dialogResult = true;
            this.Close();
        }
        #endregion
    }
}
