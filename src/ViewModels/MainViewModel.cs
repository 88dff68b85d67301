/*
 * Decides at start-up which state the main window opens in, and loads the shared data it needs.
 * The constructor clears every flag through InitData and probes the database with
 * CheckDatabaseLocked. It stops early when the file cannot be opened, when the context reports an
 * error, or when the file, the settings, the forms or the credential are missing; only otherwise
 * does LoadCoreData run. LoadCoreData fills the session with the current application form, its
 * enrolment setting, school details and API URL, then reloads grade qualifications through a
 * context of its own. DownloadData, LoadApplicationFormData and SaveApplicationForm each open a
 * fresh DbContext to run the first sync, list forms with student counts, and store the user's
 * choice.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using AdmissionsPlus.Views;
using Common;
using Common.Extensions;
using Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace AdmissionsPlus.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// These come from the School Name and School Logo URL rows of AppSetting, and are empty
        /// when the row or its value is missing.
        /// </summary>
        public string SchoolName;
        public string SchoolLogo;
        public List<Qualification> GradeQualifications;

        public List<ApplicationForm> ApplicationForms;

        /// <summary>
        /// Start-up flags that InitData clears and the constructor sets. A locked database raises
        /// creation, download and form selection together, while a failure inside LoadCoreData
        /// raises only HasDatabaseLoadError.
        /// </summary>
        public bool IsDatabaseLocked;
        public bool NeedDatabaseCreation;
        public bool HasDatabaseLoadError;
        public bool NeedDownloadData;
        public bool NeedSelectApplicationForm;

        public MainViewModel()
        {
            //initialize data
            InitData();

            IsDatabaseLocked = CheckDatabaseLocked();
            if(IsDatabaseLocked) 
            {
                //Force GC here since it is possible that some resources were not released. This will help to unlock the database file
                GC.Collect();
                GC.WaitForPendingFinalizers();

                ErrorMessage = "The database file is inaccessible. Please contact your support team for assistance.";
                NeedDatabaseCreation = true;//User still can choice to create another database
                // All three options are raised together, so each choice stays open while the file
                // is unusable.
                NeedDownloadData = true;
                NeedSelectApplicationForm = true;
                return;
            }

            // This path is used only for the File.Exists test below.
            var databasePath = System.IO.Path.Combine(Session.DatabaseDirectory, "local.db");
            using (DbContext dbContext = new DbContext())
            {
                // When the context fails to initialise, its message is passed up and every flag
                // stays false, so neither creation nor loading runs.
                if(dbContext.HasError) 
                {
                    ErrorMessage = dbContext.ErrorMessage;
                    return;
                }
                
                //check if the database needs to be created
                if(!File.Exists(databasePath) || dbContext.Set<AppSetting>().IsEmpty() || dbContext.Set<ApplicationForm>().IsEmpty() || App.AppSettings.AdmissionsPlusCredential == null)
                {
                    // A missing file, an empty AppSetting or ApplicationForm table, or a missing
                    // credential each leads to database creation, and core data is not loaded.
                    NeedDatabaseCreation = true;
                    return;
                }
                
                //load core data
                LoadCoreData(dbContext);
            };
        }

        /// <summary>
        /// Returns every flag to false, the lists to empty and ErrorMessage to empty, so nothing is
        /// flagged unless a later step sets it.
        /// </summary>
        private void InitData()
        {
            ErrorMessage = string.Empty;

            IsDatabaseLocked = false;
            NeedDatabaseCreation = false;
            HasDatabaseLoadError = false;
            NeedDownloadData = false;
            NeedSelectApplicationForm = false;

            GradeQualifications = new List<Qualification>();
            ApplicationForms = new List<ApplicationForm>();
        }

        /// <summary>
        /// Runs as three independent try blocks. A failure in one sets HasDatabaseLoadError and is
        /// logged, but the later steps still run, and ErrorMessage keeps the message of the last
        /// step that failed.
        /// </summary>
        private void LoadCoreData(DbContext dbContext)
        {
            try
            {
                // Archived forms are dropped and the rest ordered by Position. That order also
                // decides which form FirstOrDefault picks below when more than one is marked
                // selected.
                ApplicationForms = dbContext.Set<ApplicationForm>().Where(af => !af.IsArchived).OrderBy(af => af.Position).ToList();
                // All over an empty list is true, so having no active forms also asks the user to
                // pick one.
                NeedSelectApplicationForm = ApplicationForms.All(af => !af.IsSelected);

                //get selected application form
                Session.CurrentApplicationForm = ApplicationForms.FirstOrDefault(af => af.IsSelected);
            }
            catch (Exception ex)
            {
                HasDatabaseLoadError = true;
                ErrorMessage = "Cannot get app settings data.";
                Log.Event(ErrorMessage, ex);
            }

            //load enrolment setting
            try
            {
                // A setting the session already holds is kept, and without a current form there is
                // nothing to match. Because of the null checks, a form or setting with no
                // AdmissionsPlus id never matches.
                if(Session.EnrolmentSetting == null && Session.CurrentApplicationForm != null)
                {
                    Session.EnrolmentSetting = dbContext.Set<EnrolmentSetting>().FirstOrDefault(s => s.AdmissionsPlusApplicationFormId != null && Session.CurrentApplicationForm.AdmissionsPlusId != null && s.AdmissionsPlusApplicationFormId == Session.CurrentApplicationForm.AdmissionsPlusId);
                }
            }
            catch (Exception ex)
            {
                HasDatabaseLoadError = true;
                ErrorMessage = "Cannot load enrolment settings data.";
                Log.Event(ErrorMessage, ex);
            }

            //load app setting data
            try
            {
                // The rows are read once into memory, and the key lookups and missing-key tests
                // below run against this snapshot.
                var appSettings = dbContext.Set<AppSetting>().ToList();

                //get school logo
                SchoolLogo = appSettings.FirstOrDefault(s => s.Key == "School Logo URL")?.Value ?? string.Empty;

                //get school info
                App.AppTracking.SchoolName = SchoolName = Session.SchoolName = appSettings.FirstOrDefault(s => s.Key == "School Name")?.Value ?? string.Empty;
                // SchoolUrl is the value the credential URL is compared with further down.
                App.AppTracking.SchoolUrl = appSettings.FirstOrDefault(s => s.Key == "School URL")?.Value ?? string.Empty;

                //init app settings if they do not exist
                var defaultAppSetting = new List<string> 
                { 
                    "App Student Last Sync At", 
                    "App Grade Last Sync At", 
                    "App Student Course Last Sync At", 
                    "App Student Class Last Sync At", 
                    "App Document Last Sync At", 
                    "App Telephone Last Sync At", 
                    "App Admission Offer Last Sync At",
                    "App Enrolment Setting Last Sync At",

                    "Web Student Last Sync At",
                    "Web Grade Last Sync At",
                    "Web Student Course Last Sync At",
                    "Web Student Class Last Sync At",
                    "Web Document Last Sync At",
                    "Web Telephone Last Sync At",
                    "Web Admission Offer Last Sync At",
                    "Web Enrolment Setting Last Sync At",

                    "Server Last Reset At", 
                    "Last Downloaded Cold Data At",
                    "Server Last Reset Settings At",
                    "Initial Sync Duration Seconds",
                    "Hot Sync Duration Seconds",
                    "Warm Sync Duration Seconds",
                    "Cold Sync Duration Seconds",
                };
                // Each missing key is added with a null value and saved straight away; keys
                // already present keep their values.
                foreach (var key in defaultAppSetting)
                {
                    if(appSettings.All(s => s.Key != key))
                    {
                        dbContext.Set<AppSetting>().Add(new AppSetting { Key = key, Value = null });
                        dbContext.SaveChanges();
                    }
                }

                //make sure the School URL app setting is set to the AdmissionsPlusCredential.Url setting in the AppSettings table
                if(appSettings.All(s => s.Key != "School URL"))
                {
                    // The in-memory list predates the insert, so SchoolUrl takes the inserted credential URL here.
                    dbContext.Set<AppSetting>().Add(new AppSetting { Key = "School URL", Value = App.AppSettings?.AdmissionsPlusCredential?.Url });
                    dbContext.SaveChanges();
                    App.AppTracking.SchoolUrl = App.AppSettings?.AdmissionsPlusCredential?.Url ?? string.Empty;
                }

                //make sure the API URL is set to the AdmissionsPlusCredential.Url setting in the AppSettings file
                if(App.AppSettings?.AdmissionsPlusCredential != null && App.AppTracking.SchoolUrl != App.AppSettings.AdmissionsPlusCredential.Url)
                {
                    App.AppSettings.AdmissionsPlusCredential.Url = App.AppTracking.SchoolUrl;
                    App.AppSettings.Save();
                }
                // This is read after the sync above, so the session gets the URL just written to
                // the credential.
                Session.SchoolApiUrl = App.AppSettings?.AdmissionsPlusCredential?.Url ?? string.Empty;
            }
            catch (Exception ex)
            {
                HasDatabaseLoadError = true;
                ErrorMessage = "Cannot load app settings data.";
                Log.Event(ErrorMessage, ex);
            }

            //load grade qualifications
            LoadGradeQualifications();
        }

        /// <summary>
        /// Opens its own context and replaces GradeQualifications. On failure the list is left
        /// empty and ErrorMessage is set, but HasDatabaseLoadError is not touched.
        /// </summary>
        public void LoadGradeQualifications()
        {
            //init grade qualifications
            using (DbContext dbContext = new DbContext())
            {
                try
                {
                    GradeQualifications = dbContext.Set<Qualification>().ToList();
                    return;
                }
                catch (Exception ex)
                {
                    ErrorMessage = "Cannot load grade qualifications data";
                    Log.Event(ErrorMessage, ex);
                    GradeQualifications = new List<Qualification>();
                    return;
                }
            }
        }

        /// <summary>
        /// Runs the first sync through the window's EnrolmentViewModel, creating one when none
        /// exists. The status check runs before IsSyncing is set and before SyncData starts.
        /// </summary>
        public void DownloadData()
        {
            ErrorMessage = string.Empty;
            
            //start syncing data
            if(App.MainWindow.EnrolmentViewModel == null)
            {
                App.MainWindow.EnrolmentViewModel = new EnrolmentViewModel();
            }

            App.MainWindow.EnrolmentViewModel.CheckSyncStatus(false, false);
            Session.IsSyncing = true;

            App.MainWindow.EnrolmentViewModel.SyncData(isInitialSync: true);
            // A failed status check or download leaves its reason on the enrolment view model; it is handed on, so
            // the main window shows its "Cannot download data" panel.
            ErrorMessage = App.MainWindow.EnrolmentViewModel.ErrorMessage ?? string.Empty;
            // Marked as run whether or not the sync succeeded. The enrolment view model is then
            // dropped, so the next DownloadData builds a new one.
            Session.HasInitialSyncRun = true;
            App.MainWindow.EnrolmentViewModel = null;
        }

        /// <summary>
        /// Reloads the active forms in Position order, then fills TotalStudents on each by counting
        /// the students whose application form id equals the form's AdmissionsPlusId.
        /// </summary>
        public void LoadApplicationFormData()
        {
            ApplicationForms = new List<ApplicationForm>();

            using (DbContext dbContext = new DbContext())
            {
                var students = dbContext.Set<Student>();
                ApplicationForms = dbContext.Set<ApplicationForm>().Where(af => !af.IsArchived).OrderBy(af => af.Position).ToList();
                foreach (var applicationForm in ApplicationForms)
                {
                    applicationForm.TotalStudents = students.Count(s => s.AdmissionsPlusApplicationFormId == applicationForm.AdmissionsPlusId);
                }
            }
        }

        /// <summary>
        /// Makes one form the only selected active form and sets it as current in the session.
        /// </summary>
        public void SaveApplicationForm(ApplicationForm selectedApplicationForm)
        {
            ErrorMessage = string.Empty;

            using (DbContext dbContext = new DbContext())
            {
                var applicationForms = dbContext.Set<ApplicationForm>().Where(af => !af.IsArchived);
                // The match is by AdmissionsPlusId, not by object. A form with a null id is never
                // found, so the method stops with ErrorMessage set and leaves the database
                // unchanged.
                var applicationForm = applicationForms.FirstOrDefault(af => af.AdmissionsPlusId != null && selectedApplicationForm.AdmissionsPlusId != null && af.AdmissionsPlusId == selectedApplicationForm.AdmissionsPlusId);
                if(applicationForm == null)
                {
                    ErrorMessage = "Unable to locate the existing application form data in the local database!";
                    return;
                }

                //reset current selected record
                foreach (var appForm in applicationForms)
                {
                    // Archived forms are outside this query, so they keep their flag.
                    appForm.IsSelected = false;
                }

                // The session's enrolment setting is replaced here, and becomes null when the form
                // has none. LoadCoreData, by contrast, only fills an empty one.
                Session.EnrolmentSetting = dbContext.Set<EnrolmentSetting>().FirstOrDefault(s => s.AdmissionsPlusApplicationFormId != null && selectedApplicationForm.AdmissionsPlusId != null && s.AdmissionsPlusApplicationFormId == selectedApplicationForm.AdmissionsPlusId);

                //mark selected application form
                applicationForm.IsSelected = true;
                // A single SaveChanges stores both the cleared flags and the new selection.
                dbContext.SaveChanges();

                Session.CurrentApplicationForm = applicationForm;
                // Name and id are joined by " || ", so a form named Year 7 with id 12 is tracked
                // as "Year 7 || 12".
                App.AppTracking.CurrentApplicationForm = Session.CurrentApplicationForm.Name + " || " + Session.CurrentApplicationForm.AdmissionsPlusId;
            }
        }

        /// <summary>
        /// Probes the database with Database.Exists and returns true on any exception, not only a
        /// lock. Locked and Busy get one message, other SQLite errors another, and any other error
        /// a third, each logged. False means the probe ran, whether or not the database exists.
        /// </summary>
        private bool CheckDatabaseLocked()
        {
            try
            {
                var isDatabaseExists = new DbContext().Database.Exists();
                Log.Event($"Is database existing: {isDatabaseExists}");
            }
            catch (SQLiteException ex)
            {
                if(ex.ErrorCode == (int)SQLiteErrorCode.Locked || ex.ErrorCode == (int)SQLiteErrorCode.Busy)
                {
                    ErrorMessage = "Local database is locked";
                    Log.Event(ErrorMessage, ex);
                    return true;
                }

                ErrorMessage = "An database error occurred";
                Log.Event(ErrorMessage, ex);
                return true;
            }
            catch (Exception ex)
            {
                ErrorMessage = "Unexpected error occurred";
                Log.Event(ErrorMessage, ex);
                return true;
            }

            return false;
        }
    }
}
