/*
 * Checks that the school's servers can be reached and signs a staff user in to the school's live
 * sync service. TestServerConnections rebuilds the URL status map with InitConnectionStatus, turns
 * the stored proxy settings into a WebProxy with GetProxy, then probes each URL in turn. SignIn
 * resolves the proxy, builds the live sync URL from the school domain, posts the credentials, and
 * copies keys and version bounds into Session. It then finds the staff record locally, or after a
 * staff download, marks it selected through SaveSelectedStaff, and replaces every stored
 * AppSetting row. ErrorMessage from the base class is the shared error channel: GetProxy writes
 * it, and TestServerConnections reads it to detect a bad proxy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Settings;
using Common.Shared;
using JetBrains.Annotations;
using Humanizer;
using static Common.Settings.EnrolmentAppSettings;

namespace AdmissionsPlus.ViewModels
{
    /// <summary>
    /// Callers read results from the public fields and from ErrorMessage after each awaited call.
    /// </summary>
    public class ConnectionSettingsViewModel : Common.ViewModels.BaseViewModel
    {
        /// <summary>
        /// Maps each probed URL to whether it answered. It is null until InitConnectionStatus runs,
        /// and every entry starts out false.
        /// </summary>
        [CanBeNull] public Dictionary<string, bool> ConnectionStatuses;

        /// <summary>
        /// Set by SignIn when the running assembly version is below the latest version reported by
        /// the server. It is reset to false at the start of every SignIn.
        /// </summary>
        public bool IsNewVersionAvailable;
        /// <summary>
        /// Set by SignIn when the running assembly version is below the minimum version reported by
        /// the server. It is reset to false at the start of every SignIn.
        /// </summary>
        public bool IsAppOutDated;

        /// <summary>
        /// Returns null both when no settings are given and when building the proxy fails. The two
        /// cases differ only in ErrorMessage, which only the failure path sets.
        /// </summary>
        private WebProxy GetProxy([CanBeNull] ProxySetting proxySetting)
        {
            if (proxySetting == null)
            {
                return null;
            }
            try
            {
                // An empty port uses the host-only constructor, while a port such as "8080" uses
                // the host-and-port overload. A non-numeric port such as "80a" makes int.Parse
                // throw, and that exception lands in the catch below.
                var proxy = proxySetting.Port.IsNullOrWhiteSpace() ? new WebProxy(proxySetting.Host) : new WebProxy(proxySetting.Host, int.Parse(proxySetting.Port));
                // Credentials are attached only when a username is present. UseDefaultCredentials
                // is turned off so the explicit credential is sent instead of the logged-on
                // user's. The stored password is decrypted here.
                if (proxySetting.Username.IsNotNullOrWhiteSpace())
                {
                    proxy.UseDefaultCredentials = false;
                    proxy.Credentials = new NetworkCredential(proxySetting.Username, proxySetting.Password.Decrypt());
                }
                Log.Event("Get proxy completed");
                return proxy;
            }
            catch (Exception ex)
            {
                // This message is how TestServerConnections knows to stop before probing.
                ErrorMessage = "Invalid host or port specified";
                Log.Event("Cannot get proxy", ex, SharedEnums.LogLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// Replaces the map on each call, so results from an earlier test are discarded. Both
        /// entries restart as false.
        /// </summary>
        public void InitConnectionStatus(string schoolUrl)
        {
            var schoolApiUrl = schoolUrl.ToEnrolmentApiUrl();
            // A single fixed file on the file host is requested to test whether that host is
            // reachable.
            var tenantUrl = "https://files.example/uploads/global/sims_application/file/TestFile.jpg";

            ConnectionStatuses = new Dictionary<string, bool>
            {
                { schoolApiUrl, false },
                { tenantUrl, false },
            };
        }

        /// <summary>
        /// Returns true only when every URL in ConnectionStatuses answered. On failure ErrorMessage
        /// explains why.
        /// </summary>
        public async Task<bool> TestServerConnections(string schoolUrl, ProxySetting proxy)
        {
            // Cleared first because the check after GetProxy would otherwise see an error left by
            // an earlier call.
            this.ErrorMessage = string.Empty;

            // Built before the proxy check, so a refused proxy still leaves statuses for the dialog to show.
            InitConnectionStatus(schoolUrl);

            var webProxy = GetProxy(proxy);

            // A null proxy with no message means no proxy settings were given, so the test
            // continues with a null proxy.
            if (this.ErrorMessage.IsNotNullOrWhiteSpace())
            {
                return false;
            }

            // Iterates over a copy of the keys so that writing results into the dictionary inside
            // the loop does not disturb the enumeration.
            var connections = new List<string>(ConnectionStatuses.Keys);
            foreach (var connection in connections)
            {
                // Only the label shown to the user changes; the real URL is still probed. The file
                // URL is shown as its host root, and the school API URL is replaced by
                // "*".ToApiUrl().
                var showingUrl = connection.Contains("https://files.example/") ? "https://files.example/" : connection;
                if (showingUrl.Contains(Session.ApiUrlSuffix))
                {
                    showingUrl = "*".ToApiUrl();
                }
                LoadingHelpers.UpdateMessage($"Checking connection to {showingUrl}");
                // Task.Run keeps the blocking check off the calling thread so the loading message
                // can refresh. The checks run one after another, not in parallel.
                var checkingResult = await Task.Run(() => connection.CheckResponse(webProxy));
                ConnectionStatuses[connection] = checkingResult;
            }

            if (ConnectionStatuses.All(c => c.Value))
            {
                Log.Event("Can connect to Live Sync servers");
                return true;
            }
            // Logs each failing entry. Interpolating the KeyValuePair prints it as "[url, False]".
            foreach (var connectionStatus in ConnectionStatuses)
            {
                if (!connectionStatus.Value)
                {
                    Log.Event($"Cannot connect to the URL: {connectionStatus}", SharedEnums.LogLevel.Error);
                }
            }

            // The same message is used whichever URL failed, and the log above records which one.
            ErrorMessage = "Please ensure the Pelvania Enrolment App can connect to all Admissions+ servers";
            return false;
        }

        /// <summary>
        /// Returns false with a reason in ErrorMessage on most failure paths. On success Session
        /// holds the keys, the user's identity and the version bounds.
        /// </summary>
        public async Task<bool> SignIn(string schoolUrl, string username, string password, ProxySetting proxy)
        {
            // Flags are reset so a failed attempt never keeps the results of an earlier sign-in.
            IsNewVersionAvailable = false;
            IsAppOutDated = false;

            this.ErrorMessage = string.Empty;

            var webProxy = GetProxy(proxy);
            // The proxy is applied through ConfigureProxy before the login request below.
            webProxy.ConfigureProxy();

            // The school domain is taken from the URL the user entered.
            Session.CurrentSchoolDomain = schoolUrl.ToSchoolDomain();

            if (!Session.CurrentSchoolDomain.IsNullOrWhiteSpace())
            {
                var useStaging = App.AppSettings?.IsLiveSyncStaging.ToBoolean() ?? false;
                var environmentDomain = useStaging ? ".staging-sync.example/" : ".live-sync.example/";
                Session.SchoolLiveSyncApiUrl = $"https://{Session.CurrentSchoolDomain}{environmentDomain}";
            }
            else
            {
                ErrorMessage = $"Unknown live sync school URL: '{Session.SchoolLiveSyncApiUrl}'";
                Log.Event(ErrorMessage ?? "", SharedEnums.LogLevel.Error);
                return false;
            }

            // The anonymous object is the login request body. Email and password are trimmed, and
            // the running assembly version is sent alongside them.
            var credentials = new
            {
                email = username.Trim(),
                password = password.Trim(),
                app_version = Assembly.GetExecutingAssembly().GetName().Version.ToString()
            };

            var (data, status, jsonString, _) = await Task.Run(() =>
                Session.SchoolLiveSyncApiUrl.Post<Authentication>("staffs/login", credentials));

            var loginAuthentication = data;

            var appVersion = Assembly.GetExecutingAssembly().GetName().Version;

            // Keys are cleared before the response is checked, so every failure below leaves
            // Session without keys from an earlier session.
            Session.LiveSyncApiKey = null;
            Session.LiveSyncApiSecret = null;
            // A non-Ok status or an empty body fails the sign-in before any field of the response
            // is read.
            if (status != SharedEnums.ApiStatus.Ok || loginAuthentication == null)
            {
                ErrorMessage = $"Cannot sign in with status: {status}";
                Log.Event($"{ErrorMessage} & response: {data}", SharedEnums.LogLevel.Error);
                return false;
            }

            // A credential rejection arrives inside an Ok response as an error code, compared here
            // case-insensitively after trimming.
            if (loginAuthentication.ErrorCode.ToLowerTrim() == "e401".ToLowerTrim())
            {
                ErrorMessage = $"Invalid email or password. Please try again.";
                Log.Event("Invalid Pelvania credentials", SharedEnums.LogLevel.Warn);
                return false;
            }

            // Any other unsuccessful response also ends the sign-in with false.
            if (loginAuthentication?.IsSuccess != true)
            {
                Log.Event($"Authentication failed with message: {ErrorMessage}", SharedEnums.LogLevel.Error);
                return false;
            }

            // Key and secret are stored only after every check above has passed.
            Session.LiveSyncApiKey = loginAuthentication.ApiKey;
            Session.LiveSyncApiSecret = loginAuthentication.ApiSecret;
            Session.AppLatestVersion = loginAuthentication.AppLatestVersion;
            Session.AppMinimumVersion = loginAuthentication.AppMinimumVersion;

            // The raw URL the user entered is kept, not the derived live sync URL.
            Session.SchoolApiUrl = schoolUrl;
            Session.UserName = loginAuthentication.FirstName + " " + loginAuthentication.LastName;

            Session.AppLatestVersion = loginAuthentication.AppLatestVersion;
            Session.AppMinimumVersion = loginAuthentication.AppMinimumVersion;
            Session.UserEmail = username.Trim();
            Session.NeedDownloadWarmDataOnLogin = true;
            Log.Event($"Signin successful. User: '{Session.UserName}', Email: '{Session.UserEmail}', School Live Sync API URL: '{Session.SchoolLiveSyncApiUrl}'");

            try
            {
                var latestVersion = new Version(Session.AppLatestVersion);
                if (appVersion < latestVersion)
                {
                    IsNewVersionAvailable = true;
                }
            }
            catch (Exception)
            {
                Session.AppLatestVersion = appVersion.ToString();
            }

            // The same comparison is applied to the minimum version, with the same fallback to the
            // running version.
            try
            {
                var minVersion = new Version(Session.AppMinimumVersion);
                if (appVersion < minVersion)
                {
                    IsAppOutDated = true;
                }
            }
            catch (Exception)
            {
                Session.AppMinimumVersion = appVersion.ToString();
            }

            Staff matchedStaff;
            // DbContext reports an open failure through HasError rather than by throwing, and
            // sign-in then fails with its message.
            using (var db = new DbContext())
            {
                if (db.HasError)
                {
                    ErrorMessage = db.ErrorMessage;
                    return false;
                }

                // Get staff information
                var inputStaffEmail = username.ToLowerTrim();
                // Matching ignores case: the input is lowered and trimmed, and each stored email
                // is lowered.
                matchedStaff =
                    db.Set<Staff>().FirstOrDefault(st =>
                        st.Email.ToLower() == inputStaffEmail);

                // A user not yet known locally triggers a staff download and sync, after which the
                // lookup runs again. IsSyncing is raised for the duration of the download.
                if (matchedStaff == null)
                {
                    Session.IsSyncing = true;
                    var staffsFromServer = StaffSyncHelper.DownloadStaffData();
                    if (staffsFromServer.IsNotEmpty())
                    {
                        StaffSyncHelper.SyncStaffData(staffsFromServer);
                    }
                    Session.IsSyncing = false;
                    matchedStaff =
                        db.Set<Staff>().FirstOrDefault(st =>
                            st.Email.ToLower() == inputStaffEmail);
                    // If the user is still missing after the sync, the account authenticated but
                    // has no staff record.
                    if (matchedStaff == null)
                    {
                        ErrorMessage = "The email is valid, but only staff members can access the application.";
                        Log.Event("Invalid Pelvania accounts", SharedEnums.LogLevel.Warn);
                        return false;
                    }
                }
            }

            // Runs after the lookup context is disposed; SaveSelectedStaff opens its own context.
            SaveSelectedStaff(matchedStaff);

            using (var db = new DbContext())
            {
                try
                {
                    // This list becomes the complete settings table. Values known at login are
                    // filled in; the rest are null, which clears values from an earlier session
                    // because all existing rows are removed below. Reset timestamps are written to
                    // millisecond precision with a literal Z and are null when Session has none.
                    var settings = new List<AppSetting>
                    {
                        new AppSetting
                        {
                            Key = "School URL",
                            Value = schoolUrl
                        },
                        new AppSetting
                        {
                            Key = "Pagination size",
                            Value = Session.PaginationSize.ToString()
                        },
                        new AppSetting
                        {
                            Key = "Received Dates",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Last Downloaded Cold Data At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Enable Offer Contract",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Initial Sync Duration Seconds",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Hot Sync Duration Seconds",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Warm Sync Duration Seconds",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Cold Sync Duration Seconds",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "School Name",
                            Value = Session.SchoolName
                        },
                        new AppSetting
                        {
                            Key = "School Logo URL",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "App Version",
                            Value = Assembly.GetExecutingAssembly().GetName().Version.ToString()
                        },
                        new AppSetting
                        {
                            Key = "App Student Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "App Grade Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "App Student Course Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "App Student Class Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "App Document Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "App Telephone Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "App Admission Offer Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "App Enrolment Setting Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "App Deleted Objects Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Web Student Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Web Grade Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Web Student Course Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Web Student Class Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Web Document Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Web Telephone Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Web Admission Offer Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Web Enrolment Setting Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Web Deleted Objects Last Sync At",
                            Value = null
                        },
                        new AppSetting
                        {
                            Key = "Server Last Reset At",
                            Value = Session.ServerLastResetAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'")
                        },
                        new AppSetting
                        {
                            Key = "Server Last Reset Settings At",
                            Value = Session.ServerLastResetSettingsAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'")
                        },
                    };

                    // A missing flag counts as false. It is pushed to the main window directly,
                    // while its stored setting stays null.
                    var enableOfferContract = loginAuthentication.EnableOfferContract ?? false;
                    App.MainWindow.EnableOfferContract = enableOfferContract;

                    // Only strings in exact yyyy-MM-dd form are kept, so one with slashes or a
                    // missing day is dropped silently. A null list throws inside this try and ends
                    // in the catch below.
                    var receivedDates = loginAuthentication.ReceivedDates.Where(d => d.IsNotNullOrWhiteSpace()
                                                                                     && DateTime.TryParseExact(d, "yyyy-MM-dd",
                                                                                         CultureInfo.InvariantCulture,
                                                                                         DateTimeStyles.None,
                                                                                         out var _)).Select(d =>
                        DateTime.ParseExact(d, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                            DateTimeStyles.None)).ToList();
                    // Labels show the year and abbreviated month, newest first. Two dates in the
                    // same month give two entries with the same text.
                    App.MainWindow.ReceivedDates = receivedDates.Select(d => new ReceivedDate
                    {
                        Text = d.ToString("yyyy MMM"),
                        Value = d
                    }).OrderByDescending(d => d.Value).ToList();

                    // Every existing row is removed, so no setting from a previous school or user
                    // survives.
                    var removeSettings = db.Set<AppSetting>().ToList();
                    if (removeSettings.Any())
                    {
                        db.Set<AppSetting>().RemoveRange(removeSettings);
                    }

                    db.Set<AppSetting>().AddRange(settings);

                    // One SaveChanges commits the removal and the insert together.
                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    // The method still returns true below, and ErrorMessage then holds this save
                    // error.
                    ErrorMessage = "Cannot save settings back to the local database";
                    Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
                }
            }

            return true;
        }

        /// <summary>
        /// Marks one staff row as selected, matched by AdmissionsPlusId. If either id is null or no
        /// row matches, it returns without changing the database or Session.
        /// </summary>
        public void SaveSelectedStaff([NotNull] Staff selectedStaff)
        {
            using (var db = new DbContext())
            {
                var staffTable = db.Set<Staff>();

                var selectedStaffInDb = staffTable.FirstOrDefault(af =>
                    af.AdmissionsPlusId != null && selectedStaff.AdmissionsPlusId != null &&
                    af.AdmissionsPlusId == selectedStaff.AdmissionsPlusId);

                if (selectedStaffInDb == null) { return; }

                // Every row is cleared before the match is set, so after saving only that row is
                // selected.
                foreach (var staff in staffTable)
                {
                    staff.IsSelected = false;
                }

                selectedStaffInDb.IsSelected = true;
                db.SaveChanges();

                // Session receives the object passed in, not the row loaded from this context.
                Session.CurrentStaff = selectedStaff;
                
                // Tracking fields and StaffInfo are filled only when AppTracking exists. StaffInfo
                // reads as "email - name (role)".
                if (App.AppTracking == null) { return; }

                App.AppTracking.StaffEmail = selectedStaff.Email;
                App.AppTracking.StaffName = selectedStaff.FullName;
                App.AppTracking.StaffRole = selectedStaff.Role;
                Session.StaffInfo = selectedStaff.Email + " - " + selectedStaff.FullName + " (" + selectedStaff.Role + ")";
            }
        }
    }
}
