/*
 * Resolves the current application form and its enrolment setting into the shared Session, then
 * rebuilds the per-status student collections and hands them to Session. The constructor runs
 * LoadData, so creating the view model reads the database straight away. LoadData returns early on
 * a database error or when no form can be chosen, and the later steps are skipped. Otherwise it
 * replaces every student collection with an empty one and calls ReloadStudentData,
 * ReloadAppSettings and ReloadEnrolmentStatusData in turn. ReloadRecalculateData runs last, so
 * Session receives whichever collections the properties hold once those steps have finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AdmissionsPlus.Helpers;
using static AdmissionsPlus.Helpers.Enums;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using Common;
using static Common.Shared.SharedEnums;
using Common.ViewModels;
using EnrolmentStatus = AdmissionsPlus.Models.App.EnrolmentStatus;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        // Student lists
        private ObservableCollection<Student> _allStudents;
        private ObservableCollection<Student> _pendingStudents;
        private ObservableCollection<Student> _detailsToBeCheckedStudents;
        private ObservableCollection<Student> _readyToEnrolStudents;
        private ObservableCollection<Student> _enrolledStudents;
        private ObservableCollection<Student> _enrolmentWaitingStudents;
        private ObservableCollection<Student> _enrolmentDeclinedStudents;
        private ObservableCollection<EnrolmentStatus> _enrolmentStatuses;

        public bool NeedResetDatabase;
        public ServerConnectionStrength ServerConnectionStrength;
        private bool _isCheckingLiveServerStatus;

        // Download data flags
        private bool _isInitialStudentSync;
        private bool _isInitialGradeSync;
        private bool _isInitialStudentCourseSync;
        private bool _isInitialStudentClassSync;
        private bool _isInitialDocumentSync;
        private bool _isInitialTelephoneSync;
        private bool _isInitialEnrolmentSettingSync;
        private bool _isInitialDeletedObjectsSync;
        private bool _isInitialApplicationFormSync;
        private bool _isInitialAdmissionOfferSync;

        private bool _needDownloadStudentData;
        private bool _needDownloadGuardianData;
        private bool _needDownloadStepData;
        private bool _needDownloadSectionData;
        private bool _needDownloadSectionPropertyData;
        private bool _needDownloadPropertyData;
        private bool _needDownloadPropertyOptionData;
        private bool _needDownloadStudentPropertyData;
        private bool _needDownloadPropertyFileData;
        private bool _needDownloadGradeData;
        private bool _needDownloadStudentCourseData;
        private bool _needDownloadStudentClassData;
        private bool _needDownloadDocumentData;
        private bool _needDownloadTelephoneData;
        private bool _needDownloadEnrolmentSettingData;
        private bool _needDownloadClassData;
        private bool _needDownloadDeletedObjectsData;
        private bool _needDownloadApplicationFormData;
        private bool _needDownloadGeneralRequirementData;
        private bool _needDownloadCourseData;
        private bool _needDownloadBlockData;
        private bool _needDownloadClassBlockData;
        private bool _needDownloadFormGroupData;
        private bool _needDownloadConversionGradeData;
        private bool _needDownloadSpecificRequirementGroupData;
        private bool _needDownloadSpecificRequirementData;
        private bool _needDownloadDependentCourseData;
        private bool _needDownloadQualificationData;
        private bool _needDownloadStudentReferenceData;
        private bool _needDownloadStudentReferenceRecordData;
        private bool _needDownloadCourseSpecificRequirementData;
        private bool _needDownloadStudentDetailData;
        private bool _needDownloadAdmissionOfferData;
        private bool _needDownloadSchoolHistoryData;
        private bool _needDownloadAdmissionGroupData;
        private bool _needDownloadSiblingData;
        private bool _needDownloadWarmData;
        private bool _needDownloadColdData;

        // LastSync flags for App
        private DateTime? _appStudentLastSyncAt;
        private DateTime? _appGradeLastSyncAt;
        private DateTime? _appStudentCourseLastSyncAt;
        private DateTime? _appStudentClassLastSyncAt;
        private DateTime? _appDocumentLastSyncAt;
        private DateTime? _appTelephoneLastSyncAt;
        private DateTime? _appEnrolmentSettingLastSyncAt;
        private DateTime? _appDeletedObjectsLastSyncAt;
        private DateTime? _appApplicationFormLastSyncAt;
        private DateTime? _appAdmissionOfferLastSyncAt;

        // LastSync flags for Enrolment Admin Web
        private DateTime? _webStudentLastSyncAt;
        private DateTime? _webGradeLastSyncAt;
        private DateTime? _webStudentCourseLastSyncAt;
        private DateTime? _webStudentClassLastSyncAt;
        private DateTime? _webDocumentLastSyncAt;
        private DateTime? _webTelephoneLastSyncAt;
        private DateTime? _webEnrolmentSettingLastSyncAt;
        private DateTime? _webDeletedObjectsLastSyncAt;
        private DateTime? _webApplicationFormLastSyncAt;
        private DateTime? _webAdmissionOfferLastSyncAt;

        // LastSync flags from DownloadInfo table
        private DateTime? _studentLastSyncAt;
        private DateTime? _gradeLastSyncAt;
        private DateTime? _studentCourseLastSyncAt;
        private DateTime? _studentClassLastSyncAt;
        private DateTime? _documentLastSyncAt;
        private DateTime? _telephoneLastSyncAt;
        private DateTime? _enrolmentSettingLastSyncAt;
        private DateTime? _deletedObjectsLastSyncAt;
        private DateTime? _applicationFormLastSyncAt;
        private DateTime? _admissionOfferLastSyncAt;

        /// <summary>
        /// Filled by LoadData with every non-archived application form in database order, without
        /// the Position ordering used when choosing the current form.
        /// </summary>
        private List<ApplicationForm> _applicationForms;

        /// <summary>
        /// Each collection property below is replaced as a whole by LoadData, and the assignment
        /// goes through SetProperty rather than writing the field directly.
        /// </summary>
        public ObservableCollection<Student> AllStudents
        {
            get => _allStudents;
            set => SetProperty(ref _allStudents, value);
        }

        public ObservableCollection<Student> PendingStudents
        {
            get => _pendingStudents;
            set => SetProperty(ref _pendingStudents, value);
        }

        public ObservableCollection<Student> DetailsToBeCheckedStudents
        {
            get => _detailsToBeCheckedStudents;
            set => SetProperty(ref _detailsToBeCheckedStudents, value);
        }

        public ObservableCollection<Student> ReadyToEnrolStudents
        {
            get => _readyToEnrolStudents;
            set => SetProperty(ref _readyToEnrolStudents, value);
        }

        public ObservableCollection<Student> EnrolledStudents
        {
            get => _enrolledStudents;
            set => SetProperty(ref _enrolledStudents, value);
        }

        public ObservableCollection<Student> EnrolmentWaitingStudents
        {
            get => _enrolmentWaitingStudents;
            set => SetProperty(ref _enrolmentWaitingStudents, value);
        }

        public ObservableCollection<Student> EnrolmentDeclinedStudents
        {
            get => _enrolmentDeclinedStudents;
            set => SetProperty(ref _enrolmentDeclinedStudents, value);
        }

        public ObservableCollection<EnrolmentStatus> EnrolmentStatuses
        {
            get => _enrolmentStatuses;
            set => SetProperty(ref _enrolmentStatuses, value);
        }

        /// <summary>
        /// LoadData runs synchronously here. If it returns before the lists are created, the
        /// student collections of a new instance stay null.
        /// </summary>
        public EnrolmentViewModel()
        {
            LoadData();
        }

        /// <summary>
        /// Session.CurrentApplicationForm is looked up only when it is null, so a form chosen
        /// earlier is kept across calls.
        /// </summary>
        public void LoadData()
        {
            // Load current application form
            if (Session.CurrentApplicationForm == null)
            {
                // Only the form lookup is inside this try. An exception sets ErrorMessage and
                // falls through to the guard below, which then replaces that message because the
                // form is still null.
                try
                {
                    using (DbContext dbContext = new DbContext())
                    {
                        // This return leaves LoadData entirely, not just this block, and the using
                        // statement still disposes the context.
                        if (dbContext.HasError)
                        {
                            ErrorMessage = dbContext.ErrorMessage;
                            Log.Event($"Database error: '{ErrorMessage}'");
                            return;
                        }

                        // Query all active application forms ordered by position
                        var activeForms = dbContext.Set<ApplicationForm>()
                                                   .Where(af => !af.IsArchived)
                                                   .OrderBy(af => af.Position)
                                                   .ToList();

                        Log.Event($"Retrieved '{activeForms.Count}' active application form(s) from the database");

                        // First, try to match the form saved as selected
                        var selectedForm = activeForms.FirstOrDefault(af => af.IsSelected);

                        // Example: active forms A (Position 1) and B (Position 2, IsSelected) give
                        // B. If A and B are both selected, A wins because the list is ordered by
                        // Position. If neither is selected, a single active form is taken and two
                        // or more leave the form null.
                        if (selectedForm != null)
                        {
                            Session.CurrentApplicationForm = selectedForm;
                            Log.Event($"Selected application form: '{selectedForm.Name}' (A+ ID: '{selectedForm.AdmissionsPlusId}', Live Sync ID: '{selectedForm.LiveSyncApplicationFormId}')");
                        }
                        else if (activeForms.Count == 1)
                        {
                            Session.CurrentApplicationForm = activeForms.First();
                            Log.Event($"Only one application form found. Auto-selected: '{Session.CurrentApplicationForm.Name}' (A+ ID: '{Session.CurrentApplicationForm.AdmissionsPlusId}', Live Sync ID: '{Session.CurrentApplicationForm.LiveSyncApplicationFormId}')");
                        }
                        else
                        {
                            // This branch is also reached when no active forms exist at all.
                            Log.Event("No selected application form found and more than one exists. Session.CurrentApplicationForm remains null");
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorMessage = "Cannot get current application form.";
                    Log.Event($"{ErrorMessage} with exception message '{e.Message}'", e);
                }
            }

            // Final guard - if application form is still not selected, exit
            if (Session.CurrentApplicationForm == null)
            {
                // The student collections and Session lists are left as they were, because the
                // method returns before they are reset.
                ErrorMessage = "No Application Form is selected. Skip loading data.";
                Log.Event(ErrorMessage, LogLevel.Warning);
                return;
            }

            // Clears any message left by an earlier call now that a form is known.
            ErrorMessage = string.Empty;

            // Initialize lists
            AllStudents = new ObservableCollection<Student>();
            PendingStudents = new ObservableCollection<Student>();
            DetailsToBeCheckedStudents = new ObservableCollection<Student>();
            ReadyToEnrolStudents = new ObservableCollection<Student>();
            EnrolledStudents = new ObservableCollection<Student>();
            EnrolmentWaitingStudents = new ObservableCollection<Student>();
            EnrolmentDeclinedStudents = new ObservableCollection<Student>();

            // A second context is opened for the form list and the enrolment setting. If it
            // reports an error, the method returns with the collections already reset to empty and
            // Session not updated.
            using (var context = new DbContext())
            {
                if (context.HasError)
                {
                    ErrorMessage = context.ErrorMessage;
                    return;
                }

                _applicationForms = context.Set<ApplicationForm>().Where(af => !af.IsArchived).ToList();

                // The setting is cached in Session and only fetched when it is null, so it stays
                // as found even if CurrentApplicationForm changes later. The second condition
                // always holds here because of the guard above.
                if (Session.EnrolmentSetting == null && Session.CurrentApplicationForm != null)
                {
                    // A setting or form without an AdmissionsPlusId never matches, and
                    // FirstOrDefault then leaves Session.EnrolmentSetting null. Example: a form
                    // with AdmissionsPlusId 7 matches the first setting whose
                    // AdmissionsPlusApplicationFormId is 7.
                    Session.EnrolmentSetting = context.Set<EnrolmentSetting>()
                                                      .FirstOrDefault(s => s.AdmissionsPlusApplicationFormId != null &&
                                                                          Session.CurrentApplicationForm.AdmissionsPlusId != null &&
                                                                          s.AdmissionsPlusApplicationFormId == Session.CurrentApplicationForm.AdmissionsPlusId);
                }
            }

            // These steps run in a fixed order after the collections have been reset.
            // ReloadEnrolmentStatusData is passed false on this path.
            ReloadStudentData();
            ReloadAppSettings();
            ReloadEnrolmentStatusData(false);
            // Runs last so that Session picks up the collections as they stand after the other
            // reload steps.
            ReloadRecalculateData();
        }

        /// <summary>
        /// Clears the recalculation flag in Session and assigns each current student collection to
        /// its matching Session property. EnrolmentStatuses is not passed on.
        /// </summary>
        private void ReloadRecalculateData()
        {
            Session.IsRecalculatingStudentData = false;
            Session.AllStudents = AllStudents;
            Session.PendingStudents = PendingStudents;
            Session.DetailsToBeCheckedStudents = DetailsToBeCheckedStudents;
            Session.ReadyToEnrolStudents = ReadyToEnrolStudents;
            Session.EnrolledStudents = EnrolledStudents;
            Session.EnrolmentWaitingStudents = EnrolmentWaitingStudents;
            Session.EnrolmentDeclinedStudents = EnrolmentDeclinedStudents;
        }
    }
}
