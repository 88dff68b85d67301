/*
 * Downloads data from the live-sync API into the local database and records how long the downloads
 * took. SyncData first checks its preconditions and the per-kind download flags. It then runs each
 * flagged download through a timing wrapper that adds the time to a hot, warm or cold total. Each
 * non-empty result list goes to its matching Sync method, and deleted objects are applied last.
 * The warm and cold flag setters arm groups of the fields SyncData reads and clears, and
 * timestamps and durations are kept as key/value AppSetting rows. CheckStudentStatus updates each
 * student's unsynced marker from a server id list, and DownloadGuardianData fetches guardians page
 * by page.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ookii.Dialogs.Wpf;
using Telerik.Windows.Controls;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Common.ViewModels;
using static Common.Shared.SharedEnums;
using IOPath = System.IO.Path;
using AdmissionsPlus.Helpers;
using YamlDotNet.Serialization.NamingConventions;
using Formatting = Newtonsoft.Json.Formatting;
using YamlDotNet.Serialization;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Copies Session.ServerLastResetAt into the "Server Last Reset At" AppSetting row,
        /// inserting the row the first time and overwriting its value after that.
        /// </summary>
        private void SaveServerLastReset()
        {
            using (var dbContext = new DbContext())
            {
                // When the context reports an error, the message goes to ErrorMessage and nothing
                // is written, so the stored value keeps whatever it held before.
                if (dbContext.HasError)
                {
                    ErrorMessage = dbContext.ErrorMessage;
                    return;
                }

                // Every AppSetting row is loaded into memory and then filtered by key; if several
                // rows share the key, only the first one found is updated.
                var appSettings = dbContext.Set<AppSetting>().ToList().FirstOrDefault(s => s.Key == "Server Last Reset At");
                if (appSettings == null)
                {
                    // The timestamp is written as year-month-day, 24-hour time with milliseconds
                    // and a literal Z. If the session value is null, the row is stored with a null
                    // Value rather than skipped.
                    appSettings = new AppSetting {Key = "Server Last Reset At", Value = Session.ServerLastResetAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'")};
                    dbContext.Set<AppSetting>().Add(appSettings);
                }
                else
                {
                    appSettings.Value = Session.ServerLastResetAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                }

                // One SaveChanges call commits either the new tracked row or the changed Value of
                // the existing row.
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Follows the same insert-or-update pattern as SaveServerLastReset, using
        /// Session.ServerLastResetSettingsAt and its own key, so each timestamp lives in a separate
        /// row.
        /// </summary>
        private void SaveServerLastResetSettings()
        {
            using (var dbContext = new DbContext())
            {
                if (dbContext.HasError)
                {
                    ErrorMessage = dbContext.ErrorMessage;
                    return;
                }

                // The key here differs from SaveServerLastReset's key only by the word "Settings";
                // a typo would silently create a separate row.
                var appSettings = dbContext.Set<AppSetting>().ToList().FirstOrDefault(s => s.Key == "Server Last Reset Settings At");
                if (appSettings == null)
                {
                    appSettings = new AppSetting { Key = "Server Last Reset Settings At", Value = Session.ServerLastResetSettingsAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'") };
                    dbContext.Set<AppSetting>().Add(appSettings);
                }
                else
                {
                    appSettings.Value = Session.ServerLastResetSettingsAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                }

                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Arms a full refresh of every warm kind for the next SyncData call, and also sets the
        /// warm master flag that SyncData checks after applying data.
        /// </summary>
        private void SetDownloadWarmDataFlags()
        {
            // Clears the login request so the warm refresh is not armed a second time for the same
            // login.
            Session.NeedDownloadWarmDataOnLogin = false;

            _needDownloadCourseData = true;
            _needDownloadClassData = true;
            _needDownloadGeneralRequirementData = true;
            _needDownloadBlockData = true;
            _needDownloadClassBlockData = true;
            _needDownloadConversionGradeData = true;
            _needDownloadSpecificRequirementGroupData = true;
            _needDownloadSpecificRequirementData = true;
            _needDownloadDependentCourseData = true;
            _needDownloadQualificationData = true;
            _needDownloadStudentReferenceData = true;
            _needDownloadStudentReferenceRecordData = true;
            _needDownloadCourseSpecificRequirementData = true;
            _needDownloadAdmissionGroupData = true;


            // SyncData reads this master flag after applying data. It then calls
            // MarkStudentNeedRecalculateData, stores the warm duration and clears the flag.
            _needDownloadWarmData = true;
        }

        /// <summary>
        /// Arms every cold kind for the next SyncData call. Unlike the warm setter, it does not
        /// touch any Session flag.
        /// </summary>
        public void SetDownloadColdDataFlags()
        {
            _needDownloadGuardianData = true;
            _needDownloadStepData = true;
            _needDownloadSectionData = true;
            _needDownloadPropertyData = true;
            _needDownloadSectionPropertyData = true;
            _needDownloadPropertyOptionData = true;
            _needDownloadStudentPropertyData = true;
            _needDownloadPropertyFileData = true;
            _needDownloadFormGroupData = true;
            _needDownloadStudentDetailData = true;
            _needDownloadSchoolHistoryData = true;
            _needDownloadSiblingData = true;

            // After the apply step, SyncData reads this master flag to record the cold download
            // time and the cold duration, then clears it.
            _needDownloadColdData = true;
        }

        /// <summary>
        /// Returns false only when a non-initial sync has no application form selected. In every
        /// other case it returns true, including when it skips and when a download comes back empty
        /// after an error, because those downloads return empty lists rather than throwing.
        /// </summary>
        public bool SyncData(bool isInitialSync = false)
        {
            // An initial sync may run before any form is chosen; later syncs need
            // Session.CurrentApplicationForm.
            if (!isInitialSync && Session.CurrentApplicationForm == null)
            {
                ErrorMessage = "Unexpected error: no Application Form is selected. Please try again.";
                Log.Event(ErrorMessage, LogLevel.Error);
                return false;
            }

            // When syncing is off, the method reports success without downloading, applying or
            // changing any flag.
            if (!Session.IsSyncing)
            {
                return true;
            }

            // An empty Student, GradeResult or EnrolmentSetting table forces that kind to download
            // even when its flag is clear, so local data lost from these tables is refilled.
            var studentTableEmpty = IsEmptyTable<Student>("Student");
            var gradeResultTableEmpty = IsEmptyTable<GradeResult>("GradeResult");
            var enrolmentSettingTableEmpty = IsEmptyTable<EnrolmentSetting>("EnrolmentSetting");

            // A non-initial sync is skipped only when every flag is clear and none of the three
            // checked tables is empty; in that case no flag is cleared and no timing is saved.
            if (!isInitialSync &&
                !_needDownloadStudentData &&
                !_needDownloadGuardianData &&
                !_needDownloadGradeData &&
                !_needDownloadStudentCourseData &&
                !_needDownloadStudentClassData &&
                !_needDownloadDocumentData &&
                !_needDownloadTelephoneData &&
                !_needDownloadEnrolmentSettingData &&
                !_needDownloadClassData &&
                !_needDownloadDeletedObjectsData &&
                !_needDownloadApplicationFormData &&
                !_needDownloadGeneralRequirementData &&
                !_needDownloadCourseData &&
                !_needDownloadBlockData &&
                !_needDownloadClassBlockData &&
                !_needDownloadFormGroupData &&
                !_needDownloadSpecificRequirementData &&
                !_needDownloadConversionGradeData &&
                !_needDownloadSpecificRequirementGroupData &&
                !_needDownloadStepData &&
                !_needDownloadSectionData &&
                !_needDownloadPropertyData &&
                !_needDownloadPropertyOptionData &&
                !_needDownloadSectionPropertyData &&
                !_needDownloadStudentPropertyData &&
                !_needDownloadPropertyFileData &&
                !_needDownloadDependentCourseData &&
                !_needDownloadQualificationData &&
                !_needDownloadStudentReferenceData &&
                !_needDownloadStudentReferenceRecordData &&
                !_needDownloadCourseSpecificRequirementData &&
                !_needDownloadStudentDetailData &&
                !_needDownloadAdmissionOfferData &&
                !_needDownloadSchoolHistoryData &&
                !_needDownloadAdmissionGroupData &&
                !_needDownloadSiblingData &&
                !studentTableEmpty &&
                !gradeResultTableEmpty &&
                !enrolmentSettingTableEmpty)
            {
                Log.Event("There is no updated data. System will skip syncing");

                return true;
            }

            // Timing instrumentation
            var sw1 = Stopwatch.StartNew();
            
            // These totals hold only download time. The apply calls below fall outside
            // ExecuteDataDownload, so they count toward the overall stopwatch only.
            var coldTime = TimeSpan.Zero;
            var warmTime = TimeSpan.Zero;
            var hotTime = TimeSpan.Zero;

            // Runs one download and adds its time to the "cold", "warm" or "hot" total.
            void ExecuteDataDownload(Action download, string category)
            {
                // A category other than "cold", "warm" or "hot" is still timed but added to no
                // total. If download() throws, no time is added and the exception leaves SyncData.
                var sw = Stopwatch.StartNew();
                download();
                sw.Stop();
                switch (category)
                {
                    case "cold":
                        coldTime += sw.Elapsed;
                        break;
                    case "warm":
                        warmTime += sw.Elapsed;
                        break;
                    case "hot":
                        hotTime += sw.Elapsed;
                        break;
                }
            }

            #region Show Status Bar

                // The status bar shows this wait message before the first download starts; nothing
                // in this method replaces it.
                LoadingHelpers.UpdateMessage($"Syncing data...", MessageType.Wait);

            #endregion

            // Every list starts empty, so a kind that is not downloaded this time is skipped by
            // its IsNotEmpty check during the apply step.
            List<LiveStudent> updatedStudents = new List<LiveStudent>();
            List<LiveGuardian> updatedGuardians = new List<LiveGuardian>();
            List<LiveStep> updatedSteps = new List<LiveStep>();
            List<LiveSection> updatedSections = new List<LiveSection>();
            List<LiveProperty> updatedProperties = new List<LiveProperty>();
            List<LiveSectionProperty> updatedSectionProperties = new List<LiveSectionProperty>();
            List<LiveStudentProperty> updatedStudentProperties = new List<LiveStudentProperty>();
            List<LivePropertyFile> updatedPropertyFiles = new List<LivePropertyFile>();
            List<LivePropertyOption> updatedPropertyOptions = new List<LivePropertyOption>();
            List<LiveGradeResult> updatedGrades = new List<LiveGradeResult>();
            List<LiveStudentCourse> updatedStudentCourses = new List<LiveStudentCourse>();
            List<LiveStudentClass> updatedStudentClasses = new List<LiveStudentClass>();
            List<LiveDocument> updatedDocuments = new List<LiveDocument>();
            List<LiveTelephone> updatedTelephones = new List<LiveTelephone>();
            List<LiveEnrolmentSetting> updatedEnrolmentSettings = new List<LiveEnrolmentSetting>();
            List<LiveClass> updatedClasses = new List<LiveClass>();
            List<DeletedObject> deletedObjects = new List<DeletedObject>();
            List<LiveApplicationForm> updatedApplicationForms = new List<LiveApplicationForm>();
            List<LiveGeneralRequirement> updatedGeneralRequirements = new List<LiveGeneralRequirement>();
            List<LiveCourse> updatedCourses = new List<LiveCourse>();
            List<LiveBlock> updatedBlocks = new List<LiveBlock>();
            List<LiveClassBlock> updatedClassBlocks = new List<LiveClassBlock>();
            List<LiveFormGroup> updatedFormGroups = new List<LiveFormGroup>();
            List<LiveConversionGrade> updatedConversionGrades = new List<LiveConversionGrade>();
            List<LiveSpecificRequirementGroup> updatedSpecificRequirementGroups = new List<LiveSpecificRequirementGroup>();
            List<LiveSpecificRequirement> updatedSpecificRequirements = new List<LiveSpecificRequirement>();
            List<LiveDependentCourse> updatedDependentCourses = new List<LiveDependentCourse>();
            List<LiveQualification> updatedQualifications = new List<LiveQualification>();
            List<LiveStudentReference> updatedStudentReferences = new List<LiveStudentReference>();
            List<LiveStudentReferenceRecord> updatedStudentReferenceRecords = new List<LiveStudentReferenceRecord>();
            List<LiveCourseSpecificRequirement> updatedCourseSpecificRequirements = new List<LiveCourseSpecificRequirement>();
            List<LiveStudentDetail> updatedStudentDetails = new List<LiveStudentDetail>();
            List<LiveAdmissionOffer> updatedAdmissionOffers = new List<LiveAdmissionOffer>();
            List<LiveSchoolHistory> updatedSchoolHistories = new List<LiveSchoolHistory>();
            List<LiveAdmissionGroup> updatedAdmissionGroups = new List<LiveAdmissionGroup>();
            List<LiveAdmissionGroupNote> updatedAdmissionGroupNotes = new List<LiveAdmissionGroupNote>();
            List<LiveSibling> updatedSiblings = new List<LiveSibling>();


            // The page size stays set on Session after this method returns, so any later reader of
            // this value sees 1000.
            AdmissionsPlus.Helpers.Session.LiveSyncApplicationFormPaginationSize = 1000;
            // Application forms are counted as hot, and hot kinds are not among the flags cleared
            // after the apply step.
            if (isInitialSync || _needDownloadApplicationFormData)
            {
                ExecuteDataDownload(() =>
                    updatedApplicationForms = DownloadApplicationFormData(),
                    "hot");
            }

            if (isInitialSync || _needDownloadFormGroupData)
            {
                ExecuteDataDownload(() =>
                    updatedFormGroups = DownloadFormGroupData(),
                    "cold");
            }
            // The student download runs on an initial sync, when its flag is set, or when the
            // Student table was found empty.
            if (isInitialSync || _needDownloadStudentData || studentTableEmpty)
            {
                ExecuteDataDownload(() =>
                    updatedStudents = DownloadStudentData(),
                    "hot");
            }

            if (isInitialSync || _needDownloadSpecificRequirementGroupData)
            {
                ExecuteDataDownload(() => 
                    updatedSpecificRequirementGroups = DownloadSpecificRequirementGroupData(),
                    "warm");
            }

            // The grade download follows the same three-way rule as students, using the
            // GradeResult table check.
            if (isInitialSync || _needDownloadGradeData || gradeResultTableEmpty)
            {
                ExecuteDataDownload(() =>
                    updatedGrades = DownloadGradeData(),
                    "hot");
            }

            if (isInitialSync || _needDownloadGuardianData)
            {
                ExecuteDataDownload(() =>
                    updatedGuardians = DownloadGuardianData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadStepData)
            {
                ExecuteDataDownload(() =>
                    updatedSteps = DownloadStepData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadSectionData)
            {
                ExecuteDataDownload(() =>
                    updatedSections = DownloadSectionData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadPropertyData)
            {
                ExecuteDataDownload(() =>
                    updatedProperties = DownloadPropertyData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadSectionPropertyData)
            {
                ExecuteDataDownload(() =>
                    updatedSectionProperties = DownloadSectionPropertyData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadStudentPropertyData)
            {
                ExecuteDataDownload(() =>
                    updatedStudentProperties = DownloadStudentPropertyData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadPropertyFileData)
            {
                ExecuteDataDownload(() =>
                    updatedPropertyFiles = DownloadPropertyFileData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadPropertyOptionData)
            {
                ExecuteDataDownload(() =>
                    updatedPropertyOptions = DownloadPropertyOptionData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadCourseData)
            {
                ExecuteDataDownload(() =>
                    updatedCourses = DownloadCourseData(),
                    "warm");
            }

            if (isInitialSync || _needDownloadClassData)
            {
                ExecuteDataDownload(() =>
                    updatedClasses = DownloadClassData(),
                    "warm");
            }

            if (isInitialSync || _needDownloadStudentCourseData)
            {
                ExecuteDataDownload(() =>
                    updatedStudentCourses = DownloadStudentCourseData(),
                    "hot");
            }

            if (isInitialSync || _needDownloadStudentClassData)
            {
                ExecuteDataDownload(() =>
                    updatedStudentClasses = DownloadStudentClassData(),
                    "hot");
            }

            if (isInitialSync || _needDownloadStudentDetailData)
            {
                ExecuteDataDownload(() =>
                    updatedStudentDetails = DownloadStudentDetailData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadSiblingData)
            {
                ExecuteDataDownload(() =>
                    updatedSiblings = DownloadSiblingData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadDocumentData)
            {
                ExecuteDataDownload(() =>
                    updatedDocuments = DownloadDocumentData(),
                    "hot");
            }

            if (isInitialSync || _needDownloadTelephoneData)
            {
                ExecuteDataDownload(() =>
                    updatedTelephones = DownloadTelephoneData(),
                    "hot");
            }

            if (isInitialSync || _needDownloadGeneralRequirementData)
            {
                ExecuteDataDownload(() =>
                    updatedGeneralRequirements = DownloadGeneralRequirementData(),
                    "warm");
            }

            // Admission groups and their notes share one flag, so both are always fetched
            // together, each adding its time to the warm total.
            if (isInitialSync || _needDownloadAdmissionGroupData)
            {
                ExecuteDataDownload(() =>
                    updatedAdmissionGroups = DownloadAdmissionGroupData(),
                    "warm");
                ExecuteDataDownload(() =>
                    updatedAdmissionGroupNotes = DownloadAdmissionGroupNoteData(),
                    "warm");
            }

            if (isInitialSync || _needDownloadSchoolHistoryData)
            {
                ExecuteDataDownload(() =>
                    updatedSchoolHistories = DownloadSchoolHistoryData(),
                    "cold");
            }

            if (isInitialSync || _needDownloadAdmissionOfferData)
            {
                ExecuteDataDownload(() =>
                    updatedAdmissionOffers = DownloadAdmissionOfferData(),
                    "hot");
            }

            if (isInitialSync || _needDownloadStudentReferenceData)
            {
                ExecuteDataDownload(() =>
                     updatedStudentReferences = DownloadStudentReferenceData(),
                     "warm");
            }

            if (isInitialSync || _needDownloadStudentReferenceRecordData)
            {
                ExecuteDataDownload(() =>
                     updatedStudentReferenceRecords = DownloadStudentReferenceRecordData(),
                     "warm");
            }

            if (isInitialSync || _needDownloadQualificationData)
            {
                ExecuteDataDownload(() =>
                    updatedQualifications = DownloadQualificationData(),
                    "warm");
            }

            if (isInitialSync || _needDownloadDependentCourseData)
            {
                ExecuteDataDownload(() =>
                    updatedDependentCourses = DownloadDependentCourseData(),
                    "warm");
            }

            if (isInitialSync || _needDownloadSpecificRequirementData)
            {
                ExecuteDataDownload(() =>
                    updatedSpecificRequirements = DownloadSpecificRequirementData(),
                    "warm");
            }

            if (isInitialSync || _needDownloadCourseSpecificRequirementData)
            {
                ExecuteDataDownload(() =>
                    updatedCourseSpecificRequirements = DownloadCourseSpecificRequirementData(),
                    "warm");
            }

            if (isInitialSync || _needDownloadConversionGradeData)
            {
                ExecuteDataDownload(() =>
                    updatedConversionGrades = DownloadConversionGradeData(),
                    "warm");
            }

            if (isInitialSync || _needDownloadBlockData)
            {
                ExecuteDataDownload(() =>
                    updatedBlocks = DownloadBlockData(),
                    "warm");
            }

            if (isInitialSync || _needDownloadClassBlockData)
            {
                ExecuteDataDownload(() =>
                    updatedClassBlocks = DownloadClassBlockData(),
                    "warm");
            }

            // Enrolment settings are also forced when their table is empty, which matches one of
            // the three checks that keep the sync from being skipped.
            if (isInitialSync || _needDownloadEnrolmentSettingData || enrolmentSettingTableEmpty)
            {
                ExecuteDataDownload(() =>
                    updatedEnrolmentSettings = DownloadEnrolmentSettingData(),
                    "hot");
            }

            // Deleted objects depend only on their own flag; an initial sync on its own does not
            // fetch them.
            if (_needDownloadDeletedObjectsData)
            {
                ExecuteDataDownload(() =>
                    deletedObjects = DownloadDeletedObjectData(), "hot");
            }

            #region Apply downloaded data

            // Each non-empty list is applied in the order of EnrolmentViewModel.7 (forms and students
            // before the rows that point at them); deleted objects go last.
            if (updatedApplicationForms.IsNotEmpty()) SyncApplicationFormData(updatedApplicationForms);
            // Kinds that were not downloaded, or whose download failed, reach this step as empty
            // lists and are skipped, so no Sync method is ever called with an empty list.
            if (updatedFormGroups.IsNotEmpty()) SyncFormGroupData(updatedFormGroups);
            if (updatedStudents.IsNotEmpty()) SyncStudentData(updatedStudents);
            if (updatedSpecificRequirementGroups.IsNotEmpty()) SyncSpecificRequirementGroupData(updatedSpecificRequirementGroups);
            if (updatedGrades.IsNotEmpty()) SyncGradeData(updatedGrades);
            if (updatedGuardians.IsNotEmpty()) SyncGuardianData(updatedGuardians);
            if (updatedSteps.IsNotEmpty()) SyncStepData(updatedSteps);
            if (updatedSections.IsNotEmpty()) SyncSectionData(updatedSections);
            if (updatedProperties.IsNotEmpty()) SyncPropertyData(updatedProperties);
            if (updatedSectionProperties.IsNotEmpty()) SyncSectionPropertyData(updatedSectionProperties);
            if (updatedStudentProperties.IsNotEmpty()) SyncStudentPropertyData(updatedStudentProperties);
            if (updatedPropertyFiles.IsNotEmpty()) SyncPropertyFileData(updatedPropertyFiles);
            if (updatedPropertyOptions.IsNotEmpty()) SyncPropertyOptionData(updatedPropertyOptions);
            if (updatedCourses.IsNotEmpty()) SyncCourseData(updatedCourses);
            if (updatedClasses.IsNotEmpty()) SyncClassData(updatedClasses);
            if (updatedStudentCourses.IsNotEmpty()) SyncStudentCourseData(updatedStudentCourses);
            if (updatedStudentClasses.IsNotEmpty()) SyncStudentClassData(updatedStudentClasses);
            if (updatedStudentDetails.IsNotEmpty()) SyncStudentDetailData(updatedStudentDetails);
            if (updatedSiblings.IsNotEmpty()) SyncSiblingData(updatedSiblings);
            if (updatedDocuments.IsNotEmpty()) SyncDocumentData(updatedDocuments);
            if (updatedTelephones.IsNotEmpty()) SyncTelephoneData(updatedTelephones);
            if (updatedGeneralRequirements.IsNotEmpty()) SyncGeneralRequirementData(updatedGeneralRequirements);
            // Admission groups are applied only when the group list and the note list are both
            // non-empty. If one of them comes back empty, neither is passed on.
            if (updatedAdmissionGroups.IsNotEmpty() && updatedAdmissionGroupNotes.IsNotEmpty()) SyncAdmissionGroupData(updatedAdmissionGroups, updatedAdmissionGroupNotes);
            if (updatedSchoolHistories.IsNotEmpty()) SyncSchoolHistoryData(updatedSchoolHistories);
            if (updatedAdmissionOffers.IsNotEmpty()) SyncAdmissionOfferData(updatedAdmissionOffers);
            if (updatedStudentReferences.IsNotEmpty()) SyncStudentReferenceData(updatedStudentReferences);
            if (updatedStudentReferenceRecords.IsNotEmpty()) SyncStudentReferenceRecordData(updatedStudentReferenceRecords);
            if (updatedQualifications.IsNotEmpty()) SyncQualificationData(updatedQualifications);
            if (updatedDependentCourses.IsNotEmpty()) SyncDependentCourseData(updatedDependentCourses);
            if (updatedSpecificRequirements.IsNotEmpty()) SyncSpecificRequirementData(updatedSpecificRequirements);
            if (updatedCourseSpecificRequirements.IsNotEmpty()) SyncCourseSpecificRequirementData(updatedCourseSpecificRequirements);
            if (updatedConversionGrades.IsNotEmpty()) SyncConversionGradeData(updatedConversionGrades);
            if (updatedBlocks.IsNotEmpty()) SyncBlockData(updatedBlocks);
            if (updatedClassBlocks.IsNotEmpty()) SyncClassBlockData(updatedClassBlocks);
            if (updatedEnrolmentSettings.IsNotEmpty()) SyncEnrolmentSettingData(updatedEnrolmentSettings);
            // Deleted objects are applied last, so a deletion takes effect after any update to the
            // same row in this pass.
            if (deletedObjects.IsNotEmpty()) SyncDeletedObjectData(deletedObjects);

            // The warm and cold kinds come whole; once downloaded they wait for their next flag, as in
            // EnrolmentViewModel.7. The hot kinds are flagged afresh by each CheckSyncStatus.
            _needDownloadFormGroupData = _needDownloadSpecificRequirementGroupData = _needDownloadGuardianData = _needDownloadStepData =
                _needDownloadSectionData = _needDownloadPropertyData = _needDownloadSectionPropertyData = _needDownloadStudentPropertyData =
                _needDownloadPropertyFileData = _needDownloadPropertyOptionData = _needDownloadCourseData = _needDownloadClassData =
                _needDownloadStudentDetailData = _needDownloadSiblingData = _needDownloadGeneralRequirementData = _needDownloadAdmissionGroupData =
                _needDownloadSchoolHistoryData = _needDownloadStudentReferenceData = _needDownloadStudentReferenceRecordData =
                _needDownloadQualificationData = _needDownloadDependentCourseData = _needDownloadSpecificRequirementData =
                _needDownloadCourseSpecificRequirementData = _needDownloadConversionGradeData = _needDownloadBlockData = _needDownloadClassBlockData = false;

            #endregion

            // The hot, warm and cold totals hold the download times; totalSeconds covers the
            // downloads and their apply.
            sw1.Stop();
            // Example: with 2.5 s hot, 1.0 s warm and 0.5 s cold download time, plus 1.2 s spent
            // applying data, totalSeconds is about 5.2 while the three category values add up to
            // 4.0.
            var totalSeconds = sw1.Elapsed.TotalSeconds;
            var hotSeconds = hotTime.TotalSeconds;
            var warmSeconds = warmTime.TotalSeconds;
            var coldSeconds = coldTime.TotalSeconds;

            // This block runs only after SetDownloadWarmDataFlags has armed the warm master flag.
            // The warm kind flags were already cleared above, so this is the last step of a warm
            // refresh.
            if (_needDownloadWarmData)
            {
                                // Students are marked for recalculation only after the warm data
                                // has been applied, so the recalculation works on the updated
                                // data.
                                MarkStudentNeedRecalculateData();

                _needDownloadWarmData = false;

                // The stored value covers only the warm downloads run in this call. That can
                // include warm kinds flagged for other reasons in the same pass.
                SaveServerSyncTimingValue("Warm Sync Duration Seconds", warmSeconds);

                // Update in-memory session value for immediate UI refresh
                AdmissionsPlus.Helpers.Session.WarmSyncDurationSeconds = warmSeconds;
            }

            // Persist cold timing whenever cold data was refreshed or on initial sync.
            if (isInitialSync || _needDownloadColdData)
            {
                // Records that a cold download took place before the flag is cleared. An initial
                // sync does this too, even though the cold master flag may never have been set.
                SaveServerLastDownloadColdData();
                _needDownloadColdData = false;

                SaveServerSyncTimingValue("Cold Sync Duration Seconds", coldSeconds);

                AdmissionsPlus.Helpers.Session.ColdSyncDurationSeconds = coldSeconds;
            }

            // At very first load, save all states
            if (isInitialSync)
            {
                // Hot timing and total time are stored only on the initial sync; later syncs leave
                // both settings unchanged.
                SaveServerSyncTimingValue("Hot Sync Duration Seconds", hotSeconds);
                SaveServerSyncTimingValue("Initial Sync Duration Seconds", totalSeconds);

                AdmissionsPlus.Helpers.Session.HotSyncDurationSeconds = hotSeconds;
                AdmissionsPlus.Helpers.Session.InitialSyncDurationSeconds = totalSeconds;
            }


            return true;

        }

        /// <summary>
        /// Returns true only when the query runs and finds no rows. Any exception gives false, so a
        /// failed check never forces a download.
        /// </summary>
        private bool IsEmptyTable<T>(string tableName) where T : class
        {
            try
            {
                using var dbContext = new DbContext();
                // Any() only tests whether at least one row exists, so the cost does not depend on
                // table size.
                var isEmpty = !dbContext.Set<T>().Any();
                if (isEmpty)
                {
                    Log.Event($"{tableName} table is empty. Forcing download of {tableName} data.");
                }

                return isEmpty;
            }
            catch (Exception ex)
            {
                Log.Event(
                    $"Failed to check if {tableName} table is empty. Assuming table has data and skipping forced download.",
                    ex,
                    LogLevel.Error);
                // Returning false treats the table as filled, so a database failure cannot by
                // itself turn every sync into a forced download.
                return false;
            }
        }

        /// <summary>
        /// Inserts or updates one AppSetting row whose key is keySeconds and whose value is the
        /// duration in seconds, rounded to two decimal places.
        /// </summary>
        private void SaveServerSyncTimingValue(string keySeconds, double timeInSeconds)
        {
            // A null or blank key is ignored, so no row is created with an empty key.
            if (string.IsNullOrWhiteSpace(keySeconds))
                return;

            // Negative durations are stored as 0.
            if (timeInSeconds < 0)
                timeInSeconds = 0;

            // Keep local AppSetting values in sync so UI can render immediately.
            using var dbContext = new DbContext();

            // Unlike the reset-timestamp savers, a context error returns silently here and does
            // not set ErrorMessage.
            if (dbContext.HasError)
                return;

            var allSettings = dbContext.Set<AppSetting>().ToList();
            // ToDictionary throws when two AppSetting rows share a key. That exception is not
            // caught in this method, so it leaves SyncData.
            var appSettingsDict = allSettings.ToDictionary(s => s.Key, s => s);

            // Changing Value on the tracked entity is enough for SaveChanges to update it; only a
            // missing key adds a new row.
            void SaveOrUpdate(string key, string value)
            {
                if (appSettingsDict.TryGetValue(key, out var existing))
                {
                    existing.Value = value;
                }
                else
                {
                    dbContext.Set<AppSetting>().Add(new AppSetting
                    {
                        Key = key,
                        Value = value
                    });
                }
            }

            // Written with the invariant culture, as it is read back.
            string secondsText = Math.Round(timeInSeconds, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Example: 12.3456 seconds becomes "12.35", and 0.004 seconds becomes "0". The
            // invariant culture always uses a dot as the decimal separator, whatever the machine's
            // culture.
            SaveOrUpdate(keySeconds, secondsText);

            // One SaveChanges call writes the single update or insert.
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Treats the id list from the server as the students still marked unsynced. A student in
        /// the list gets IsUnsyncedBackToAdmissionPlus set to true, and a marked student missing
        /// from the list gets it cleared. Students in memory are changed, and nothing is saved
        /// here.
        /// </summary>
        public void CheckStudentStatus()
        {
            try
            {
                var queryParams = new
                {
                    api_key = Session.LiveSyncApiKey,
                    api_secret = Session.LiveSyncApiSecret
                };

                // The call blocks on Task.Run(...).Result and keeps only Item1 of the returned
                // tuple. A failure comes out as an exception, which the catch below handles.
                var idList = Task.Run(() => ApiExtensions.Get<List<string>>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_STUDENT_STATUS, queryParams)).Result.Item1;

                // When no list comes back, nothing is logged beyond the error line and every
                // student marker keeps its value.
                if (idList == null)
                {
                    Log.Event($"Something went wrong with the API", LogLevel.Error);
                    return;
                }

                // The HashSet merges duplicate ids and makes each membership test quick.
                var unsyncedIds = new HashSet<string>(idList);

                // Both lists are built before any marker is changed, so updates in the first loop
                // cannot change which students the second loop sees.
                var unsyncedStudents = AllStudents.Where(s => s.IsUnsyncedBackToAdmissionPlus.ToBoolean()).ToList();
                var syncedStudents = AllStudents.Where(s => unsyncedIds.Contains(s.AdmissionsPlusId)).ToList();

                foreach (var student in unsyncedStudents)
                {
                    if (!unsyncedIds.Contains(student.AdmissionsPlusId))
                    {
                        student.IsUnsyncedBackToAdmissionPlus = false;
                    }
                }
                foreach (var student in syncedStudents)
                {
                    student.IsUnsyncedBackToAdmissionPlus = true;
                }
            }
            catch (Exception ex)
            {
                // Any error, including one raised by the blocking call, sets ErrorMessage and
                // leaves any markers already changed as they are.
                ErrorMessage = "Cannot check student status data";
                Log.Event(ErrorMessage, ex, LogLevel.Error, "D:\\SourceCode\\Pelvania\\AdmissionsPlusApp\\AdmissionsPlus\\Pelvania Enrolment App\\ViewModels\\EnrolmentViewModel .cs");
            }
        }

        /// <summary>
        /// Fetches every page of guardians and returns them all, or returns an empty list if
        /// syncing stops, a page is missing at the end, or an exception is raised.
        /// </summary>
        public List<LiveGuardian> DownloadGuardianData()
        {
            // Stopping the sync before the first request gives an empty list, the same result as
            // an empty download.
            if (!Session.IsSyncing)
            {
                return new List<LiveGuardian>();
            }

            int totalPages = 1;
            List<LiveGuardian> updatedGuardians = new List<LiveGuardian>();
            var records = new List<LiveGuardian>();

            int currentRequestPage = 1;
            try
            {
                // totalPages starts at 1 and is replaced by the server's count after each good
                // page, so the loop bound grows as pages arrive. A failed or unparsable page
                // leaves totalPages and currentRequestPage unchanged, so that iteration is spent
                // and the page is not retried; a download that misses a page returns an empty
                // list without raising.
                for (int i = 0; i < totalPages; i++)
                {
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveGuardian>();
                    }

                    // The page is requested only while the next page number is within the server's
                    // latest total, so a smaller reported total stops further requests.
                    if (currentRequestPage <= totalPages)
                    {
                        // The page size is the guardian-specific constant, and the page number
                        // counts only pages that succeeded.
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = currentRequestPage,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_GUARDIAN_PER_PAGE
                        };

                        // Each page request blocks on Task.Run(...).Result, so pages are fetched
                        // one at a time, in order.
                        var response = Task.Run(() => ApiExtensions.Get<LiveGuardians>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_GUARDIANS, queryParams)).Result.Item1;

                        if (response == null)
                        {
                            Log.Event($"Something went wrong with the API", LogLevel.Error);
                        }
                        else if (response.UpdatedGuardians == null)
                        {
                            Log.Event($"Something went wrong with the API - The system can not parse the data", LogLevel.Error);
                        }
                        else
                        {
                            // Each page is appended after the earlier ones, so the records keep
                            // the server's page order.
                            records = records.Concat(response.UpdatedGuardians.ToList()).ToList();

                            // Example: page 1 reports 3 pages, so the loop runs with i = 1 and i =
                            // 2. If both requests succeed, pages 2 and 3 arrive,
                            // currentRequestPage ends at 4 and the download is complete. If page 2
                            // fails once, the last iteration fetches page 2 instead of page 3 and
                            // the check below fails.
                            totalPages = response.TotalPages;
                            currentRequestPage++;
                        }
                    }
                }

                // A page number still within the total means at least one page never arrived, so
                // the partial records are thrown away rather than returned.
                if (currentRequestPage <= totalPages)
                {
                    ErrorMessage = "Cannot download live guardian data";
                    Log.Event(ErrorMessage, LogLevel.Error);
                    return new List<LiveGuardian>();
                }

                // The records are copied into the result list only after the completeness check
                // has passed.
                updatedGuardians.AddRange(records);
            }
            catch (Exception ex)
            {
                // An exception at any point throws away every page collected so far and returns an
                // empty list, so SyncData skips the guardian apply step.
                ErrorMessage = "Cannot download live guardian data";
                Log.Event(ErrorMessage, ex, LogLevel.Error, "D:\\SourceCode\\Pelvania\\AdmissionsPlusApp\\AdmissionsPlus\\Pelvania Enrolment App\\ViewModels\\EnrolmentViewModel .cs");

                return new List<LiveGuardian>();
            }

            return updatedGuardians;
        }
    }
}
