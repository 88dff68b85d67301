/*
 * Code-behind for a confirm dialog whose title, message and button labels come from the
 * constructor. Confirm stores true and Cancel stores false, and both close the window. The caller
 * then reads GetResult, which stays null if the window was closed any other way.
 */
using System.Windows;
using Common.Extensions;
using Humanizer;
using Common;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class WarningDialog
    {
        private const string CONFIRM_CONTENT = "Confirm";
        private bool? _dialogResult = null;

        public bool? GetResult()
        {
            return _dialogResult;
        }

        public WarningDialog(string message, string header = "Confirm",
            string confirmContent = CONFIRM_CONTENT, string cancelContent = "")
        {
            InitializeComponent();
            Log.Event("Initialized");

            Title = header.Titleize();
            TxblMessage.Text = message;
            BtnConfirm.Content = confirmContent.ToUpperTrim();
            BtnCancel.Content = cancelContent.ToUpperTrim();
            // Visibility follows whether cancelContent has non-whitespace text, and the default
            // empty value has none.
            BtnCancel.Visibility = cancelContent.IsNotNullOrWhiteSpace().ToVisibility();
        }

        private void BtnConfirm_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Confirm is OnClick");

            _dialogResult = true;
            Close();
        }
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Cancel is OnClick");

            _dialogResult = false;
            Close();
        }
    }
}
