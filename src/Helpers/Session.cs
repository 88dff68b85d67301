/*
 * Holds process-wide session state as static members. This covers the logged-in user and school,
 * API URL parts, sync flags and timings, pagination sizes, student collections by enrolment stage
 * and the active snackbar list. Initialize fills in the executable's folder and version and resets
 * credentials, URL parts and a few defaults; every other member keeps its value until set
 * elsewhere. The URL prefix and suffix feed ToApiUrl and ToSchoolDomain, and ActiveSnackbars is
 * the list SnackbarHelpers maintains.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Common;
using AdmissionsPlus.Models.Databases;
using Common.Shared;
using MaterialDesignThemes.Wpf;

namespace AdmissionsPlus.Helpers
{
    public static class Session
    {
        /// <summary>
        /// CurrentApplicationForm and EnrolmentSetting are left untouched by Initialize; only
        /// CurrentStaff is cleared there.
        /// </summary>
        public static ApplicationForm CurrentApplicationForm;

        public static Staff CurrentStaff;

        public static EnrolmentSetting EnrolmentSetting;

        public static void Initialize()
        {
            try
            {
                // Cleared first, so a failure below leaves an empty string rather than an earlier
                // value.
                ExecutingLocation = string.Empty;
                var executingFile = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location);
                if (executingFile.Directory != null)
                {
                    ExecutingLocation = executingFile.Directory.FullName;
                    // AppLatestVersion is set only when the assembly's folder resolves; otherwise
                    // it keeps its previous value.
                    AppLatestVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
            }
            catch (System.Exception ex)
            {
                Log.Event($"Cannot get ExecutingLocation", ex);
            }

            SchoolApiUrl = string.Empty;

            UserToken = string.Empty;
            UserEmail = string.Empty;
            UserName = string.Empty;
            // The LiveSync page sizes and polling interval are not set here and stay 0 until
            // assigned.
            PaginationSize = 500;

            // ToApiUrl places a subdomain between these two parts, and ToSchoolDomain passes them
            // to Remove. Changing either affects every URL built or parsed afterwards.
            ApiUrlPrefix = "https://";
            ApiUrlSuffix = ".school-admissions.example/";

            // A new list replaces any earlier one, so snackbars tracked before this call drop out
            // of it.
            ActiveSnackbars = new List<Snackbar>();

            AppTimeOut = 30;

            CurrentStaff = null;
        }

        public static bool IsSyncing { get; set; }

        public static bool IsRefreshing { get; set; }

        public static bool IsForceResetDatabase { get; set; }

        public static bool IsRecalculatingStudentData { get; set; }

        public static bool IsReUploadStudentData { get; set; }

        public static string ExecutingLocation { get; set; }

        public static string DatabaseDirectory { get; set; }

        public static string SchoolApiUrl { get; set; }

        public static string CurrentSchoolDomain { get; set; }

        public static string SchoolLiveSyncApiUrl { get; set; }

        public static string LiveSyncApiKey { get; set; }

        public static string LiveSyncApiSecret { get; set; }

        public static bool NeedDownloadWarmDataOnLogin { get; set; }

        public static string UserToken { get; set; }

        public static string AppLatestVersion { get; set; }

        public static string AppMinimumVersion { get; set; }

        public static string UserEmail { get; set; }

        public static string ApiUrlPrefix { get; set; }

        public static string ApiUrlSuffix { get; set; }

        public static string UserName { get; set; }

        public static string StaffInfo { get; set; }

        public static string SchoolName { get; set; }

        public static string SchoolLea { get; set; }

        public static string SchoolEstablishmentNumber { get; set; }

        public static string SchoolAddress { get; set; }

        public static string SchoolPostCode { get; set; }

        public static System.DateTime? ServerTime { get; set; }

        public static bool UseLatestVersion { get; set; }

        public static int PaginationSize { get; set; }

        public static System.DateTime? ServerLastResetAt { get; set; }

        public static System.DateTime? ServerLastResetSettingsAt { get; set; }

        public static int LiveSyncStudentPaginationSize { get; set; }

        public static int LiveSyncGradePaginationSize { get; set; }

        public static int LiveSyncStudentCoursePaginationSize { get; set; }

        public static int LiveSyncStudentClassPaginationSize { get; set; }

        public static int LiveSyncDocumentPaginationSize { get; set; }

        public static int LiveSyncTelephonePaginationSize { get; set; }

        public static int LiveSyncAdmissionOfferPaginationSize { get; set; }

        public static int LiveSyncApplicationFormPaginationSize { get; set; }

        public static int LiveSyncEnrolmentSettingPaginationSize { get; set; }

        public static int LiveSyncDeletedObjectsPaginationSize { get; set; }

        public static int LiveSyncPollingInterval { get; set; }

        /// <summary>
        /// One collection per EnrolmentStatus stage other than None and All. Initialize creates
        /// none, so each is null until assigned.
        /// </summary>
        public static ObservableCollection<Student> AllStudents { get; set; }

        public static ObservableCollection<Student> PendingStudents { get; set; }
        
        public static ObservableCollection<Student> DetailsToBeCheckedStudents { get; set; }

        public static ObservableCollection<Student> ReadyToEnrolStudents { get; set; }

        public static ObservableCollection<Student> EnrolledStudents { get; set; }

        public static ObservableCollection<Student> EnrolmentWaitingStudents { get; set; }

        public static ObservableCollection<Student> EnrolmentDeclinedStudents { get; set; }

        /// <summary>
        /// SnackbarHelpers adds a snackbar here when it becomes active and removes it when it
        /// deactivates.
        /// </summary>
        public static List<Snackbar> ActiveSnackbars { get; set; }

        public static int AppTimeOut { get; set; }

        public static bool IsOfflineMode { get; set; }

        public static bool HasInitialSyncRun { get; set; }

        public static double? InitialSyncDurationSeconds { get; set; }

        public static double? HotSyncDurationSeconds { get; set; }

        public static double? WarmSyncDurationSeconds { get; set; }

        public static double? ColdSyncDurationSeconds { get; set; }
    }
}
