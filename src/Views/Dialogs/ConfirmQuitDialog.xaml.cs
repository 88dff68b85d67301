/*
 * Asks the user to confirm quitting; the caller shows it modally, then reads GetResult, which
 * stays null unless the close-app button was pressed.
 */
using System.Windows;
using Common;
using Common.Controls;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ConfirmQuitDialog.xaml
    /// </summary>
    public partial class ConfirmQuitDialog : BaseDialog
    {
        /// <summary>
        /// Null means the dialog was dismissed some other way; only the close-app button sets it to
        /// true.
        /// </summary>
        private bool? _dialogResult = null;
        public bool NeedUploadChanges = false;
        #region Methods

        public bool? GetResult()
        {
            return _dialogResult;
        }
        #endregion

        #region Constructors

        public ConfirmQuitDialog()
        {
            this.InitializeComponent();
            Log.Event("Initialized");
        }

        #endregion

        #region Events

        private void BtnCloseApp_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button CloseApp is OnClick");

            // Cleared before closing, so a true result always comes with this flag false.
            NeedUploadChanges = false;
            _dialogResult = true;
            this.Close();
        }
        #endregion

    }
}
