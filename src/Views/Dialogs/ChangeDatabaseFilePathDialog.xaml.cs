/*
 * Lets the user pick a folder for the local database file and checks that a local.db inside it can
 * be opened before switching to it. Both mouse handlers open the folder browser, which writes the
 * chosen path into the text box; the try-again button re-runs the same check on whatever the text
 * box holds. A successful check writes the directory into the session and the saved app settings,
 * waits briefly and closes with a true result. Any failure leaves the dialog open with a snackbar
 * message.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Humanizer;
using Ookii.Dialogs.Wpf;
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class ChangeDatabaseFilePathDialog : BaseDialog
    {
        /// <summary>
        /// Stays null until the close button sets false or a successful update sets true, so
        /// closing the dialog any other way leaves GetResult returning null.
        /// </summary>
        bool? _dialogResult;

        public ChangeDatabaseFilePathDialog()
        {
            InitializeComponent();
            Log.Event("Initialized");
            OvcLoading.HideLoading();
        }

        public bool? GetResult() => _dialogResult;

        /// <summary>
        /// Declared async void so the mouse handlers can start it without awaiting; every exception
        /// is caught here, and the finally hides the loading overlay on each exit, including a
        /// cancelled browser.
        /// </summary>
        async void OpenFolderBrowser()
        {
            try
            {
                OvcLoading.ShowLoading();

                var dialog = new VistaFolderBrowserDialog() { RootFolder = Environment.SpecialFolder.MyComputer };
                var showDialog = dialog.ShowDialog();
                // ShowDialog returns a nullable bool; null or false leaves the text box unchanged
                // and skips verification.
                if (!showDialog.GetValueOrDefault())
                {
                    return;
                }

                TxtDatabaseFileDirectory.Text = dialog.SelectedPath;
                await VerifyNewDirectory();
            }
            catch (Exception e)
            {
                Log.Event("Cannot initialize folder browser", e, LogLevel.Error);
                SnbChangeDatabaseFilePath.ShowMessage("Cannot initialize folder browser", MessageType.Error);
            }
            finally
            {
                OvcLoading.HideLoading();
            }
        }

        /// <summary>
        /// Reads the candidate directory from the text box rather than from a parameter, so callers
        /// must put it there first.
        /// </summary>
        async Task VerifyNewDirectory()
        {
            try
            {
                var newDataFileDirectory = TxtDatabaseFileDirectory.Text.Trim();
                if (string.IsNullOrEmpty(newDataFileDirectory))
                {
                    SnbChangeDatabaseFilePath.ShowMessage("Database file directory is required", MessageType.Error);
                    return;
                }
                // For a directory such as C:\Data, the probe targets C:\Data\local.db.
                var newDataFilePath = Path.Combine(TxtDatabaseFileDirectory.Text.Trim(), "local.db");
                if (IsDatabaseLocked(newDataFilePath))
                {
                    return;
                }

                // The chained assignment gives the session and the app settings the same trimmed
                // directory before the settings are written to disk.
                Session.DatabaseDirectory = App.AppSettings.DatabaseDirectory = newDataFileDirectory;
                FileExtensions.Save(App.AppSettings);
                SnbChangeDatabaseFilePath.ShowMessage("Updated database file directory", MessageType.Information);

                // All three buttons are disabled for the 1.2 second pause, so no click can close
                // the dialog with false or start another update before it closes with true.
                BtnClose.Disable();
                BtnRaiseTicket.Disable();
                BtnTryAgain.Disable();
                await ThreadHelpers.Sleep(1200.Milliseconds());
                _dialogResult = true;
                Close();
            }
            catch (Exception e)
            {
                Log.Event("Cannot update database file directory", e, LogLevel.Error);
                SnbChangeDatabaseFilePath.ShowMessage("Cannot update database file directory", MessageType.Error);
            }
        }

        /// <summary>
        /// Returns false only when the existence probe completes without throwing; the Exists value
        /// is only logged, so a folder without local.db still passes.
        /// </summary>
        bool IsDatabaseLocked(string newDataFileDirectory)
        {
            string message;
            try
            {
                var exists = new DbContext(newDataFileDirectory).Database.Exists();
                Log.Event($"Is database existing: {exists}");
            }
            catch (SQLiteException e)
            {
                // SQLite Busy and Locked codes get the locked message and every other SQLite error
                // a generic one, but both block the update.
                if (e.ErrorCode != (int)SQLiteErrorCode.Busy && e.ErrorCode != (int)SQLiteErrorCode.Locked)
                {
                    message = "An database error occurred";
                    Log.Event(message, e, LogLevel.Error);
                    SnbChangeDatabaseFilePath.ShowMessage(message, MessageType.Error);
                    return true;
                }

                message = "Local database is locked";
                Log.Event(message, e, LogLevel.Error);
                SnbChangeDatabaseFilePath.ShowMessage(message, MessageType.Error);
                return true;
            }
            catch (Exception e)
            {
                message = "Unexpected error occurred";
                Log.Event(message, e, LogLevel.Error);
                SnbChangeDatabaseFilePath.ShowMessage(message, MessageType.Error);
                return true;
            }

            return false;
        }

        void BtnRaiseTicket_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button RaiseTicket is OnClick");
            new RaiseTicketDialog(FeedbackType.DatabaseError, true).ShowModal();
        }

        void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Close is OnClick");
            _dialogResult = false;
            Close();
        }

        async void BtnTryAgain_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button TryAgain is OnClick");
            await VerifyNewDirectory();
        }

        void TxblDatabaseFileDirectoryBrowser_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("TextBlock DatabaseFileDirectoryBrowser is OnPreviewMouseLeftButtonDown");
            OpenFolderBrowser();
        }

        void BdrFileBrowser_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border FileBrowser is OnPreviewMouseLeftButtonDown");
            OpenFolderBrowser();
        }
    }
}
