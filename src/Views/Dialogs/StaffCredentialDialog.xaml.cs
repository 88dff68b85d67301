/*
 * Modal sign-in dialog that checks staff email and password through StaffCredentialViewModel. When
 * the window loads, the view model is built off the UI thread and then bound. Confirm or Enter
 * runs validation and sign-in. Only a successful sign-in stores UserName and UserToken, sets the
 * result to true and closes the window. Cancel sets false. Callers read the outcome with GetResult
 * after the dialog closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.ViewModels;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Humanizer;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class StaffCredentialDialog
    {
        /// <summary>
        /// Assigned in LoadData once the window has loaded; it stays null until then.
        /// </summary>
        public StaffCredentialViewModel StaffCredentialViewModel;
        public string UserName;
        public string UserToken;
        /// <summary>
        /// Stays null if the window is closed by any path other than these handlers.
        /// </summary>
        private bool? _dialogResult;

        #region =========== CONSTRUCTORS ===========
        public StaffCredentialDialog()
        {
            this.InitializeComponent();
            Log.Event("Initialized");
        }
        #endregion

        #region =========== EVENTS ===========
        
        private void StaffCredentialDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Event("Loaded");
            this.LoadData();
        }

        private void StaffCredentialDialog_OnUnloaded(object sender, RoutedEventArgs e)
        {
            SnackbarHelpers.Untrack(SnbStaffCredential);
            Log.Event("Unloaded");
        }
        
        private async void BtnConfirm_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Confirm is OnClick");

            // ConfigureAwait(true) resumes on the UI thread, which Close and the controls need. A
            // failed sign-in leaves the dialog open.
            if (!await SignIn().ConfigureAwait(true)) return;

            this._dialogResult = true;
            this.Close();
        }
        
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Cancel is OnClick");
            this._dialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Enter in a credential box acts like Confirm; other keys do nothing here.
        /// </summary>
        private async void TxtCredentials_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            Log.Event("TextBox Credentials is OnKeyDown with Enter key");

            if (!await SignIn().ConfigureAwait(true)) return;

            this._dialogResult = true;
            this.Close();
        }
        #endregion

        #region =========== METHODS ===========

        private async void LoadData()
        {
            Log.Event("Loading data");
            // Only the view model's construction runs on a worker thread. DataContext and Focus
            // are set after the await, back on the UI thread.
            await Task.Run(() => this.StaffCredentialViewModel = new StaffCredentialViewModel());
            this.DataContext = StaffCredentialViewModel;
            this.TxtEmail.Focus();
            await ThreadHelpers.Sleep();
            // The loading overlay stays up until binding and focus are done.
            this.OvcLoading.HideLoading();
        }
        
        /// <summary>
        /// Validates first, and a validation failure returns without calling the server. On a
        /// failed sign-in the view model's ErrorMessage goes to the snackbar and false is returned.
        /// On success the success message shows for one second before the overlay is hidden.
        /// </summary>
        private async Task<bool> SignIn()
        {
            if (!this.ValidateForm()) return false;

            this.OvcLoading.ShowLoading("Checking the Pelvania server connections");
            await ThreadHelpers.Sleep();
            if (!await this.StaffCredentialViewModel.SignIn(this.TxtEmail.Text, this.TxtPassword.Password))
            {
                this.SnbStaffCredential.ShowMessage(StaffCredentialViewModel.ErrorMessage, SharedEnums.MessageType.Error);
                this.OvcLoading.HideLoading();
                return false;
            }
            
            // The stored name is the trimmed email, while the view model received the text as
            // typed.
            this.UserName = this.TxtEmail.Text.Trim();
            this.UserToken = StaffCredentialViewModel.UserToken;
            
            this.SnbStaffCredential.ShowMessage("Connect to Pelvania servers successfully", SharedEnums.MessageType.Success);
            await ThreadHelpers.Sleep(1.Seconds());
            
            this.OvcLoading.HideLoading();
            return true;
        }

        /// <summary>
        /// Runs three checks in order: email present, email well formed, password present. It stops
        /// at the first failure, and every failure path hides the loading overlay.
        /// </summary>
        private bool ValidateForm()
        {
            if (!this.TxtEmail.Validate(this.SnbStaffCredential, "Please enter your Pelvania email", requiredCheck: true))
            {
                Log.Event("The Pelvania email is missing", SharedEnums.LogLevel.Warning);
                this.OvcLoading.HideLoading();
                return false;
            }
            
            if (!this.TxtEmail.Text.IsValidEmailAddress())
            {
                this.SnbStaffCredential.ShowMessage("Please correct your Pelvania email to continue", SharedEnums.MessageType.Error);
                this.TxtEmail.Focus();
                Log.Event("The Pelvania email is missing", SharedEnums.LogLevel.Warning);
                this.OvcLoading.HideLoading();
                return false;
            }

            if (!this.TxtPassword.Validate(this.SnbStaffCredential, "Please enter your Pelvania password", requiredCheck: true))
            {
                Log.Event("The Pelvania password is missing", SharedEnums.LogLevel.Warning);
                this.OvcLoading.HideLoading();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true after a successful sign-in, false after Cancel, and null otherwise.
        /// </summary>
        public bool? GetResult()
        {
            return _dialogResult;
        }
        #endregion


    }
}
