/*
 * Code-behind for a WPF dialog that edits the sign-in and proxy settings, checks that the servers
 * can be reached, signs in and saves the result. When the dialog loads, LoadData builds the view
 * model on a background thread, binds it and fills the fields from App.AppSettings. The Connect
 * button or Enter in a credential field runs ConnectToServers. That method validates the form and
 * the proxy, tests the connections, colours the status icons, signs in, then stores the credential
 * and proxy and closes. Paired masked and plain password controls are kept equal by mirror
 * handlers behind guard flags, and proxy values are cached while the proxy toggle is off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using Common.Controls;
using Common.Extensions;
using Common.Helpers;
using Common.Settings;
using Common.Shared;
using Humanizer;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.ViewModels;

namespace AdmissionsPlus.Views.Dialogs;

public partial class ConnectionSettingsDialog : BaseDialog
{
    // Fields
    public bool CanConnectToServers;
    /// <summary>
    /// Both flags are reset to false at the start of every connect attempt and end true only when
    /// the matching step succeeds. Being public, they can still be read after the dialog closes.
    /// </summary>
    public bool IsValidLogin;
    /// <summary>
    /// Null until the background task in LoadData finishes. The two accessors below dereference it
    /// without a check, so they need LoadData to have completed.
    /// </summary>
    private ConnectionSettingsViewModel ConnectionSettingsViewModel;

    public bool IsAppOutDated()
    {
        return ConnectionSettingsViewModel.IsAppOutDated;
    }

    public bool IsNewVersionAvailable()
    {
        return ConnectionSettingsViewModel.IsNewVersionAvailable;
    }

    /// <summary>
    /// Building the view model runs on the thread pool so the dialog stays responsive. The await
    /// then resumes on the UI thread, so the control updates that follow are allowed. A view model
    /// error is shown once for five seconds and then cleared, so it is consumed and not shown
    /// again.
    /// </summary>
    private async void LoadData()
    {
        Log.Event("Loading data");

        await Task.Run(() => ConnectionSettingsViewModel = new ConnectionSettingsViewModel());

        // The binding is set only after construction, so bindings see the finished view model
        // rather than null.
        DataContext = ConnectionSettingsViewModel;

        LoadConnectionSettings();
        LoadProxySettings();

        TxblLiveSyncUrl.Text = "*".ToEnrolmentApiUrl();
        TxblAwsUrl.Text = "https://files.example/";

        if (ConnectionSettingsViewModel.ErrorMessage.IsNotNullOrWhiteSpace())
        {
            SnbConnectionSettings.ShowMessage(ConnectionSettingsViewModel.ErrorMessage, SharedEnums.MessageType.Failure, duration: 5.Seconds());
            ConnectionSettingsViewModel.ErrorMessage = string.Empty;
        }

        OvcLoading.HideLoading();
    }

    /// <summary>
    /// Steps in order: validate the form and the proxy, show the overlay, persist settings, test
    /// the connections in the background, update the icons, sign in, then store the credential and
    /// proxy, apply the proxy, save, refresh the main window and close. Each failure path hides the
    /// overlay and returns, leaving the dialog open for correction.
    /// </summary>
    private async Task ConnectToServers()
    {
        // Validate connection settings
        if (!ValidateForm())
        {
            return;
        }

        // Validate proxy
        if (!ValidateProxy())
        {
            return;
        }

        // Show loading
        OvcLoading.ShowLoading("Checking the Live Sync connections");
        // Awaiting here returns control to the dispatcher, which gives it a chance to draw the
        // overlay before the work starts.
        await ThreadHelpers.Sleep();

        // Reset variables
        CanConnectToServers = false;
        IsValidLogin = false;

        // Save App Settings
        App.AppSettings.Save();

        // Get school URL from UI
        string schoolUrl = TxtSchoolUrl.Text.Trim();

        // Get proxy setting from UI
        EnrolmentAppSettings.ProxySetting proxy = TglProxySettings.IsChecked.ToBoolean()
            ? new EnrolmentAppSettings.ProxySetting
            {
                Host = TxtProxyHost.Text.Trim(),
                Port = TxtProxyPort.Text.Trim(),
                Username = TxtProxyUsername.Text.Trim(),
                Password = TxtProxyPassword.Password.Trim().Encrypt()
            }
            : null;

        // Check connections to servers
        await Task.Run(async () =>
        {
            // The task's return value is discarded. The outcome is carried by CanConnectToServers,
            // and the per-server results are read afterwards from ConnectionStatuses.
            bool isConnected = await ConnectionSettingsViewModel.TestServerConnections(schoolUrl, proxy);

            return CanConnectToServers = isConnected;
        });

        // Update connection status to server names
        foreach (var kvp in ConnectionSettingsViewModel.ConnectionStatuses)
        {
            UpdateConnectionStatus(kvp.Value, kvp.Key);
        }

        // Cannot connect to servers? Stop
        if (CanConnectToServers == false)
        {
            SnbConnectionSettings.ShowMessage(ConnectionSettingsViewModel.ErrorMessage, SharedEnums.MessageType.Failure, duration: 5.Seconds());

            //  Hide loading
            OvcLoading.HideLoading();

            return;
        }

        // Try signing in
        bool isValidLogin =
            await ConnectionSettingsViewModel.SignIn(TxtSchoolUrl.Text.Trim().ToApiUrl(),
                                                     TxtEmail.Text,
                                                     TxtPassword.Password, proxy);

        // Set to variable
        IsValidLogin = isValidLogin;

        if (IsValidLogin == false)
        {
            SnbConnectionSettings.ShowMessage(ConnectionSettingsViewModel.ErrorMessage, SharedEnums.MessageType.Failure);

            // Hide loading
            OvcLoading.HideLoading();

            return;
        }

        // Show message
        OvcLoading.UpdateMessage("Connect to Live Sync servers successfully", SharedEnums.MessageType.Success);

        // Save setting
        App.AppSettings.AdmissionsPlusCredential = new EnrolmentAppSettings.AdmissionsPlusSetting
        {
            Email = TxtEmail.Text,
            Token = Session.UserToken.Encrypt(),
            Url = TxtSchoolUrl.Text.Trim().ToApiUrl(),
        };
        // Comparing the nullable IsChecked with false means only an explicit false stores no
        // proxy. The password stored here is encrypted.
        App.AppSettings.Proxy = TglProxySettings.IsChecked == false ?
            null :
            new EnrolmentAppSettings.ProxySetting
            {
                Host = TxtProxyHost.Text.Trim(),
                Port = TxtProxyPort.Text.Trim(),
                Username = TxtProxyUsername.Text.Trim(),
                Password = TxtProxyPassword.Password.Encrypt()
            };

        // Configure proxy
        App.AppSettings.GetProxy().ConfigureProxy(true);

        // Save App Settings
        App.AppSettings.Save();

        // Refresh app's info
        App.MainWindow.UpdateAppInfo();

        // Write log
        Log.All($"School URL: '{App.AppSettings.AdmissionsPlusCredential.Url}'");
        Log.Event($"Admissions+ email: '{App.AppSettings.AdmissionsPlusCredential?.Email ?? string.Empty}'");
        Log.Event("Updated connection settings");

        // Show success message
        await ThreadHelpers.Sleep(1.Seconds());

        // Hide loading
        OvcLoading.HideLoading();

        // Close dialog
        Close();
    }

    /// <summary>
    /// Only the email and URL come from the saved credential; the password is not restored. With a
    /// saved email, the password field is therefore usually the first empty field, and it receives
    /// focus.
    /// </summary>
    private void LoadConnectionSettings()
    {
        Log.Event("Loading connection settings");

        TxtEmail.Text = App.AppSettings.AdmissionsPlusCredential?.Email ?? string.Empty;
        TxtSchoolUrl.Text = (App.AppSettings.AdmissionsPlusCredential?.Url ?? string.Empty).ToSchoolDomain();

        if (TxtEmail.Text.IsNullOrWhiteSpace())
        {
            TxtEmail.Focus();
        }
        else if (TxtPassword.Password.IsNullOrWhiteSpace())
        {
            TxtPassword.Focus();
        }
        else if (TxtSchoolUrl.Text.IsNullOrWhiteSpace())
        {
            TxtSchoolUrl.Focus();
        }

        Log.Event("Loaded connection settings");
    }

    /// <summary>
    /// The checks run in a fixed order: email present, email format, password present, URL present.
    /// The first failure hides the overlay and returns false, so at most one problem is reported
    /// per click.
    /// </summary>
    private bool ValidateForm()
    {
        if (TxtEmail.Validate(SnbConnectionSettings, "Please enter your Admissions+ email") == false)
        {
            Log.Event("The Admissions+ email is missing", SharedEnums.LogLevel.Warning);

            // Hide loading
            OvcLoading.HideLoading();

            return false;
        }
        if (TxtEmail.Text.IsValidEmailAddress() == false)
        {
            SnbConnectionSettings.ShowMessage("Please correct your Admissions+ email to continue");

            TxtEmail.Focus();

            Log.Event("The Admissions+ email is missing", SharedEnums.LogLevel.Warning);

            // Hide loading
            OvcLoading.HideLoading();

            return false;
        }

        if (TxtPassword.Validate(SnbConnectionSettings, "Please enter your Admissions+ password") == false)
        {
            Log.Event("The Admissions+ password is missing", SharedEnums.LogLevel.Warning);

            // Hide loading
            OvcLoading.HideLoading();

            return false;
        }

        if (TxtSchoolUrl.Validate(SnbConnectionSettings, "Please enter your Admissions+ URL") == false)
        {
            Log.Event("The Admissions+ URL is missing", SharedEnums.LogLevel.Warning);

            // Hide loading
            OvcLoading.HideLoading();

            return false;
        }

        return true;
    }
    // Constructor
    public ConnectionSettingsDialog()
    {
        InitializeComponent();

        Log.Event("Initialized");

        // Shows the API URL suffix inside the school field, so the user types only the part before
        // it.
        MaterialDesignThemes.Wpf.TextFieldAssist.SetSuffixText(TxtSchoolUrl, Session.ApiUrlSuffix.Remove("/"));

        // The overlay is set up once here and is then reused for every connect attempt.
        OvcLoading.SwitchMode(SharedEnums.LoadingMode.Update, true);
        OvcLoading.UpdateTitle("Connection settings");
    }

    // Event Handlers
    private void ConnectionSettingsDialog_OnLoaded(object sender, RoutedEventArgs e)
    {
        Log.Event("Loaded");

        // LoadData is async void, so this handler returns before the data is ready.
        LoadData();
    }

    private void ConnectionSettingsDialog_OnUnloaded(object sender, RoutedEventArgs e)
    {
        SnackbarHelpers.Untrack(SnbConnectionSettings);

        Log.Event("Unloaded");
    }

    /// <summary>
    /// Async void, as event handlers must be. Enter in a credential field starts the same flow
    /// through ConnectToServers.
    /// </summary>
    private async void BtnConnect_OnClick(object sender, RoutedEventArgs e)
    {
        Log.Event("Button Connect is OnClick");

        await ConnectToServers();
    }

    /// <summary>
    /// A null result means not tested yet (grey, pending icon), true means reached (green, check
    /// icon) and false means failed (red, disconnect icon). The URL chooses the target: the exact
    /// test-file URL updates the files icon, and a URL ending in the enrolment domain updates the
    /// Live Sync icon. Any other URL, including the default empty one, changes nothing. For
    /// example, (false, "x.school-enrolment.example/") turns the Live Sync icon red with the
    /// disconnect symbol.
    /// </summary>
    private void UpdateConnectionStatus(bool? isConnected, string url = "")
    {
        // Color
        var color = SharedConstants.COLOR_GRAY;
        if (isConnected != null)
        {
            color = isConnected.ToBoolean() ? SharedConstants.COLOR_GREEN : SharedConstants.COLOR_RED;
        }

        // Icon
        var icon = MaterialDesignThemes.Wpf.PackIconKind.LanPending;
        if (isConnected != null)
        {
            icon = isConnected.ToBoolean() ? MaterialDesignThemes.Wpf.PackIconKind.LanCheck : MaterialDesignThemes.Wpf.PackIconKind.LanDisconnect;
        }

        // AWS
        if (url == "https://files.example/uploads/global/sims_application/file/TestFile.jpg")
        {
            IcoAwsStatus.Foreground = color;
            IcoAwsStatus.Kind = icon;

            return;
        }

        // Live Sync API
        if (url.EndsWith(".school-enrolment.example/"))
        {
            IcoLiveSyncStatus.Foreground = color;
            IcoLiveSyncStatus.Kind = icon;
        }
    }

    private async void TxtCredentials_OnKeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter starts a connection; every other key passes through untouched.
        if (e.Key != Key.Enter)
        {
            return;
        }

        Log.Event("TextBox Credentials is OnKeyDown with Enter key");

        await ConnectToServers();
    }

    /// <summary>
    /// An empty school field marks Live Sync as failed. Any text resets it to pending, because the
    /// typed address has not been tested yet.
    /// </summary>
    private void TxtSchoolUrl_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        Log.Event("TextBlock SchoolUrl is OnTextChanged");
        if (TxtSchoolUrl.Text.IsNullOrWhiteSpace())
        {
            UpdateConnectionStatus(false, "*".ToEnrolmentApiUrl());

            return;
        }

        UpdateConnectionStatus(null, "*".ToEnrolmentApiUrl());
    }

    /// <summary>
    /// Swaps the masked box and the plain box. Both always hold the same text, so nothing is lost
    /// by switching. The eye icon shows the action the next click will take.
    /// </summary>
    private void BdrShowPassword_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event("Border ShowPassword is OnPreviewMouseLeftButtonDown");

        if (_isShowPassword)
        {
            TxtRevealedPassword.Hide(true);
            TxtPassword.Show();

            IcoShowPassword.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
        }
        else
        {
            TxtRevealedPassword.Show();
            TxtPassword.Hide(true);

            IcoShowPassword.Kind = MaterialDesignThemes.Wpf.PackIconKind.EyeOff;
        }

        _isShowPassword = !_isShowPassword;
    }

    /// <summary>
    /// Guard that stops the two mirror handlers from feeding each other. Setting one control raises
    /// the other's change event, which would otherwise set the first control again.
    /// </summary>
    private bool _isUpdatingPassword;
    private bool _isShowPassword;

    private void TxtPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        // The show-password button is visible only while there is password text.
        BdrShowPassword.Visibility = TxtPassword.Password.Any().ToVisibility();

        // Trace: the user types in the masked box, so the flag is set, the plain box is updated,
        // and its TextChanged handler sees the flag and returns. The flag is then cleared.
        if (_isUpdatingPassword)
        {
            return;
        }

        _isUpdatingPassword = true;

        TxtRevealedPassword.Text = TxtPassword.Password;

        _isUpdatingPassword = false;
    }

    private void TxtRevealedPassword_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        BdrShowPassword.Visibility = TxtRevealedPassword.Text.Any().ToVisibility();

        if (_isUpdatingPassword)
        {
            return;
        }

        _isUpdatingPassword = true;

        TxtPassword.Password = TxtRevealedPassword.Text;

        _isUpdatingPassword = false;
    }

    private void BdrShowProxyPassword_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event("Border ShowProxyPassword is OnPreviewMouseLeftButtonDown");

        if (_isShowProxyPassword)
        {
            TxtRevealedProxyPassword.Hide(true);
            TxtProxyPassword.Show();

            IcoShowProxyPassword.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
        }
        else
        {
            TxtRevealedProxyPassword.Show();
            TxtProxyPassword.Hide(true);

            IcoShowProxyPassword.Kind = MaterialDesignThemes.Wpf.PackIconKind.EyeOff;
        }

        _isShowProxyPassword = !_isShowProxyPassword;
    }

    private bool _isUpdatingProxyPassword;
    private bool _isShowProxyPassword;
    /// <summary>
    /// Proxy values kept while the toggle is off, so that turning it back on restores what was
    /// entered before. The password is cached in plain text.
    /// </summary>
    private string _lastProxyHostValue = string.Empty;
    private string _lastProxyPortValue = string.Empty;
    private string _lastProxyUsernameValue = string.Empty;
    private string _lastProxyPasswordValue = string.Empty;

    private void TxtProxyPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (_isUpdatingProxyPassword)
        {
            return;
        }

        _isUpdatingProxyPassword = true;

        TxtRevealedProxyPassword.Text = TxtProxyPassword.Password;

        _isUpdatingProxyPassword = false;
    }

    /// <summary>
    /// Same guarded mirroring as the main password pair, applied to the proxy password controls.
    /// </summary>
    private void TxtRevealedProxyPassword_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isUpdatingProxyPassword)
        {
            return;
        }

        _isUpdatingProxyPassword = true;

        TxtProxyPassword.Password = TxtRevealedProxyPassword.Text;

        _isUpdatingProxyPassword = false;
    }

    /// <summary>
    /// Setting IsChecked can raise the Checked or Unchecked handler, which copies the cache into
    /// the fields. The assignments below then set the cache and fields from the saved proxy
    /// regardless. The stored password is decrypted for display.
    /// </summary>
    private void LoadProxySettings()
    {
        TglProxySettings.IsChecked = App.AppSettings?.Proxy != null;
        SpnProxySettings.IsEnabled = App.AppSettings?.Proxy != null;
        _lastProxyHostValue = App.AppSettings?.Proxy == null ? string.Empty : App.AppSettings.Proxy.Host;
        _lastProxyPortValue = App.AppSettings?.Proxy == null ? string.Empty : App.AppSettings.Proxy.Port;
        _lastProxyUsernameValue = App.AppSettings?.Proxy == null ? string.Empty : App.AppSettings.Proxy.Username;
        _lastProxyPasswordValue = App.AppSettings?.Proxy == null ? string.Empty : App.AppSettings.Proxy.Password.Decrypt();
        TxtProxyHost.Text = _lastProxyHostValue;
        TxtProxyPort.Text = _lastProxyPortValue;
        TxtProxyUsername.Text = _lastProxyUsernameValue;
        TxtProxyPassword.Password = _lastProxyPasswordValue;
        _isShowProxyPassword = TxtProxyPassword.Password.IsNotNullOrWhiteSpace();

        Log.Event("Loaded Proxy settings");
    }

    /// <summary>
    /// Passes at once when the proxy is off. Otherwise the host and port must be present, and the
    /// port must parse as an unsigned integer. "8080" passes, and so does " 8080 " because the
    /// default parse allows surrounding whitespace, while "-1" and "80a" fail.
    /// </summary>
    private bool ValidateProxy()
    {
        bool useProxy = TglProxySettings.IsChecked.ToBoolean();
        Log.Event($"Use Proxy: {useProxy}");
        if (useProxy == false)
        {
            return true;
        }

        if (TxtProxyHost.Validate(SnbConnectionSettings, "Please enter proxy host") == false)
        {
            Log.Event("Proxy host is empty", SharedEnums.LogLevel.Warning);

            return false;
        }

        if (TxtProxyPort.Validate(SnbConnectionSettings, "Please enter proxy port") == false)
        {
            Log.Event("Proxy port is empty", SharedEnums.LogLevel.Warning);

            return false;
        }

        if (uint.TryParse(TxtProxyPort.Text, out _))
        {
            return true;
        }

        Log.Event($"Proxy port is invalid integer: {TxtProxyPort.Text}", SharedEnums.LogLevel.Warning);
        SnbConnectionSettings.ShowMessage("Please enter a positive integer for the proxy port");

        return false;
    }

    /// <summary>
    /// Turning the proxy on restores the values cached when it was last turned off, or the loaded
    /// values.
    /// </summary>
    private void TglProxySettings_OnChecked(object sender, RoutedEventArgs e)
    {
        Log.Event("Toggle ProxySettings is OnChecked");

        SpnProxySettings.Enable();

        TxtProxyHost.Text = _lastProxyHostValue;
        TxtProxyPort.Text = _lastProxyPortValue;
        TxtProxyUsername.Text = _lastProxyUsernameValue;
        TxtProxyPassword.Password = _lastProxyPasswordValue;
    }

    /// <summary>
    /// Caches the trimmed values and then clears the fields, so the disabled section shows nothing.
    /// ConnectToServers ignores these fields while the toggle is off.
    /// </summary>
    private void TglProxySettings_OnUnchecked(object sender, RoutedEventArgs e)
    {
        Log.Event("Toggle ProxySettings is OnUnchecked");

        SpnProxySettings.Disable();

        _lastProxyHostValue = TxtProxyHost.Text.Trim();
        _lastProxyPortValue = TxtProxyPort.Text.Trim();
        _lastProxyUsernameValue = TxtProxyUsername.Text.Trim();
        _lastProxyPasswordValue = TxtProxyPassword.Password.Trim();

        TxtProxyHost.Text = string.Empty;
        TxtProxyPort.Text = string.Empty;
        TxtProxyUsername.Text = string.Empty;
        TxtProxyPassword.Password = string.Empty;
    }

    /// <summary>
    /// The clicked Grid's Tag must be the TextBlock whose text is copied; any other sender or tag
    /// is ignored. Clipboard.SetText can throw when the clipboard cannot be opened, so the failure
    /// is logged and reported instead of crashing.
    /// </summary>
    private void GrdUrl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event("Grid Url is OnPreviewMouseLeftButtonDown");

        if (sender is not Grid grd)
        {
            return;
        }

        if (grd.Tag is not TextBlock txb)
        {
            return;
        }

        try
        {
            System.Windows.Clipboard.SetText(txb.Text.Trim());
            SnbConnectionSettings.ShowMessage("Copied to the clipboard", SharedEnums.MessageType.Success);
        }
        catch (Exception exception)
        {
            Log.Event("Cannot copy API url to the clipboard", exception, SharedEnums.LogLevel.Error);

            SnbConnectionSettings.ShowMessage("Cannot copy", SharedEnums.MessageType.Failure);
        }
    }

    /// <summary>
    /// Opens Explorer with the main executable selected; the quotes keep paths with spaces intact.
    /// If the file is absent, the application folder itself is opened through the shell.
    /// </summary>
    private void TxblMainApp_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event("TextBlock MainApp is OnPreviewMouseLeftButtonDown");

        try
        {
            string appFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pelvania Enrolment App.exe");
            if (File.Exists(appFilePath) == false)
            {
                Process.Start(new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory) { UseShellExecute = true });
                return;
            }

            string argument = "/select, \"" + appFilePath + "\"";
            Process.Start("explorer.exe", argument);
        }
        catch (Exception exception)
        {
            Log.Event("Cannot open app directory and select A+ SIMS Application.exe", exception, SharedEnums.LogLevel.Error);
        }
    }

    /// <summary>
    /// Same behaviour as the handler above, but it selects the updater executable.
    /// </summary>
    private void TxblAutoUpdater_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Log.Event("TextBlock MainApp is OnPreviewMouseLeftButtonDown");

        try
        {
            string appFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pelvania Enrolment App Updater.exe");
            if (File.Exists(appFilePath) == false)
            {
                Process.Start(new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory) { UseShellExecute = true });
                return;
            }

            string argument = "/select, \"" + appFilePath + "\"";
            Process.Start("explorer.exe", argument);
        }
        catch (Exception exception)
        {
            Log.Event("Cannot open app directory and select Pelvania Enrolment App Updater.exe", exception, SharedEnums.LogLevel.Error);
        }
    }
}
