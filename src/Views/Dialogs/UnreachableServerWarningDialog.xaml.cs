/*
 * Warns that the server cannot be reached, with wording chosen by isReset: a cancelled local
 * database reset when true, a failed full refresh when false. The dialog only reports; the close
 * button sets the result to true, and any other way of closing leaves it null.
 */
using System.Windows;
using Humanizer;
using Common;
using Common.Controls;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    ///     Interaction logic for UnreachableServerWarningDialog.xaml
    /// </summary>
    public partial class UnreachableServerWarningDialog : BaseDialog
    {
        #region Private Members

        private bool? _dialogResult;

        #endregion Private Members

        #region Methods

        public bool? GetResult()
        {
            return _dialogResult;
        }

        #endregion Methods

        #region Constructors

        public UnreachableServerWarningDialog(bool isReset)
        {
            InitializeComponent();
            Log.Event($"{nameof(Initialized)}");
            // isReset selects both the header and the message; e.g. false gives the "Full Refresh
            // Failed" title and the refresh message.
            var header = isReset ? "Server Unreachable" : "Full Refresh Failed";
            var message = isReset ? "The Pelvania server is currently unreachable. This is most likely a temporary server issue.\nTo prevent data loss, the local database reset has been cancelled.\n\nPlease try again later." : "The Pelvania server is currently unreachable. This is most likely a temporary server issue.\nThe full refresh could not be completed at this time.\n\nPlease try again later.\n\n";
            this.Title = header.Titleize();
            TxblMessage.Text = message;
        }

        #endregion Constructors

        #region Button Click

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Confirm is OnClick");
            // True is the only value set here, so callers can tell a button close from closing the
            // window directly.
            _dialogResult = true;
            Close();
        }

        #endregion Button Click
    }
}
