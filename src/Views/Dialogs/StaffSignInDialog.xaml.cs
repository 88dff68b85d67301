/*
 * Signs staff in before the app continues, with a fallback to offline mode when the server cannot
 * be reached. On load the view model is built off the UI thread, bound as DataContext, and used to
 * prefill the email. SignIn validates the form, asks the view model to authenticate, and on
 * success switches the session online, saves settings and refreshes the main window. Rejected
 * credentials only show an error; other failures ask the user to retry or continue offline. The
 * button and Enter key close the dialog with true when SignIn reports success, and the password
 * box is mirrored into a plain text box for show and hide.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.ViewModels;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Humanizer;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using MessageType = Common.Shared.SharedEnums.MessageType;
using LogLevel = Common.Shared.SharedEnums.LogLevel;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class StaffSignInDialog : BaseDialog
    {
        public StaffSignInDialog()
        {
            InitializeComponent();
            Log.Event("Initialized");
        }

        /// <summary>
        /// _isUpdatingPassword stops the two password change handlers from re-triggering each
        /// other; _isShowPassword records which control is visible.
        /// </summary>
        bool _isUpdatingPassword, _isShowPassword;
        bool? _dialogResult;

        /// <summary>
        /// Null until LoadData finishes, so IsAppOutDated and IsNewVersionAvailable must only be
        /// called after the dialog has loaded.
        /// </summary>
        public StaffSignInViewModel StaffSignInViewModel;

        public bool IsAppOutDated() => StaffSignInViewModel.IsAppOutDated;

        public bool IsNewVersionAvailable() => StaffSignInViewModel.IsNewVersionAvailable;

        async void LoadData()
        {
            Log.Event("Loading data");
            // The view model is built on a worker thread; after the await the method resumes on
            // the UI thread, where DataContext and the controls can be set.
            await Task.Run(() => StaffSignInViewModel = new StaffSignInViewModel());
            DataContext = StaffSignInViewModel;

            // With a selected staff email, focus goes to the password box; with no selected staff
            // or a blank email, it goes to the email box.
            TxtEmail.Text = StaffSignInViewModel.SelectedStaff?.Email ?? string.Empty;
            if (TxtEmail.Text.IsNullOrWhiteSpace())
            {
                TxtEmail.Focus();
            }
            else
            {
                TxtPassword.Focus();
            }

            await ThreadHelpers.Sleep();
            OvcLoading.HideLoading();
        }

        /// <summary>
        /// Returns true when the caller should close with a true result: after online sign-in
        /// succeeds or after the user chooses to continue offline.
        /// </summary>
        async Task<bool> SignIn()
        {
            if (!ValidateForm())
            {
                return false;
            }

            OvcLoading.ShowLoading("Checking the Pelvania server connections");
            await ThreadHelpers.Sleep();

            // On success the session email is copied into the saved credential only if one exists,
            // but the settings file is saved either way.
            if (await StaffSignInViewModel.SignIn(TxtEmail.Text, TxtPassword.Password))
            {
                SnbStaffCredential.ShowMessage("Connect to Pelvania servers successfully.", MessageType.Information);
                await ThreadHelpers.Sleep(1.Seconds());

                OvcLoading.HideLoading();
                Session.IsOfflineMode = false;
                if (App.AppSettings.AdmissionsPlusCredential is not null)
                {
                    App.AppSettings.AdmissionsPlusCredential.Email = Session.UserEmail;
                }

                FileExtensions.Save(App.AppSettings);

                App.MainWindow.UpdateAppInfo();
                return true;
            }

            // Rejected credentials stop here with the view model's message; only other failures
            // reach the offline prompt below.
            if (StaffSignInViewModel.IsInvalidCredentials)
            {
                SnbStaffCredential.ShowMessage(StaffSignInViewModel.ErrorMessage, MessageType.Error);
                OvcLoading.HideLoading();
                return false;
            }

            var confirmDialog = new ConfirmDialog("We’re unable to verify your Pelvania credentials. This may occur when you are unable to connect to the internet or Pelvania services." + Environment.NewLine +
                                                  "To continue, you have the option to temporarily skip authentication." + Environment.NewLine +
                                                  "This will enable offline mode, but please note that you won’t receive live updates from students or other teachers." + Environment.NewLine +
                                                  "You will be prompted to switch back to online mode when the app reconnects to the live sync servers.",
                                                  "Confirm",
                                                  "SKIP AUTHENTICATION & CONTINUE",
                                                  "RETRY",
                                                  false,
                                                  false,
                                                  false);

            confirmDialog.ShowModal();
            var confirmResult = confirmDialog.GetResult();
            // A null result abandons this attempt with the overlay hidden; false repeats the whole
            // sign-in, validation included, by calling SignIn recursively.
            if (confirmResult == null)
            {
                OvcLoading.HideLoading();
                return false;
            }

            // When the retried sign-in succeeds, this branch disables the button and closes the
            // dialog itself before returning true to the caller.
            if (confirmResult == false)
            {
                OvcLoading.HideLoading();
                var signInResult = await SignIn();
                if (!signInResult)
                {
                    return false;
                }

                BtnSignIn.Disable();
                await ThreadHelpers.Sleep(1.Seconds());
                OvcLoading.HideLoading();
                _dialogResult = true;
                Close();
                return true;
            }

            // Any other result switches to offline mode without a server sign-in; the overlay
            // stays up through the one second pause, then true lets the caller close the dialog.
            StaffSignInViewModel.LoadReceivedDate();
            StaffSignInViewModel.LoadEnableOfferContract();
            Session.IsOfflineMode = true;
            BtnSignIn.Disable();
            await ThreadHelpers.Sleep(1.Seconds());
            OvcLoading.HideLoading();
            return true;
        }

        /// <summary>
        /// Checks run in this order: email present, email well formed, password present. The first
        /// failure stops validation and hides the loading overlay.
        /// </summary>
        bool ValidateForm()
        {
            if (!TxtEmail.Validate(SnbStaffCredential, "Please enter your Pelvania email"))
            {
                Log.Event("The Pelvania email is missing", LogLevel.Debug);
                OvcLoading.HideLoading();
                return false;
            }

            if (!TxtEmail.Text.IsValidEmailAddress())
            {
                SnbStaffCredential.ShowMessage("Please correct your Pelvania email to continue", MessageType.Error);
                TxtEmail.Focus();
                Log.Event("The Pelvania email is missing", LogLevel.Debug);
                OvcLoading.HideLoading();
                return false;
            }

            if (!TxtPassword.Validate(SnbStaffCredential, "Please enter your Pelvania password"))
            {
                Log.Event("The Pelvania password is missing", LogLevel.Debug);
                OvcLoading.HideLoading();
                return false;
            }

            return true;
        }

        #region Events

        private void StaffSignInDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            Log.Event("Loaded");
            LoadData();
        }

        void StaffSignInDialog_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Removes the snackbar from SnackbarHelpers tracking once the dialog leaves the visual
            // tree.
            SnackbarHelpers.Untrack(SnbStaffCredential);
            Log.Event("Unloaded");
        }

        async void BtnSignIn_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button SignIn is OnClick");
            var signInResult = await SignIn();
            if (!signInResult)
            {
                return;
            }

            _dialogResult = true;
            Close();
        }

        void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button Cancel is OnClick");
            _dialogResult = false;
            Close();
        }

        /// <summary>
        /// Only Enter starts a sign-in, using the same close path as the sign-in button.
        /// </summary>
        async void TxtCredentials_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            Log.Event("TextBox Credentials is OnKeyDown with Enter key");
            var signInResult = await SignIn();
            if (!signInResult)
            {
                return;
            }

            _dialogResult = true;
            Close();
        }

        void BdrShowPassword_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Log.Event("Border ShowPassword is OnPreviewMouseLeftButtonDown");
            // Swaps the masked and plain password controls and the eye icon, then flips the flag,
            // so each click alternates between the two states.
            if (_isShowPassword)
            {
                TxtRevealedPassword.Hide();
                TxtPassword.Show();
                IcoShowPassword.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
            }
            else
            {
                TxtRevealedPassword.Show();
                TxtPassword.Hide();
                IcoShowPassword.Kind = MaterialDesignThemes.Wpf.PackIconKind.EyeOff;
            }

            _isShowPassword = !_isShowPassword;
        }

        void TxtPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_isUpdatingPassword)
            {
                return;
            }

            // The flag is set around the write because assigning the other control's text raises
            // its change handler, which would otherwise write back here.
            _isUpdatingPassword = true;
            TxtRevealedPassword.Text = TxtPassword.Password;
            _isUpdatingPassword = false;
        }

        void TxtRevealedPassword_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (_isUpdatingPassword)
            {
                return;
            }

            _isUpdatingPassword = true;
            TxtPassword.Password = TxtRevealedPassword.Text;
            _isUpdatingPassword = false;
        }

        #endregion

        public bool? GetResult() => _dialogResult;
    }
}
