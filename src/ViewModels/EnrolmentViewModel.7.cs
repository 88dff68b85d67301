/*
 * Pulls changed records for each live-synced entity from the cloud and applies them locally, one
 * entity type at a time, in a fixed order. Each block sets a progress message through
 * LoadingHelpers and calls a Download...Data method that returns a list. A non-empty list then
 * goes to the matching Sync...Data method, and many blocks also clear a _needDownload... field
 * right after their download. Admission groups and their notes are downloaded as a pair and synced
 * together by one call. The method returns whether any downloaded list held records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using AdmissionsPlus.Models.LiveSync;
using Common.Extensions;
using Common.Helpers;
using Common.ViewModels;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Returns true when at least one of the thirty-one downloaded lists is non-empty, and
        /// false when every one of them is empty. The body contains no await, so every download and
        /// sync runs on the caller's thread, and the returned task has already completed when the
        /// caller gets it.
        /// </summary>
        private async Task<bool> SynchronizeWithLatestCloudDataAsync()
        {
            var haveCatchUp = false;
            var anyChangesOccurred = false;
            // coldTime, warmTime and hotTime start at zero and change only through CalculateCost
            // below. They are locals, so their totals are gone once the method returns.
            var coldTime = TimeSpan.Zero;
            var warmTime = TimeSpan.Zero;
            var hotTime = TimeSpan.Zero;

            // Runs action synchronously under a Stopwatch and adds the elapsed time to the total
            // named by category. As a local function it writes straight into the enclosing
            // method's locals. Matching is exact and case-sensitive, so "Cold" or any other string
            // still times the action but records nothing. Example: a 40 ms action with category
            // "warm" raises warmTime from 0 to 40 ms.
            void CalculateCost(Action action, string category)
            {
                var sw = Stopwatch.StartNew();
                // If action throws, the exception leaves before sw.Stop and the switch, so none of
                // the three totals is increased.
                action();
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

            #region Download and syncs live-synced data

            #region Download and sync application form data

            // Each list starts as null and is assigned once by its download. The final expression
            // reads every list, and no block returns early, so all downloads run even when earlier
            // ones bring back nothing.
            List<LiveApplicationForm> updatedApplicationForms = null;

            // The progress text is set before the download call, so it names the entity being
            // fetched for as long as that call takes.
            LoadingHelpers.UpdateMessage("Downloading application form data...");
            updatedApplicationForms = DownloadApplicationFormData();

            // The sync runs only when the download returned at least one record. When the list is
            // empty, both the sync and its progress message are skipped and the next entity's
            // download follows at once.
            if (updatedApplicationForms.IsNotEmpty())
            {
                // The count shown is the size of the downloaded list. For example, 12 updated
                // forms gives "Syncing application form data (12 records)...".
                LoadingHelpers.UpdateMessage($"Syncing application form data ({updatedApplicationForms.Count} records)...");
                SyncApplicationFormData(updatedApplicationForms);

            }

            #endregion


            #region Download and sync form group data

            List<LiveFormGroup> updatedFormGroups = null;

            LoadingHelpers.UpdateMessage("Downloading form group data...");
            updatedFormGroups = DownloadFormGroupData();
            // The flag is cleared as soon as the download returns and before the sync runs,
            // whether or not any records came back. So it is already false if SyncFormGroupData
            // throws.
            _needDownloadFormGroupData = false;

            if (updatedFormGroups.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing form group data ({updatedFormGroups.Count} records)...");
                SyncFormGroupData(updatedFormGroups);

            }

            #endregion


            #region Download and sync student data

            List<LiveStudent> updatedStudents = null;

            LoadingHelpers.UpdateMessage("Downloading student data...");
            // Student downloads leave no _needDownload... field changed, and neither do the
            // application form, grade, student course, student class, document, telephone and
            // admission offer blocks. The other twenty-two blocks each clear their own field.
            updatedStudents = DownloadStudentData();

            if (updatedStudents.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing student data ({updatedStudents.Count} records)...");
                // Each sync finishes before the next entity's download starts. The order of the
                // blocks is therefore the order in which local data is updated.
                SyncStudentData(updatedStudents);

            }

            #endregion


            #region Download and sync specific requirement group data

            List<LiveSpecificRequirementGroup> updatedSpecificRequirementGroups = null;

            LoadingHelpers.UpdateMessage("Downloading specific requirement group data...");
            updatedSpecificRequirementGroups = DownloadSpecificRequirementGroupData();
            _needDownloadSpecificRequirementGroupData = false;

            if (updatedSpecificRequirementGroups.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing specific requirement group data ({updatedSpecificRequirementGroups.Count} records)...");
                SyncSpecificRequirementGroupData(updatedSpecificRequirementGroups);

            }

            #endregion


            #region Download and sync grade data

            List<LiveGradeResult> updatedGrades = null;

            LoadingHelpers.UpdateMessage("Downloading grade data...");
            updatedGrades = DownloadGradeData();

            if (updatedGrades.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing grade data ({updatedGrades.Count} records)...");
                SyncGradeData(updatedGrades);

            }

            #endregion


            #region Download and sync guardian data

            List<LiveGuardian> updatedGuardians = null;

            LoadingHelpers.UpdateMessage("Downloading guardian data...");
            updatedGuardians = DownloadGuardianData();
            _needDownloadGuardianData = false;

            if (updatedGuardians.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing guardian data ({updatedGuardians.Count} records)...");
                SyncGuardianData(updatedGuardians);

            }

            #endregion


            #region Download and sync step data

            List<LiveStep> updatedSteps = null;

            LoadingHelpers.UpdateMessage("Downloading step data...");
            updatedSteps = DownloadStepData();
            _needDownloadStepData = false;

            if (updatedSteps.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing step data ({updatedSteps.Count} records)...");
                SyncStepData(updatedSteps);

            }

            #endregion


            #region Download and sync section data

            List<LiveSection> updatedSections = null;

            LoadingHelpers.UpdateMessage("Downloading section data...");
            updatedSections = DownloadSectionData();
            _needDownloadSectionData = false;

            if (updatedSections.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing section data ({updatedSections.Count} records)...");
                SyncSectionData(updatedSections);

            }

            #endregion


            #region Download and sync property data

            List<LiveProperty> updatedProperties = null;

            LoadingHelpers.UpdateMessage("Downloading property data...");
            updatedProperties = DownloadPropertyData();
            _needDownloadPropertyData = false;

            if (updatedProperties.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing property data ({updatedProperties.Count} records)...");
                SyncPropertyData(updatedProperties);

            }

            #endregion


            #region Download and sync section-property data

            List<LiveSectionProperty> updatedSectionProperties = null;

            LoadingHelpers.UpdateMessage("Downloading section-property data...");
            // Sections and properties are synced before section-property and student-property
            // records. Properties are also synced before property files and property options in
            // this sequence.
            updatedSectionProperties = DownloadSectionPropertyData();
            _needDownloadSectionPropertyData = false;

            if (updatedSectionProperties.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing section-property data ({updatedSectionProperties.Count} records)...");
                SyncSectionPropertyData(updatedSectionProperties);

            }

            #endregion


            #region Download and sync student-property data

            List<LiveStudentProperty> updatedStudentProperties = null;

            LoadingHelpers.UpdateMessage("Downloading student-property data...");
            updatedStudentProperties = DownloadStudentPropertyData();
            _needDownloadStudentPropertyData = false;

            if (updatedStudentProperties.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing student-property data ({updatedStudentProperties.Count} records)...");
                SyncStudentPropertyData(updatedStudentProperties);

            }

            #endregion


            #region Download and sync property file data

            List<LivePropertyFile> updatedPropertyFiles = null;

            LoadingHelpers.UpdateMessage("Downloading property file data...");
            updatedPropertyFiles = DownloadPropertyFileData();
            _needDownloadPropertyFileData = false;

            if (updatedPropertyFiles.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing property file data ({updatedPropertyFiles.Count} records)...");
                SyncPropertyFileData(updatedPropertyFiles);

            }

            #endregion


            #region Download and sync property option data

            List<LivePropertyOption> updatedPropertyOptions = null;

            LoadingHelpers.UpdateMessage("Downloading property option data...");
            updatedPropertyOptions = DownloadPropertyOptionData();
            _needDownloadPropertyOptionData = false;

            if (updatedPropertyOptions.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing property option data ({updatedPropertyOptions.Count} records)...");
                SyncPropertyOptionData(updatedPropertyOptions);

            }

            #endregion


            #region Download and sync course data

            List<LiveCourse> updatedCourses = null;

            LoadingHelpers.UpdateMessage("Downloading course data...");
            updatedCourses = DownloadCourseData();
            _needDownloadCourseData = false;

            if (updatedCourses.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing course data ({updatedCourses.Count} records)...");
                SyncCourseData(updatedCourses);

            }

            #endregion


            #region Download and sync classes data

            List<LiveClass> updatedClasses = null;

            LoadingHelpers.UpdateMessage("Downloading classes data...");
            updatedClasses = DownloadClassData();
            _needDownloadClassData = false;

            if (updatedClasses.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing classes data ({updatedClasses.Count} records)...");
                SyncClassData(updatedClasses);

            }

            #endregion


            #region Download and sync student course data

            List<LiveStudentCourse> updatedStudentCourses = null;

            LoadingHelpers.UpdateMessage("Downloading student course data...");
            // Courses and classes are synced above, before the student course and student class
            // records that follow here.
            updatedStudentCourses = DownloadStudentCourseData();

            if (updatedStudentCourses.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing student course data ({updatedStudentCourses.Count} records)...");
                SyncStudentCourseData(updatedStudentCourses);

            }

            #endregion


            #region Download and sync student class data

            List<LiveStudentClass> updatedStudentClasses = null;

            LoadingHelpers.UpdateMessage("Downloading student class data...");
            updatedStudentClasses = DownloadStudentClassData();

            if (updatedStudentClasses.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing student class data ({updatedStudentClasses.Count} records)...");
                SyncStudentClassData(updatedStudentClasses);

            }

            #endregion


            #region Download and sync student detail data

            List<LiveStudentDetail> updatedStudentDetails = null;

            LoadingHelpers.UpdateMessage("Downloading student detail data...");
            updatedStudentDetails = DownloadStudentDetailData();
            _needDownloadStudentDetailData = false;

            if (updatedStudentDetails.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing student detail data ({updatedStudentDetails.Count} records)...");
                SyncStudentDetailData(updatedStudentDetails);

            }

            #endregion


            #region Download and sync sibling data

            List<LiveSibling> updatedSiblings = null;

            LoadingHelpers.UpdateMessage("Downloading sibling data...");
            updatedSiblings = DownloadSiblingData();
            _needDownloadSiblingData = false;

            if (updatedSiblings.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing sibling data ({updatedSiblings.Count} records)...");
                SyncSiblingData(updatedSiblings);

            }

            #endregion


            #region Download and sync document data

            List<LiveDocument> updatedDocuments = null;

            LoadingHelpers.UpdateMessage("Downloading document data...");
            updatedDocuments = DownloadDocumentData();

            if (updatedDocuments.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing document data ({updatedDocuments.Count} records)...");
                SyncDocumentData(updatedDocuments);

            }

            #endregion


            #region Download and sync telephone data

            List<LiveTelephone> updatedTelephones = null;

            LoadingHelpers.UpdateMessage("Downloading telephone data...");
            updatedTelephones = DownloadTelephoneData();

            if (updatedTelephones.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing telephone data ({updatedTelephones.Count} records)...");
                SyncTelephoneData(updatedTelephones);

            }

            #endregion


            #region Download and sync general requirement data

            List<LiveGeneralRequirement> updatedGeneralRequirements = null;

            LoadingHelpers.UpdateMessage("Downloading general requirement data...");
            updatedGeneralRequirements = DownloadGeneralRequirementData();
            _needDownloadGeneralRequirementData = false;

            if (updatedGeneralRequirements.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing general requirement data ({updatedGeneralRequirements.Count} records)...");
                SyncGeneralRequirementData(updatedGeneralRequirements);

            }

            #endregion


            #region Download and sync admission group data

            List<LiveAdmissionGroup> updatedAdmissionGroups = null;
            // Admission groups and their notes are kept in two separate lists but share the single
            // _needDownloadAdmissionGroupData flag.
            List<LiveAdmissionGroupNote> updatedAdmissionGroupNotes = null;

            LoadingHelpers.UpdateMessage("Downloading admission group data...");
            updatedAdmissionGroups = DownloadAdmissionGroupData();
            LoadingHelpers.UpdateMessage("Downloading admission group note data...");
            updatedAdmissionGroupNotes = DownloadAdmissionGroupNoteData();
            // The shared flag is cleared only after both downloads have returned.
            _needDownloadAdmissionGroupData = false;

            // Both lists must hold records for SyncAdmissionGroupData to run. If only one has
            // records, for example 3 groups and 0 notes, neither is synced here. The method's
            // result still becomes true, because each list is checked on its own at the end.
            if (updatedAdmissionGroups.IsNotEmpty() && updatedAdmissionGroupNotes.IsNotEmpty())
            {
                // Both progress messages are sent one after the other, before the single combined
                // sync call.
                LoadingHelpers.UpdateMessage($"Syncing admission group data ({updatedAdmissionGroups.Count} records)...");
                LoadingHelpers.UpdateMessage($"Syncing admission group note data ({updatedAdmissionGroupNotes.Count} records)...");
                SyncAdmissionGroupData(updatedAdmissionGroups, updatedAdmissionGroupNotes);

            }

            #endregion


            #region Download and sync school history data

            List<LiveSchoolHistory> updatedSchoolHistories = null;

            LoadingHelpers.UpdateMessage("Downloading school history data...");
            updatedSchoolHistories = DownloadSchoolHistoryData();
            _needDownloadSchoolHistoryData = false;

            if (updatedSchoolHistories.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing school history data ({updatedSchoolHistories.Count} records)...");
                SyncSchoolHistoryData(updatedSchoolHistories);

            }

            #endregion


            #region Download and sync admission offer data

            List<LiveAdmissionOffer> updatedAdmissionOffers = null;

            LoadingHelpers.UpdateMessage("Downloading admission offer data...");
            updatedAdmissionOffers = DownloadAdmissionOfferData();

            if (updatedAdmissionOffers.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing admission offer data ({updatedAdmissionOffers.Count} records)...");
                SyncAdmissionOfferData(updatedAdmissionOffers);

            }

            #endregion


            #region Download and sync student reference data

            List<LiveStudentReference> updatedStudentReferences = null;

            LoadingHelpers.UpdateMessage("Downloading student reference data...");
            updatedStudentReferences = DownloadStudentReferenceData();
            _needDownloadStudentReferenceData = false;

            if (updatedStudentReferences.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing student reference data ({updatedStudentReferences.Count} records)...");
                SyncStudentReferenceData(updatedStudentReferences);

            }

            #endregion


            #region Download and sync student reference record data

            List<LiveStudentReferenceRecord> updatedStudentReferenceRecords = null;

            LoadingHelpers.UpdateMessage("Downloading student reference record data...");
            // Student references are synced above, before these reference records are downloaded
            // and synced.
            updatedStudentReferenceRecords = DownloadStudentReferenceRecordData();
            _needDownloadStudentReferenceRecordData = false;

            if (updatedStudentReferenceRecords.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing student reference record data ({updatedStudentReferenceRecords.Count} records)...");
                SyncStudentReferenceRecordData(updatedStudentReferenceRecords);

            }

            #endregion


            #region Download and sync qualification data

            List<LiveQualification> updatedQualifications = null;

            LoadingHelpers.UpdateMessage("Downloading qualification data...");
            updatedQualifications = DownloadQualificationData();
            _needDownloadQualificationData = false;

            if (updatedQualifications.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing qualification data ({updatedQualifications.Count} records)...");
                SyncQualificationData(updatedQualifications);

            }

            #endregion


            #region Download and sync dependent course data

            List<LiveDependentCourse> updatedDependentCourses = null;

            LoadingHelpers.UpdateMessage("Downloading dependent course data...");
            updatedDependentCourses = DownloadDependentCourseData();
            _needDownloadDependentCourseData = false;

            if (updatedDependentCourses.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing dependent course data ({updatedDependentCourses.Count} records)...");
                SyncDependentCourseData(updatedDependentCourses);

            }

            #endregion


            #region Download and sync specific requirement data

            List<LiveSpecificRequirement> updatedSpecificRequirements = null;

            // Specific requirements come last, after their groups were synced near the start of
            // the method.
            LoadingHelpers.UpdateMessage("Downloading specific requirement data...");
            updatedSpecificRequirements = DownloadSpecificRequirementData();
            _needDownloadSpecificRequirementData = false;

            if (updatedSpecificRequirements.IsNotEmpty())
            {
                LoadingHelpers.UpdateMessage($"Syncing specific requirement data ({updatedSpecificRequirements.Count} records)...");
                SyncSpecificRequirementData(updatedSpecificRequirements);

            }

            #endregion

            #endregion

            // Rechecks IsNotEmpty on every list rather than keeping a running flag per block, and
            // the || chain stops at the first non-empty list. Example: if only telephones returned
            // 2 records, the first twenty terms are false and the telephone term makes the result
            // true. The admission group note list counts on its own even when its sync was
            // skipped.
            anyChangesOccurred = updatedApplicationForms.IsNotEmpty() || updatedFormGroups.IsNotEmpty() || updatedStudents.IsNotEmpty()
                || updatedSpecificRequirementGroups.IsNotEmpty() || updatedGrades.IsNotEmpty() || updatedGuardians.IsNotEmpty()
                || updatedSteps.IsNotEmpty() || updatedSections.IsNotEmpty() || updatedProperties.IsNotEmpty()
                || updatedSectionProperties.IsNotEmpty() || updatedStudentProperties.IsNotEmpty() || updatedPropertyFiles.IsNotEmpty()
                || updatedPropertyOptions.IsNotEmpty() || updatedCourses.IsNotEmpty() || updatedClasses.IsNotEmpty()
                || updatedStudentCourses.IsNotEmpty() || updatedStudentClasses.IsNotEmpty() || updatedStudentDetails.IsNotEmpty()
                || updatedSiblings.IsNotEmpty() || updatedDocuments.IsNotEmpty() || updatedTelephones.IsNotEmpty()
                || updatedGeneralRequirements.IsNotEmpty() || updatedAdmissionGroups.IsNotEmpty() || updatedAdmissionGroupNotes.IsNotEmpty()
                || updatedSchoolHistories.IsNotEmpty() || updatedAdmissionOffers.IsNotEmpty() || updatedStudentReferences.IsNotEmpty()
                || updatedStudentReferenceRecords.IsNotEmpty() || updatedQualifications.IsNotEmpty() || updatedDependentCourses.IsNotEmpty()
                || updatedSpecificRequirements.IsNotEmpty();

            // The result reflects only what the downloads returned, not what the syncs did with
            // it. The timing totals play no part in it.
            return anyChangesOccurred;
        }
    }
}
