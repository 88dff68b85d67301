/*
 * Shows a data-loading failure message with three ways out: raising an issue ticket in a modal
 * dialog, opening a help link through the shell, or closing. Closing ends the whole application,
 * not just this dialog. Each handler logs its click before acting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using Common.Controls;
using Common.Extensions;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class LoadingDataErrorDialog : BaseDialog
    {
        private bool? _dialogResult;
        private readonly string _helpUrl;

        public LoadingDataErrorDialog(string message)
        {
            InitializeComponent();
            
            Log.Event("Initialized");
            Log.Event($"Message: {message}");
            TxblMessage.Text = message;
        }

        private void BtnRaiseTicket_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button RaiseTicket is OnClick");
            // The ticket dialog runs modally, so this handler waits until it closes; whether a
            // ticket was sent is not checked, and this dialog stays open afterwards.
            new RaiseTicketDialog(FeedbackType.Issue, true).ShowModal();
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Close is OnClick");
            _dialogResult = true;
            // Shutting down the application here means that after this error there is no path back
            // into the app.
            Application.Current.Shutdown();
            Close();
        }

        private void TxblHelpUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock HelpUrl is OnPreviewMouseLeftButtonDown");

            try
            {
                // UseShellExecute hands the target to the operating system shell, which opens it
                // with its default handler; a failure is logged instead of being thrown.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_helpUrl) { UseShellExecute = true });
            }
            catch (Exception exception)
            {
                Log.Event($"Cannot open HelpUrl :{_helpUrl}", exception, LogLevel.Error);
            }
        }
    }
}
