/*
 * Shows an error message with a close button, an optional help link and a button that opens a
 * ticket dialog. GetResult is true only after the close button is used. When helpContent is blank,
 * the constructor returns early, so the link stays hidden and no help URL is stored.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Humanizer;
using Common.Controls;
using Common.Extensions;
using Common.Shared;
using Common;

namespace AdmissionsPlus.Views.Dialogs
{
    /// <summary>
    ///     Interaction logic for ErrorDialog.xaml
    /// </summary>
    public partial class ErrorDialog : BaseDialog
    {
        #region Private Members

        private bool? _dialogResult;
        private readonly string _helpUrl;

        #endregion Private Members

        #region Methods

        public bool? GetResult()
        {
            return _dialogResult;
        }

        #endregion Methods

        #region Constructors

        public ErrorDialog(string message, string header = "ERROR", string closeContent = "CLOSE PELVANIA ENROLMENT APP", string helpContent = "", string helpUrl = "", bool isDisableCloseButton = false)
        {
            InitializeComponent();
            Log.Event($"{nameof(Initialized)}");
            Log.Event("Message: " + message);
            // The header is titleised without lower-casing first, unlike the confirm dialog.
            Title = header.Titleize();
            TxblMessage.Text = message;
            // The close text is used exactly as passed, with no upper-casing or trimming.
            BtnClose.Content = closeContent;
            IsDisableCloseButton = isDisableCloseButton;
            // Everything below runs only for non-blank helpContent; helpUrl is ignored without it.
            if (!helpContent.IsNotNullOrWhiteSpace())
            {
                return;
            }

            TxblHelpUrl.Show();
            TxblHelpUrl.Text = helpContent;
            _helpUrl = helpUrl;
        }

        #endregion Constructors

        #region Button Click

        private void BtnRaiseTicket_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button RaiseTicket is OnClick");
            // The ticket dialog opens modally; this error dialog stays open after it closes.
            new RaiseTicketDialog(SharedEnums.FeedbackType.UploadSendData, true).ShowModal();
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Close is OnClick");
            _dialogResult = true;
            Close();
        }

        #endregion Button Click

        #region TextBlock HelpUrl PreviewMouseLeftButtonDown

        private void TxblHelpUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock HelpUrl is OnPreviewMouseLeftButtonDown");
            try
            {
                // UseShellExecute set to true has the shell open the URL with its default handler.
                // Failures such as an empty or invalid URL are logged, not rethrown.
                _ = Process.Start(new ProcessStartInfo(_helpUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Event("Cannot open HelpUrl :" + _helpUrl, ex, SharedEnums.LogLevel.Error);
            }
        }

        #endregion TextBlock HelpUrl PreviewMouseLeftButtonDown
    }
}
