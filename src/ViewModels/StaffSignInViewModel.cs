/*
 * Signs a staff member in against the school's live sync API, then records the session, the staff
 * selection and two server-sent settings locally. The constructor reads whichever Staff row is
 * flagged as selected. SignIn builds the API URL from the configured credential URL, posts the
 * credentials, stores keys and version info in the shared Session, and requires the email to match
 * a local Staff row, re-syncing staff data once if it does not. It then saves received dates and
 * the offer-contract flag as AppSetting rows, calls SaveSelectedStaff and compares versions.
 * LoadReceivedDate and LoadEnableOfferContract read those same AppSetting keys back onto the main
 * window.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.Shared;
using Common.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.ViewModels
{
    public class StaffSignInViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by SignIn, together with the two flags below, so the caller can tell why the call
        /// returned what it did; IsNewVersionAvailable and IsAppOutDated can be true even when
        /// SignIn returns true.
        /// </summary>
        public bool IsNewVersionAvailable = false;
        public bool IsAppOutDated = false;
        public bool IsInvalidCredentials = false;
        public Staff SelectedStaff;

        public StaffSignInViewModel()
        {
            // Load the selected staff
            using var context = new DbContext();
            var models = context.Set<Staff>();
            SelectedStaff = models.FirstOrDefault(s => s.IsSelected == true);
        }

        public async Task<bool> SignIn(string username, string password)
        {
            // Reset at the start so flags and messages from an earlier attempt do not carry over
            // into this one.
            IsNewVersionAvailable = false;
            IsAppOutDated = false;
            IsInvalidCredentials = false;
            ErrorMessage = string.Empty;

            // Get Proxy
            var proxy = App.AppSettings.GetProxy();
            proxy.ConfigureProxy(true);

            // Get administrative
            Session.CurrentSchoolDomain = (App.AppSettings.AdmissionsPlusCredential?.Url ?? string.Empty).ToSchoolDomain();

            // An empty or whitespace domain stops sign-in before any request is sent.
            if (Session.CurrentSchoolDomain.IsNotNullOrWhiteSpace())
            {
                var apiDomainSuffix = (App.AppSettings?.IsLiveSyncStaging).ToBoolean() ? ".staging-sync.example/" : ".live-sync.example/";
                Session.SchoolLiveSyncApiUrl = $"https://{Session.CurrentSchoolDomain}{apiDomainSuffix}";
            }
            else
            {
                ErrorMessage = $"Unknown live sync school URL: '{Session.SchoolLiveSyncApiUrl}'";
                Log.Event($"{ErrorMessage}", LogLevel.Error);
                return false;
            }

            // SignIn request
            var credentials = new
            {
                email = username.Trim(),
                password = password.Trim(),
                version = Assembly.GetExecutingAssembly().GetName().Version.ToString()
            };

            // Task.Run moves the synchronous Post off the calling thread; the tuple carries the
            // parsed body, a status, a message and any exception.
            var (response, status, message, exception) = await Task.Run(() => ApiExtensions.Post<Authentication>(Session.SchoolLiveSyncApiUrl, "staffs/login", credentials));

            // Cache the authentication
            var session = response;
            // Captured once and used by both version comparisons at the end.
            var appVersion = Assembly.GetExecutingAssembly().GetName().Version;

            // Cleared before the checks below, so a failed attempt leaves no keys from an earlier
            // session in place.
            Session.LiveSyncApiKey = null;
            Session.LiveSyncApiSecret = null;

            // Handle the error
            if (status != ApiStatus.Success)
            {
                // A failed status does not return here; it only keeps the API message, and the
                // checks below decide the result.
                ErrorMessage = message;
                Log.Event($"{ErrorMessage} & response: {response} & exception: {exception}", LogLevel.Error);
            }

            // The error code is compared lower-cased and trimmed, so "E401" and "e401" both count
            // as bad credentials.
            if (session != null && session.ErrorCode.ToLowerTrim() == "e401".ToLowerTrim())
            {
                ErrorMessage = "Invalid email or password. Please try again.";
                Log.Event("Invalid Pelvania credentials", LogLevel.Warning);

                IsInvalidCredentials = true;

                return false;
            }

            // A null response or any IsSuccess other than true fails here, with ErrorMessage
            // holding the API message if one was set above.
            if (session?.IsSuccess != true)
            {
                Log.Event($"Authentication failed with message: {ErrorMessage}", LogLevel.Error);
                return false;
            }

            // Set the valid session
            Session.LiveSyncApiKey = session.ApiKey;
            Session.LiveSyncApiSecret = session.ApiSecret;
            Session.NeedDownloadWarmDataOnLogin = true;
            Session.AppLatestVersion = session.AppLatestVersion;
            Session.AppMinimumVersion = session.AppMinimumVersion;

            // First and last name joined by one space.
            Session.UserName = session.FirstName + " " + session.LastName;
            Session.UserEmail = username.Trim();

            Log.Event($"Signin successful. User: '{Session.UserName}', Email: '{Session.UserEmail}', School Live Sync API URL: '{Session.SchoolLiveSyncApiUrl}'");

            Staff selectedStaff;

            // One context serves the staff lookup and both settings writes, and is saved once at
            // the end of the block.
            using (var context1 = new DbContext())
            {
                if (context1.HasError)
                {
                    ErrorMessage = context1.ErrorMessage;

                    return false;
                }


                // Both sides are lower-cased, so the email match ignores case; the input is also
                // trimmed.
                var inputStaffEmail = username.ToLowerTrim();
                selectedStaff = context1.Set<Staff>().FirstOrDefault(st => st.Email.ToLower() == inputStaffEmail);

                if (selectedStaff is null)
                {
                    // Try sync staff data again
                    Session.IsSyncing = true;
                    // IsSyncing is true while staff data is downloaded and, if anything came back,
                    // synced before the lookup is repeated.
                    var liveStaffs = StaffSyncHelper.DownloadStaffData();

                    if (liveStaffs.IsNotEmpty())
                    {
                        StaffSyncHelper.SyncStaffData(liveStaffs);
                    }

                    Session.IsSyncing = false;

                    selectedStaff = context1.Set<Staff>().FirstOrDefault(st => st.Email.ToLower() == inputStaffEmail);

                    // The server accepted the account, but no local Staff row has this email even
                    // after the re-sync, so access is refused.
                    if (selectedStaff is null)
                    {
                        ErrorMessage = "The email is valid, but only staff members can access the application.";

                        Log.Event($"Invalid Pelvania accounts", LogLevel.Warning);

                        IsInvalidCredentials = true;

                        return false;
                    }
                }

                // Load updated days
                var receivedDates = session.ReceivedDates
                    .Where(d => d.IsNotNullOrWhiteSpace() && DateTime.TryParseExact(d, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
                    .Select(d => DateTime.ParseExact(d, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None))
                    .ToList();

                // Only entries that parse exactly as yyyy-MM-dd survive the filter above; each is
                // shown as "yyyy MMM" text, newest first.
                App.MainWindow.ReceivedDates = receivedDates.Select(d => new ReceivedDate
                {
                    Text = d.ToString("yyyy MMM"),
                    Value = d
                }).OrderByDescending(d => d.Value).ToList();

                // Save to app settings table
                var appSettings = context1.Set<AppSetting>().ToList();
                // Dates are stored under "Received Dates" as a JSON array of yyyy-MM-dd strings,
                // which LoadReceivedDate later deserializes as DateTime values.
                var appReceivedDates = appSettings.FirstOrDefault(s => s.Key == "Received Dates");

                // The row is created on first sign-in and overwritten on later ones, so there is
                // one row per key.
                if (appReceivedDates is null)
                {
                    appReceivedDates = new AppSetting
                    {
                        Key = "Received Dates",
                        Value = JsonConvert.SerializeObject(receivedDates.Select(d => d.ToString("yyyy-MM-dd")))
                    };
                    context1.Set<AppSetting>().Add(appReceivedDates);
                }
                else
                {
                    appReceivedDates.Value = JsonConvert.SerializeObject(receivedDates.Select(d => d.ToString("yyyy-MM-dd")));
                }

                // Load Enable Offer Contract
                var enableOfferContract = session.EnableOfferContract ?? false;
                // A missing value from the server is treated as false; it is stored as bool text
                // ("True" or "False") for LoadEnableOfferContract to parse.
                App.MainWindow.EnableOfferContract = enableOfferContract;

                var appEnableOfferContract = appSettings.FirstOrDefault(s => s.Key == "Enable Offer Contract");
                if (appEnableOfferContract is null)
                {
                    appEnableOfferContract = new AppSetting
                    {
                        Key = "Enable Offer Contract",
                        Value = enableOfferContract.ToString()
                    };
                    context1.Set<AppSetting>().Add(appEnableOfferContract);
                }
                else
                {
                    appEnableOfferContract.Value = enableOfferContract.ToString();
                }

                // A single save persists both settings.
                context1.SaveChanges();
            }

            // Save selected staff info to db
            SaveSelectedStaff(selectedStaff);

            // Runs after the using block has closed, so SaveSelectedStaff works in its own
            // context.
            try
            {
                var serverAppVersion = new Version(Session.AppLatestVersion);

                if (appVersion < serverAppVersion)
                {
                    IsNewVersionAvailable = true;
                }
            }
            catch (Exception)
            {
                // An unparseable latest-version string (null, empty or malformed) throws, and the
                // session value is replaced by the running version.
                Session.AppLatestVersion = appVersion.ToString();
            }

            try
            {
                var serverAppMinVersion = new Version(Session.AppMinimumVersion);

                if (appVersion < serverAppMinVersion)
                {
                    IsAppOutDated = true;
                }
            }
            catch (Exception)
            {
                Session.AppMinimumVersion = appVersion.ToString();
            }

            // Sign-in counts as successful even when the app is outdated; the caller must check
            // IsAppOutDated.
            return true;
        }

        /// <summary>
        /// Matches the local row by AdmissionsPlusId and returns without any change when either id
        /// is null or no row matches.
        /// </summary>
        public void SaveSelectedStaff(Staff selectedStaff)
        {
            using var context = new DbContext();
            var models = context.Set<Staff>();
            var selectedStaffDb = models.FirstOrDefault(af => af.AdmissionsPlusId != null && selectedStaff.AdmissionsPlusId != null && af.AdmissionsPlusId == selectedStaff.AdmissionsPlusId);

            if (selectedStaffDb is null)
            {
                return;
            }

            // Every row is cleared first, so after the save only the matched row carries
            // IsSelected.
            foreach (var model in models)
            {
                model.IsSelected = false;
            }

            selectedStaffDb.IsSelected = true;

            // Students waiting for an updating staff member get this staff's email, and their flag
            // is cleared so they are not rebound again.
            var teacherNeedRebindUpdatedByTeacherStudents = context.Set<Student>().Where(s => s.NeedRebindUpdatedByTeacher != null && s.NeedRebindUpdatedByTeacher == true).ToList();

            foreach (var student in teacherNeedRebindUpdatedByTeacherStudents)
            {
                student.UpdatedByTeacher = selectedStaffDb.Email;
                student.NeedRebindUpdatedByTeacher = false;
            }

            // Same rebinding for the enrolling staff member.
            var teacherNeedRebindEnrolledByTeacherStudents = context.Set<Student>().Where(s => s.NeedRebindEnrolledByTeacher != null && s.NeedRebindEnrolledByTeacher == true).ToList();

            foreach (var student in teacherNeedRebindEnrolledByTeacherStudents)
            {
                student.EnrolledByTeacher = selectedStaffDb.Email;
                student.NeedRebindEnrolledByTeacher = false;
            }

            // The selection change and both student rebinds are saved together.
            context.SaveChanges();

            // The session receives the passed-in object, not the row loaded from this context.
            Session.CurrentStaff = selectedStaff;

            // StaffInfo is built as "email - name (role)" only when tracking is present.
            if (App.AppTracking != null)
            {
                App.AppTracking.StaffEmail = selectedStaff.Email;
                App.AppTracking.StaffName = selectedStaff.FullName;
                App.AppTracking.StaffRole = selectedStaff.Role;
                Session.StaffInfo = $"{selectedStaff.Email} - {selectedStaff.FullName} ({selectedStaff.Role})";
            }
        }

        /// <summary>
        /// Returns silently when the context reports an error or the key is absent or blank;
        /// deserialization errors are caught and logged.
        /// </summary>
        public void LoadReceivedDate()
        {
            try
            {
                using var context = new DbContext();
                if (context.HasError)
                {
                    ErrorMessage = context.ErrorMessage;
                    return;
                }

                var appSettings = context.Set<AppSetting>().ToList();
                var receivedDates = appSettings.FirstOrDefault(s => s.Key == "Received Dates");

                if (receivedDates is null || receivedDates.Value.IsNullOrWhiteSpace())
                {
                    return;
                }

                // Deserialize the JSON string to a list of DateTime objects
                var receivedDays = JsonConvert.DeserializeObject<List<DateTime>>(receivedDates.Value);

                // Same ordering and text format that SignIn applies.
                App.MainWindow.ReceivedDates = receivedDays.Select(d => new ReceivedDate
                {
                    Text = d.ToString("yyyy MMM"),
                    Value = d
                }).OrderByDescending(d => d.Value).ToList();
            }
            catch (Exception ex)
            {
                Log.Event("Cannot load received date data", ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Returns silently when the key is absent or blank; otherwise its stored text is parsed
        /// with ToBoolean.
        /// </summary>
        public void LoadEnableOfferContract()
        {
            try
            {
                using var context = new DbContext();
                if (context.HasError)
                {
                    ErrorMessage = context.ErrorMessage;
                    return;
                }

                var appSettings = context.Set<AppSetting>().ToList();
                var enableOfferContract = appSettings.FirstOrDefault(s => s.Key == "Enable Offer Contract");

                if (enableOfferContract is null || enableOfferContract.Value.IsNullOrWhiteSpace())
                {
                    return;
                }

                var enable = enableOfferContract.Value.ToBoolean();
                App.MainWindow.EnableOfferContract = enable;
            }
            catch (Exception ex)
            {
                Log.Event("Cannot load enable offer contract data", ex, LogLevel.Error);
            }
        }
    }
}
