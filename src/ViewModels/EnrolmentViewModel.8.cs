/*
 * Pulls admissions data from the school's live-sync web API and merges it into the local staging
 * store, the guardian store and the general settings. DownloadAndSyncData runs six
 * download-then-sync stages one after another on the thread pool: course specific requirements,
 * conversion grades, blocks, class blocks, enrolment settings and deleted objects. DownloadData
 * first prunes local students the server no longer lists. It then fetches dozens of record sets
 * and gives up before importing anything if any request fails. Otherwise it imports each set,
 * reconciles students and guardians, and applies server-side deletions with cascades into
 * dependent tables. DownloadStudentData builds the outgoing list of local students still to be
 * uploaded. It applies the same ready-to-sync pruning and the same unsynced-id rule as
 * DownloadData.
 */
using AdmissionsPlus.Models.Databases;
using Common.Models;
using Common.ViewModels;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Common.DependencyInjection;
using AdmissionsPlus.Models.LiveSync;
using Common.Helpers;
using Common.Extensions;
using AdmissionsPlus.Helpers;
using System.Collections.Generic;
using HeadmastersSelfReg.WpfUi.Models;
using Common.Shared;
using System.Threading.Tasks;
using Common.Serialization;
using Common.Files;
using System.Security.Cryptography;
using YamlDotNet.Serialization;
using Common.Logs;
using Common.Web;

namespace AdmissionsPlus.ViewModels
{
    /// <summary>
    /// The sync methods below write flag fields of this view model. They clear the _needDownload…
    /// flags once a download has run, and raise _needReloadGuardians, _needReloadOfApplications and
    /// _needReloadOfStudentData when imported data touches local guardians, application forms or
    /// student details.
    /// </summary>
    public class EnrolmentViewModel : BaseViewModel
    {
        #region Data sync API methods

        /// <summary>
        /// Runs each stage's download and sync on a thread-pool thread, awaiting each stage before
        /// starting the next. The order is therefore fixed: course specific requirements,
        /// conversion grades, blocks, class blocks, enrolment settings, and deleted objects last.
        /// An exception thrown inside a stage surfaces at that stage's await, and the stages after
        /// it do not run.
        /// </summary>
        private async Task DownloadAndSyncData()
        {
            // These locals live outside the lambdas so each stage can assign its own result
            // through the closure. Only the stage that fills a list reads it afterwards.
            List<LiveCourseSpecificRequirement> updatedCourseSpecificRequirements = null;
            List<LiveConversionGrade> updatedConversionGrades = null;
            List<LiveBlock> updatedBlocks = null;
            List<LiveClassBlock> updatedClassBlocks = null;
            List<LiveEnrolmentSetting> updatedEnrolmentSettings = null;
            List<DeletedObject> deletedObjects = null;

            // Awaiting each Task.Run before the next one starts keeps the stages strictly
            // sequential. No two downloads or syncs ever run at the same time.
            await Task.Run(() =>
            {
                LoadingHelpers.UpdateMessage("Downloading course specific requirement data...", SharedEnums.MessageType.Message);
                updatedCourseSpecificRequirements = DownloadCourseSpecificRequirementData();
                // The flag is cleared as soon as the download call returns, whether or not it
                // brought any records. This happens before the sync runs, so a sync that throws
                // still leaves the flag cleared.
                _needDownloadCourseSpecificRequirementData = false;

                // The sync step is skipped when the download returns no records. Only the download
                // and the flag reset happen in that case.
                if (updatedCourseSpecificRequirements.IsNotEmpty())
                {
                    LoadingHelpers.UpdateMessage($"Syncing course specific requirement data ({updatedCourseSpecificRequirements.Count} records)...", SharedEnums.MessageType.Message);
                    SyncCourseSpecificRequirementData(updatedCourseSpecificRequirements);
                }
            });

            await Task.Run(() =>
            {
                LoadingHelpers.UpdateMessage("Downloading conversion grade data...", SharedEnums.MessageType.Message);
                updatedConversionGrades = DownloadConversionGradeData();
                // The same download, clear-flag, sync-if-any pattern as the first stage, here for
                // conversion grades.
                _needDownloadConversionGradeData = false;

                if (updatedConversionGrades.IsNotEmpty())
                {
                    LoadingHelpers.UpdateMessage($"Syncing conversion grade data ({updatedConversionGrades.Count} records)...", SharedEnums.MessageType.Message);
                    SyncConversionGradeData(updatedConversionGrades);
                }
            });

            await Task.Run(() =>
            {
                LoadingHelpers.UpdateMessage("Downloading block data...", SharedEnums.MessageType.Message);
                updatedBlocks = DownloadBlockData();
                // Blocks are synced before class blocks, which run in the next stage.
                _needDownloadBlockData = false;

                if (updatedBlocks.IsNotEmpty())
                {
                    LoadingHelpers.UpdateMessage($"Syncing block data ({updatedBlocks.Count} records)...", SharedEnums.MessageType.Message);
                    SyncBlockData(updatedBlocks);
                }
            });

            await Task.Run(() =>
            {
                LoadingHelpers.UpdateMessage("Downloading class block data...", SharedEnums.MessageType.Message);
                updatedClassBlocks = DownloadClassBlockData();
                // This is the last stage that clears a need-download flag.
                _needDownloadClassBlockData = false;

                if (updatedClassBlocks.IsNotEmpty())
                {
                    LoadingHelpers.UpdateMessage($"Syncing class block data ({updatedClassBlocks.Count} records)...", SharedEnums.MessageType.Message);
                    SyncClassBlockData(updatedClassBlocks);
                }
            });

            await Task.Run(() =>
            {
                LoadingHelpers.UpdateMessage("Downloading enrolment setting data...", SharedEnums.MessageType.Message);
                // Unlike the four stages before it, this stage resets no need-download flag after
                // downloading.
                updatedEnrolmentSettings = DownloadEnrolmentSettingData();

                if (updatedEnrolmentSettings.IsNotEmpty())
                {
                    LoadingHelpers.UpdateMessage($"Syncing enrolment setting data ({updatedEnrolmentSettings.Count} records)...", SharedEnums.MessageType.Message);
                    SyncEnrolmentSettingData(updatedEnrolmentSettings);
                }
            });

            await Task.Run(() =>
            {
                // Deleted-object data comes last, after every stage that adds or updates records
                // has finished syncing. The status text calls it "remaining data".
                LoadingHelpers.UpdateMessage("Downloading remaining data...", SharedEnums.MessageType.Message);
                deletedObjects = DownloadDeletedObjectData();

                if (deletedObjects.IsNotEmpty())
                {
                    LoadingHelpers.UpdateMessage($"Syncing remaining data ({deletedObjects.Count} records)...", SharedEnums.MessageType.Message);
                    SyncDeletedObjectData(deletedObjects);
                }
            });
        }

        /// <summary>
        /// Builds the payload of local students to send to the server, together with the set of
        /// server ids whose local copies are not yet marked as synced. Before building it, this
        /// method asks the server which students are ready to sync and removes local students the
        /// server no longer lists. The same pruning rule appears in DownloadData.
        /// </summary>
        private (LiveStudents LiveStudents, List<string> UnsyncedStudentIds) DownloadStudentData()
        {
            var queryParams = new { admissions_plus_id = "is_not_null" };
            // Task.Run(...).Result blocks the calling thread until the HTTP request completes,
            // because this method is synchronous. The query asks only for records whose
            // admissions_plus_id is set.
            var readyToSyncStudentResult = Task.Run(() => Helpers.Session.SchoolLiveSyncApiUrl.Get<List<string>>("ready_to_sync_students", queryParams)).Result;

            // Pruning happens only on a non-null, successful response. On any failure, local
            // students are left untouched and the payload is built from the current data.
            if (!readyToSyncStudentResult.IsNull() && new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(readyToSyncStudentResult.Status))
            {
                // A local student is removed when it has a server id (AdmissionsPlusId) that is
                // missing from the server's ready list. For example, with local ids {A, B} and a
                // server list [A], B is removed. Students without a server id are never removed
                // here.
                RemoveStudentIds(StagingLayerDatabase.GetAll<Student>().Where(s => !s.AdmissionsPlusId.IsNullOrWhiteSpace() && !readyToSyncStudentResult.Response.Contains(s.AdmissionsPlusId)).Map(s => s.Id));
            }

            // Collects the server ids of local students that have one but whose HasBeenSynced does
            // not convert to true. A missing or unparseable flag counts as not synced.
            var unsyncedIds = StagingLayerDatabase.GetAll<Student>().Where(s => !s.AdmissionsPlusId.IsNullOrWhiteSpace() && !s.HasBeenSynced.ToBoolOrDefault()).Map(s => s.AdmissionsPlusId).ToHashSet();
            // The payload includes brand-new students (no server id yet) and students whose server
            // id is in the unsynced set. For example, a student with AdmissionsPlusId "X" and
            // HasBeenSynced true is left out. The same student with HasBeenSynced unset is sent.
            var students = StagingLayerDatabase.GetAll<Student>().Where(s => s.AdmissionsPlusId.IsNullOrWhiteSpace() || unsyncedIds.Contains(s.AdmissionsPlusId));
            

            // Maps each staging student onto the live model. The local Id becomes
            // SchoolRegistrationId, Name becomes PreferredName and FirstNames becomes Name. The
            // document type is always the South African identity document, FunderCode is null and
            // ConsentIndicator is 0. Staff, guardians and siblings go out empty. Steps are
            // attached only when the SchoolSettings record with Id "Settings" exists and has
            // StepsAreEnabled true; otherwise an empty list is sent.
            return (new LiveStudents() { Student = students.Map(s => new LiveStudent() { Id = s.AdmissionsPlusId, SchoolRegistrationId = s.Id, RegistrationNumber = s.RegistrationNumber, PreferredName = s.Name, Name = s.FirstNames, Surname = s.Surname, DateOfBirth = s.DateOfBirth, IdentityDocumentType = SharedEnums.LiveStudentIdentityDocumentType.SouthAfricanIdentityDocument, IdentityNumber = s.IdentityNumber, PassportCountryCode = s.PassportCountryCode, PassportNumber = s.PassportNumber, Gender = s.Gender, Race = s.Race, FunderCode = null, ConsentIndicator = 0, Title = s.Title }).ToList(), StaffAccount = new(), Guardians = new(), Siblings = new(), Steps = StagingLayerDatabase.Get<SchoolSettings>(s => s.Id == "Settings").FirstOrDefault().NonNull(s => s.StepsAreEnabled.ToBoolOrDefault()) ? StagingLayerDatabase.GetAll<StepStatus>().Map(s => new LiveStudentCompletionStep() { Order = s.Order, StepNumber = s.StepNumber, StepLength = s.StepLength, CurrentStatus = s.CurrentStatus, StepDescription = s.StepDescription, UrlEnum = s.UrlEnum, IsStudentTrackerStep = s.IsStudentTrackerStep.ToBoolOrDefault() }).ToList() : [] }, unsyncedIds);
        }

        /// <summary>
        /// Downloads every admissions record set from the live-sync API and merges it into the
        /// local stores. Cancellation through tokenSource is checked between requests and makes the
        /// method return quietly with whatever was already written. Nothing is imported unless
        /// every one of the downloads succeeded. LastSyncDate is advanced only once that is known,
        /// which fixes the window for the next deleted-objects request.
        /// </summary>
        public async Task DownloadData(CancellationTokenSource tokenSource = null)
        {
            // A null tokenSource means the method cannot be cancelled. A cancelled one stops the
            // method at the next check, with no message and no exception.
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var queryParams = new { admissions_plus_id = "is_not_null" };
            // The ready-to-sync list is fetched first because it decides which local students are
            // pruned before anything else happens.
            var readyToSyncStudentResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<List<string>>("ready_to_sync_students", queryParams);

            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            // If this first request fails, the method returns before touching any local data.
            if (readyToSyncStudentResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(readyToSyncStudentResult.Status))
            {
                return;
            }

            // delete students that no longer exist in control database
            RemoveStudentIds(StagingLayerDatabase.GetAll<Student>().Where(s => !s.AdmissionsPlusId.IsNullOrWhiteSpace() && !readyToSyncStudentResult.Response.Contains(s.AdmissionsPlusId)).Map(s => s.Id));

            // The unsynced set is computed after the pruning step, so students just removed can no
            // longer add ids to it.
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            // These are server ids of local students not yet marked as synced. Later steps use
            // them to drop local guardians and students the server no longer returns, and to
            // exclude offers from the student-details request.
            var unsyncedIds = StagingLayerDatabase.GetAll<Student>().Where(s => !s.AdmissionsPlusId.IsNullOrWhiteSpace() && !s.HasBeenSynced.ToBoolOrDefault()).Map(s => s.AdmissionsPlusId).ToHashSet();

            // get guardians 
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            // The same admissions_plus_id filter is reused for every request up to the students
            // request. Each result is kept unchecked for now; all statuses are tested together
            // further down.
            var guardiansResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveGuardians>("guardians", queryParams);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get steps
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var stepsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveSteps>("application_steps", queryParams);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get sections
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var sectionsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveSections>("custom_forms", queryParams);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get properties
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var propertiesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveProperties>("properties", queryParams);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get section properties
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var sectionPropertiesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveSectionProperties>("custom_fields", queryParams);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get student properties
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var studentPropertiesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveStudentProperties>("custom_attributes", queryParams);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get student property files
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var studentPropertyFilesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LivePropertyFiles>("custom_attribute_files", queryParams);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get property options
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var propertyOptionsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LivePropertyOptions>("options", queryParams);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get siblings
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var siblingsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveSiblings>("admission_siblings", queryParams);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get students
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            // The students request uses the same filter as the earlier ones, written as a fresh
            // anonymous object.
            var studentsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveStudents>("students", new { admissions_plus_id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get previous results
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            // The requests from here to the telephones request filter by student_id being set
            // rather than by admissions_plus_id.
            var gradeResultsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveGradeResults>("exam_results", new { student_id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get studentCourses
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var studentCoursesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveStudentCourses>("student_course_registers", new { student_id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get studentClasses
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var studentClassesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveStudentClasses>("student_clazz_registers", new { student_id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get documents
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var documentsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveDocuments>("documents", new { student_id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get telephones
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var telephonesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveTelephones>("telephones", new { student_id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get applications
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var applicationsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveApplicationForms>("application_forms", new { student_id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get general requirements
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            // General requirements, admission group notes, admission groups and school histories
            // are filtered on a set application_form_id instead.
            var queryParams2 = new { application_form_id = "is_not_null" };
            var generalRequirementsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveGeneralRequirements>("general_requirements", queryParams2);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get admission group notes
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var admissionGroupNotesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveAdmissionGroupNotes>("admission_group_notes", queryParams2);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get admission group
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var admissionGroupsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveAdmissionGroups>("admission_groups", queryParams2);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get school history
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            var schoolHistoriesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveSchoolHistories>("school_histories", queryParams2);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get admission offers
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            // Offers are fetched before student details because their ids decide which student
            // details are requested.
            var admissionOffersResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveAdmissionOffers>("offers", new { student_id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            // The set stays empty when the offers request fails. The student-details query below
            // is then sent with no ids after its prefix.
            var studentApplicationIds = new HashSet<string>();

            // This status check is separate from the combined check further down. A failed offers
            // request still aborts the import there, but the student-details request is sent
            // first.
            if (admissionOffersResult.NonNull(a => a.Status) == SharedEnums.ApiStatus.Success)
            {
                // Keeps the non-blank offer ids that are not in the unsynced set. For example,
                // offer ids [a, b, blank] with unsynced {b} give {a}. A blank id passes the first
                // filter but is dropped by the third.
                studentApplicationIds = admissionOffersResult.Response.Where(s => s.Id.IsNullOrWhiteSpace() || !unsyncedIds.Contains(s.Id))
                                                                      .Map(s => s.Id.NonNull(n => n.ToSafeString()))
                                                                      .Where(x => !x.IsNullOrWhiteSpace())
                                                                      .ToHashSet();
            }

            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            // The model_id filter is "all:" followed by the id set rendered by ToSafeString with a
            // ";" separator. For the example above this gives "all:a".
            var queryParams3 = new { model_id = $"all:{studentApplicationIds.ToSafeString(";")}" };
            var studentDetailsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveStudentDetails>("admission_students", queryParams3);
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get course specific requirements
            var courseSpecificRequirementsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveCourseSpecificRequirements>("course_requirement_links");
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get reference records
            var studentReferenceRecordsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveStudentReferenceRecords>("reference_records", new { student_id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get references
            var studentReferencesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveStudentReferences>("references", new { student_id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get subject qualifications
            var subjectQualificationsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveQualifications>("qualifications", new { id = "is_not_null" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get dependent courses
            var dependentCoursesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveDependentCourses>("dependent_courses");
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get specific requirements
            var specificRequirementsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveSpecificRequirements>("specific_requirements");
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get specific requirement groups
            var specificRequirementGroupsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveSpecificRequirementGroups>("specific_requirement_groups");
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get conversion grades
            var conversionGradesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveConversionGrades>("conversion_grades");
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get form groups
            var formGroupsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveFormGroups>("form_groups");
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get blocks
            var blocksResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveBlocks>("blocks");
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get class blocks
            var classBlocksResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveClassBlocks>("clazzs_blocks_registers");
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get courses
            var coursesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveCourses>("courses");
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get classes
            var classesResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<LiveClasses>("clazzs");
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            // get deleted objects
            var deletedObjectsResult = await Helpers.Session.SchoolLiveSyncApiUrl.Get<DeletedObjects>("deleted_objects", new { id = "is_not_null", updated_at = $"gt:{GeneralSettings.Settings.GetValueOrDefault(SettingConstants.LastSyncDate, DateTime.UtcNow.RemoveDayFromDate(-AdmissionsPlusConstants.DaysBackToFetchDataFrom).ToAfricanDateString(DateDisplayFormat.DateTimeMilitary))}" });
            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;

            if (tokenSource is not null && tokenSource.Token.IsCancellationRequested) return;
            // Every one of the downloads must be non-null and report Success. A single failure
            // abandons the whole import: nothing is written to the guardian or staging stores, and
            // LastSyncDate is not advanced. The next run therefore asks for deletions from the
            // same point again.
            if (guardiansResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(guardiansResult.Status)
                || stepsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(stepsResult.Status)
                || sectionsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(sectionsResult.Status)
                || propertiesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(propertiesResult.Status)
                || sectionPropertiesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(sectionPropertiesResult.Status)
                || studentPropertiesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(studentPropertiesResult.Status)
                || studentPropertyFilesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(studentPropertyFilesResult.Status)
                || propertyOptionsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(propertyOptionsResult.Status)
                || siblingsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(siblingsResult.Status)
                || studentsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(studentsResult.Status)
                || gradeResultsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(gradeResultsResult.Status)
                || studentCoursesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(studentCoursesResult.Status)
                || studentClassesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(studentClassesResult.Status)
                || documentsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(documentsResult.Status)
                || telephonesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(telephonesResult.Status)
                || applicationsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(applicationsResult.Status)
                || generalRequirementsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(generalRequirementsResult.Status)
                || admissionGroupNotesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(admissionGroupNotesResult.Status)
                || admissionGroupsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(admissionGroupsResult.Status)
                || schoolHistoriesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(schoolHistoriesResult.Status)
                || admissionOffersResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(admissionOffersResult.Status)
                || studentDetailsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(studentDetailsResult.Status)
                || courseSpecificRequirementsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(courseSpecificRequirementsResult.Status)
                || studentReferenceRecordsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(studentReferenceRecordsResult.Status)
                || studentReferencesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(studentReferencesResult.Status)
                || subjectQualificationsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(subjectQualificationsResult.Status)
                || dependentCoursesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(dependentCoursesResult.Status)
                || specificRequirementsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(specificRequirementsResult.Status)
                || specificRequirementGroupsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(specificRequirementGroupsResult.Status)
                || conversionGradesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(conversionGradesResult.Status)
                || formGroupsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(formGroupsResult.Status)
                || blocksResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(blocksResult.Status)
                || classBlocksResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(classBlocksResult.Status)
                || coursesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(coursesResult.Status)
                || classesResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(classesResult.Status)
                || deletedObjectsResult.IsNull() || !new List<SharedEnums.ApiStatus>() { SharedEnums.ApiStatus.Success }.Contains(deletedObjectsResult.Status))
            {
                // Only the failure message is shown. The students removed by the ready-to-sync
                // pruning earlier stay removed.
                LoadingHelpers.UpdateMessage("One of the downloads failed. Download will restart if continued. Please wait...", LoadingHelpers.ViewModelGuid, SharedEnums.MessageType.Failure);
                return;
            }

            // The date is stored and saved before any import below runs. An exception during the
            // imports therefore does not roll it back, and the next deleted-objects request starts
            // from this moment.
            GeneralSettings.Settings[SettingConstants.LastSyncDate] = DateTime.UtcNow.ToAfricanDateString(DateDisplayFormat.DateTimeMilitary);
            GeneralSettings.Save();

            // Guardians are processed only when the response carries at least one guardian. An
            // empty list leaves local guardians, including unsynced ones, untouched.
            if (!guardiansResult.Response.NonNull(g => g.Guardian).IsNempty())
            {
                // This sets HasBeenSynced through the NewGuardian type itself, before the raw
                // guardian list is force-imported into the guardian store.
                NewGuardian.HasBeenSynced = 1;
                GuardianLayerDatabase.Import(guardiansResult.Response.Guardian, false, Database.ImportMode.Force);

                foreach (var guardian in guardiansResult.Response.Guardian)
                {
                    // Dispatcher.Invoke runs the status update synchronously on the UI thread, so
                    // the loop waits for each message to be shown. It needs Application.Current to
                    // be available.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        LoadingHelpers.UpdateMessage($"Validating guardian {guardian.Surname} {guardian.Title} {guardian.PreferredName} {guardian.NonNull(g => g.SchoolRegistrationId)}...", LoadingHelpers.ViewModelGuid, SharedEnums.MessageType.Message);
                        LoadingHelpers.Refresh();
                    });



                    // Looks up the local guardian by registration id and server id. The lookup may
                    // itself set _needReloadGuardians through the ref argument.
                    var newGuardian = GetNewGuardian(guardian.SchoolRegistrationId, guardian.Id, ref _needReloadGuardians);

                    // An existing guardian is overwritten only when its LastUpdatedAt is strictly
                    // earlier than the server's UpdatedAt. With equal timestamps, or a newer local
                    // copy, the local values are kept. Note that the server's Name field feeds
                    // FirstName.
                    if (newGuardian.IsNotNull() && newGuardian.LastUpdatedAt.ToUtcDate(DateDisplayFormat.DateTimeMilitary) < guardian.UpdatedAt.ToUtcDate(DateDisplayFormat.DateTimeMilitary))
                    {
                        newGuardian.Surname = guardian.Surname;
                        newGuardian.Title = guardian.Title;
                        newGuardian.PreferredName = guardian.PreferredName;
                        newGuardian.Initials = guardian.Initials;
                        newGuardian.FirstName = guardian.Name;
                        newGuardian.IdentityNumber = guardian.IdentityNumber;
                        newGuardian.Language = guardian.Language;
                        newGuardian.AddressBlock = guardian.AddressBlock;
                        newGuardian.AddressLine1 = guardian.AddressLine1;
                        newGuardian.AddressLine2 = guardian.AddressLine2;
                        newGuardian.AddressLine3 = guardian.AddressLine3;
                        newGuardian.AddressLine4 = guardian.AddressLine4;
                        newGuardian.PostalCode = guardian.PostalCode;
                        newGuardian.HasBeenSynced = 1;
                        NewGuardian.Save(newGuardian);
                    }
                    else if (newGuardian.IsNull())
                    {
                        // A guardian with no local match is created under a fresh Guid, marked as
                        // synced, and the reload flag is raised.
                        newGuardian = new NewGuardian
                        {
                            Id = Guid.NewGuid().ToString(),
                            Surname = guardian.Surname,
                            Title = guardian.Title,
                            PreferredName = guardian.PreferredName,
                            Initials = guardian.Initials,
                            FirstName = guardian.Name,
                            IdentityNumber = guardian.IdentityNumber,
                            Language = guardian.Language,
                            AddressBlock = guardian.AddressBlock,
                            AddressLine1 = guardian.AddressLine1,
                            AddressLine2 = guardian.AddressLine2,
                            AddressLine3 = guardian.AddressLine3,
                            AddressLine4 = guardian.AddressLine4,
                            PostalCode = guardian.PostalCode,
                            HasBeenSynced = 1
                        };
                        NewGuardian.Save(newGuardian);

                        _needReloadGuardians = true;
                    }
                }

                Application.Current.Dispatcher.Invoke(delegate
                {
                    LoadingHelpers.UpdateMessage($"Validating guardians...", LoadingHelpers.ViewModelGuid, SharedEnums.MessageType.Message);
                    LoadingHelpers.Refresh();
                });

                // Drops local guardians that belong to an unsynced student and that the server no
                // longer returns. For example, a guardian with StudentId in the unsynced set and
                // Id "G7" is deleted when no server guardian has SchoolRegistrationId "G7". A null
                // SchoolRegistrationId counts as an empty string.
                foreach (var guardian in NewGuardian.All())
                {
                    if (unsyncedIds.Contains(guardian.NonNull(g => g.StudentId).ToSafeString()) && guardiansResult.Response.Guardian.Map(g => g.SchoolRegistrationId ?? "").NotContains(guardian.NonNull(g => g.Id).ToSafeString()))
                    {
                        NewGuardian.Delete(guardian.Id);
                    }
                }
            }

            // Student reconciliation runs only when the response carries students.
            if (!studentsResult.Response.NonNull(g => g.Student).IsNempty())
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    LoadingHelpers.UpdateMessage($"Validating students...", LoadingHelpers.ViewModelGuid, SharedEnums.MessageType.Message);
                    LoadingHelpers.Refresh();
                });

                foreach (var student in studentsResult.Response.Student)
                {
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        LoadingHelpers.UpdateMessage($"Validating student {student.Surname} {student.FirstName} {student.Title} {student.AdmissionsPlusId.NonNull(g => g.ToSafeString())}...", LoadingHelpers.ViewModelGuid, SharedEnums.MessageType.Message);
                        LoadingHelpers.Refresh();
                    });

                    // Joins surname and title with a space and splits the text into a token array
                    // using the chained separator filters: comma, ampersand, mathematical, slash,
                    // equals, question mark, space and full stop.
                    var surnameAndTitle = (student.NonNull(s => s.Surname) + " " + student.NonNull(s => s.Title)).SplitStringToArray(s => s.Comma()?.Ampersand()?.Mathematical()?.Slash()?.Equal()?.QuestionMark()?.SpaceBar()?.FullStop());
                    var filteredName = student.Name.FilterText(s => s.Comma()?.Ampersand()?.Mathematical()?.Slash()?.Equal()?.QuestionMark()?.SpaceBar()?.FullStop());
                    // A local student matches only when three things hold. First, its Id equals
                    // the server's SchoolRegistrationId or its AdmissionsPlusId equals the server
                    // Id. Second, if the server has no identity number, its FirstNames equals the
                    // server Name or the filtered name, ignoring case; otherwise its
                    // IdentityNumber must equal exactly. Third, the token array must hold exactly
                    // two hits for its lowercased surname and title. For example, one surname
                    // token plus one title token gives 1 + 1 = 2, a match. Only the surname gives
                    // 1, no match.
                    var newStudent = StagingLayerDatabase.Get<Student>(s => (s.Id == student.NonNull(s => s.SchoolRegistrationId).ToSafeString() || s.AdmissionsPlusId == student.NonNull(g => g.Id).ToSafeString()) &&
                                                                  (student.NonNull(g => g.IdentityNumber).IsNullOrWhiteSpace() ? s.FirstNames.ToLower() == student.Name.NonNull(g => g.ToLower()) || s.FirstNames.ToLower() == filteredName.NonNull(g => g.ToLower()) : s.IdentityNumber == student.IdentityNumber) &&
                                                                  (surnameAndTitle.Array.Count(a => a == s.Surname.NonNull(g => g.ToLower())) + surnameAndTitle.Array.Count(a => a == s.Title.NonNull(g => g.ToLower())) == 2)).FirstOrDefault();

                    // As with guardians, the local record is overwritten only when the server's
                    // UpdatedAt is strictly later. PreferredName goes to Name, FirstName goes to
                    // FirstNames, and the language is turned into a home language through
                    // GeneralHelpers.GetHomeLanguage.
                    if (newStudent.IsNotNull() && newStudent.LastUpdatedAt.ToUtcDate(DateDisplayFormat.DateTimeMilitary) < student.UpdatedAt.ToUtcDate(DateDisplayFormat.DateTimeMilitary))
                    {
                        newStudent.Surname = student.Surname;
                        newStudent.Name = student.PreferredName;
                        newStudent.FirstNames = student.FirstName;
                        newStudent.IdentityNumber = student.IdentityNumber;
                        newStudent.PassportCountryCode = student.PassportCountryCode;
                        newStudent.Gender = student.Gender;
                        newStudent.Title = student.Title;
                        newStudent.HasBeenSynced = 1;
                        newStudent.HomeLanguage = GeneralHelpers.GetHomeLanguage(student.Language, 0);
                        newStudent.RegistrationNumber = student.RegistrationNumber;
                        StagingLayerDatabase.Save(newStudent);
                    }
                    else if (newStudent.IsNull())
                    {
                        // A student with no match gets a new Guid as its Id. The server Id is
                        // stored as its AdmissionsPlusId.
                        newStudent = new Student
                        {
                            Id = Guid.NewGuid().ToString(),
                            AdmissionsPlusId = student.Id.ToSafeString(),
                            Surname = student.Surname,
                            FirstNames = student.FirstName,
                            Name = student.PreferredName,
                            Gender = student.Gender,
                            IdentityNumber = student.IdentityNumber,
                            PassportCountryCode = student.PassportCountryCode,
                            HasBeenSynced = 1,
                            Title = student.Title,
                            RegistrationNumber = student.RegistrationNumber,
                            HomeLanguage = GeneralHelpers.GetHomeLanguage(student.Language, 0)
                        };
                        StagingLayerDatabase.Save(newStudent);
                    }
                }

                Application.Current.Dispatcher.Invoke(delegate
                {
                    LoadingHelpers.UpdateMessage($"Validating students...", LoadingHelpers.ViewModelGuid, SharedEnums.MessageType.Message);
                    LoadingHelpers.Refresh();
                });

                // A second pass removes local students that are unsynced and absent from the
                // server response. Students created in the loop above carry a server id that is in
                // the response, so they survive.
                foreach (var student in StagingLayerDatabase.GetAll<Student>())
                {
                    // A student is deleted when its AdmissionsPlusId is in the unsynced set and no
                    // server student has that Id. A null server Id is compared as an empty string.
                    if (unsyncedIds.Contains(student.NonNull(s => s.AdmissionsPlusId).ToSafeString()) && (studentsResult.Response.Student.Map(s => s.Id ?? "") ?? new List<string>()).NotContains(student.NonNull(s => s.AdmissionsPlusId).ToSafeString()))
                    {
                        StagingLayerDatabase.Delete<Student>(s => s.Id == student.Id);
                    }
                }
            }

            // Child records such as results, courses, classes, documents and telephones are
            // imported one at a time. Any record without a StudentId is skipped.
            if (!gradeResultsResult.Response.NonNull(g => g.GradeResult).IsNempty())
            {
                foreach (var previousResult in gradeResultsResult.Response.GradeResult)
                {
                    if (previousResult.StudentId.IsNotNullOrWhiteSpace())
                    {
                        // Force mode with ConvertReferences is used for every import in this
                        // method. No local record is looked up or deleted first for these record
                        // types.
                        StagingLayerDatabase.Import(new[] { previousResult }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!studentCoursesResult.Response.NonNull(g => g.StudentCourse).IsNempty())
            {
                foreach (var studentCourse in studentCoursesResult.Response.StudentCourse)
                {
                    if (studentCourse.StudentId.IsNotNullOrWhiteSpace())
                    {
                        StagingLayerDatabase.Import(new[] { studentCourse }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!studentClassesResult.Response.NonNull(g => g.StudentClass).IsNempty())
            {
                foreach (var studentClass in studentClassesResult.Response.StudentClass)
                {
                    if (studentClass.StudentId.IsNotNullOrWhiteSpace())
                    {
                        StagingLayerDatabase.Import(new[] { studentClass }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!documentsResult.Response.NonNull(g => g.Document).IsNempty())
            {
                foreach (var document in documentsResult.Response.Document)
                {
                    if (document.StudentId.IsNotNullOrWhiteSpace())
                    {
                        StagingLayerDatabase.Import(new[] { document }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!telephonesResult.Response.NonNull(g => g.Telephone).IsNempty())
            {
                foreach (var telephone in telephonesResult.Response.Telephone)
                {
                    if (telephone.StudentId.IsNotNullOrWhiteSpace())
                    {
                        StagingLayerDatabase.Import(new[] { telephone }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!applicationsResult.Response.NonNull(g => g.ApplicationForm).IsNempty())
            {
                // The reload flag is raised as soon as any application form arrives, even if every
                // one is later skipped for lacking a StudentId.
                _needReloadOfApplications = true;

                foreach (var applicationForm in applicationsResult.Response.ApplicationForm)
                {
                    // If a local form already holds this server id for the same student, the
                    // incoming form takes over that local Id. Importing it then updates the
                    // existing record in place instead of adding a second one.
                    var originalApllicationForm = StagingLayerDatabase.GetAll<ApplicationForm>().Where(a => a.AdmissionsPlusId == applicationForm.Id && a.StudentId == applicationForm.StudentId).FirstOrDefault();

                    if (!originalApllicationForm.IsNull())
                    {
                        applicationForm.Id = originalApllicationForm.Id;
                    }

                    if (applicationForm.NonNull(a => a.StudentId).IsNotNullOrWhiteSpace())
                    {
                        // Every other local form of the same student is deleted before the import,
                        // so at most the incoming form remains for that student. For example,
                        // local forms L1 and L2 with the incoming form now carrying L1 leave only
                        // L1, which the import then refreshes. A blank incoming Id deletes them
                        // all.
                        var originalRecords = StagingLayerDatabase.GetAll<ApplicationForm>().Where(a => a.StudentId == applicationForm.StudentId);

                        if (originalRecords.IsNotNull())
                        {
                            foreach (var originalRecord in originalRecords)
                            {
                                if (originalRecord.IsNotNull() && (originalRecord.Id != applicationForm.Id || applicationForm.Id.IsNullOrWhiteSpace()))
                                {
                                    StagingLayerDatabase.Delete<ApplicationForm>(a => a.Id == originalRecord.Id);
                                }
                            }
                        }

                        StagingLayerDatabase.Import(new[] { applicationForm }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!generalRequirementsResult.Response.NonNull(g => g.GeneralRequirement).IsNempty())
            {
                foreach (var generalRequirement in generalRequirementsResult.Response.GeneralRequirement)
                {
                    // The same local-Id takeover as for application forms, keyed by
                    // AdmissionsPlusId and ApplicationFormId.
                    var originalGeneralRequirement = StagingLayerDatabase.GetAll<CourseRequirement>().Where(a => a.AdmissionsPlusId == generalRequirement.Id && a.ApplicationFormId == generalRequirement.ApplicationFormId).FirstOrDefault();

                    if (!originalGeneralRequirement.IsNull())
                    {
                        generalRequirement.Id = originalGeneralRequirement.Id;
                    }

                    if (generalRequirement.NonNull(g => g.ApplicationFormId).IsNotNullOrWhiteSpace())
                    {
                        // All local course requirements of the same application form whose Id
                        // differs from the incoming one are removed. The form then keeps only the
                        // requirement being imported in this pass.
                        var originalRecords = StagingLayerDatabase.GetAll<CourseRequirement>().Where(a => a.ApplicationFormId == generalRequirement.ApplicationFormId);

                        if (originalRecords.IsNotNull())
                        {
                            foreach (var originalRecord in originalRecords)
                            {
                                if (originalRecord.IsNotNull() && (originalRecord.Id != generalRequirement.Id || generalRequirement.Id.IsNullOrWhiteSpace()))
                                {
                                    StagingLayerDatabase.Delete<CourseRequirement>(a => a.Id == originalRecord.Id);
                                }
                            }
                        }

                        // Status prefers Qualification_AP_Status and falls back to
                        // RequirementStatus. PerformanceZone and Flags are cleared. The block
                        // fields are filled from the Temp_Block… values the server sent.
                        generalRequirement.Status = generalRequirement.Qualification_AP_Status ?? generalRequirement.RequirementStatus;
                        generalRequirement.PerformanceZone = null;
                        generalRequirement.Flags = null;
                        generalRequirement.BlockId = generalRequirement.Temp_BlockHex;
                        generalRequirement.BlockStatus = generalRequirement.Temp_BlockStatus;
                        generalRequirement.BlockStatusName = generalRequirement.Temp_BlockStatusName;
                        generalRequirement.BlockRemarks = generalRequirement.Temp_BlockRemarks;
                        generalRequirement.BlockDescription = generalRequirement.Temp_BlockDescription;
                        StagingLayerDatabase.Import(new[] { generalRequirement }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!admissionGroupNotesResult.Response.NonNull(g => g.AdmissionGroupNote).IsNempty())
            {
                foreach (var admissionGroupNote in admissionGroupNotesResult.Response.AdmissionGroupNote)
                {
                    if (admissionGroupNote.NonNull(a => a.StudentId).IsNotNullOrWhiteSpace())
                    {
                        // Unlike application forms and course requirements, only the first local
                        // note for the student is checked and possibly deleted. Any further local
                        // notes for that student are left in place.
                        var originalRecords = StagingLayerDatabase.GetAll<AdmissionNote>().Where(a => a.StudentId == admissionGroupNote.StudentId);

                        if (originalRecords.IsNotNull())
                        {
                            var originalRecord = originalRecords.FirstOrDefault();

                            if (originalRecord.IsNotNull() && (originalRecord.Id != admissionGroupNote.Id || admissionGroupNote.Id.IsNullOrWhiteSpace()))
                            {
                                StagingLayerDatabase.Delete<AdmissionNote>(a => a.Id == originalRecord.Id);
                            }
                        }

                        StagingLayerDatabase.Import(new[] { admissionGroupNote }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!admissionGroupsResult.Response.NonNull(g => g.AdmissionGroup).IsNempty())
            {
                foreach (var admissionGroup in admissionGroupsResult.Response.AdmissionGroup)
                {
                    if (admissionGroup.NonNull(a => a.ApplicationFormId).IsNotNullOrWhiteSpace())
                    {
                        // Keyed by application form. As with notes, only the first local group
                        // requirement is compared against the incoming id.
                        var originalRecords = StagingLayerDatabase.GetAll<GroupRequirement>().Where(a => a.ApplicationFormId == admissionGroup.ApplicationFormId);

                        if (originalRecords.IsNotNull())
                        {
                            var originalRecord = originalRecords.FirstOrDefault();

                            if (originalRecord.IsNotNull() && (originalRecord.Id != admissionGroup.Id || admissionGroup.Id.IsNullOrWhiteSpace()))
                            {
                                StagingLayerDatabase.Delete<GroupRequirement>(a => a.Id == originalRecord.Id);
                            }
                        }

                        StagingLayerDatabase.Import(new[] { admissionGroup }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!schoolHistoriesResult.Response.NonNull(g => g.SchoolHistory).IsNempty())
            {
                foreach (var schoolHistory in schoolHistoriesResult.Response.SchoolHistory)
                {
                    if (schoolHistory.NonNull(a => a.StudentId).IsNotNullOrWhiteSpace())
                    {
                        // Grade "12" and grade "11" are the only recognised values. Any other
                        // grade, including null, takes the third branch in each mapping below.
                        bool isGrade12 = schoolHistory.Grade == "12";
                        bool isGrade11 = schoolHistory.Grade == "11";

                        // Grade 12 maps to RXII with a final report type F, grade 11 to RXI with
                        // F, and anything else to OTHER with I. Each grade also gets its own fixed
                        // report year.
                        schoolHistory.Grades = isGrade12 ? "RXII" : isGrade11 ? "RXI" : "OTHER";
                        schoolHistory.ReportYears = isGrade12 ? "2022" : isGrade11 ? "2021" : "2020";
                        schoolHistory.ReportTypes = isGrade12 ? "F" : isGrade11 ? "F" : "I";

                        // Only the first local school report for the student is compared and
                        // possibly removed before the import.
                        var originalRecords = StagingLayerDatabase.GetAll<SchoolReport>().Where(a => a.StudentId == schoolHistory.StudentId).ToList();

                        if (originalRecords.IsNotNull())
                        {
                            var originalRecord = originalRecords.FirstOrDefault();

                            if (originalRecord.IsNotNull() && (originalRecord.Id != schoolHistory.Id || schoolHistory.Id.IsNullOrWhiteSpace()))
                            {
                                StagingLayerDatabase.Delete<SchoolReport>(a => a.Id == originalRecord.Id);
                            }
                        }

                        StagingLayerDatabase.Import(new[] { schoolHistory }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!admissionOffersResult.Response.NonNull(g => g.Offer).IsNempty())
            {
                foreach (var offer in admissionOffersResult.Response.Offer)
                {
                    if (offer.NonNull(a => a.ApplicationFormId).IsNotNullOrWhiteSpace())
                    {
                        // The offer's Name becomes its Status and IdNumber is copied into IdNo.
                        // PerformanceZone and Flags are cleared before it is stored as a Status
                        // record.
                        offer.Status = offer.Name;
                        offer.PerformanceZone = null;
                        offer.Flags = null;
                        offer.IdNo = offer.IdNumber;
                        offer.Flags = null;

                        // Keyed by application form. Only the first existing status for that form
                        // is considered for deletion.
                        var originalRecords = StagingLayerDatabase.GetAll<Status>().Where(a => a.ApplicationFormId == offer.ApplicationFormId);

                        if (originalRecords.IsNotNull())
                        {
                            var originalRecord = originalRecords.FirstOrDefault();

                            if (originalRecord.IsNotNull() && (originalRecord.Id != offer.Id || offer.Id.IsNullOrWhiteSpace()))
                            {
                                StagingLayerDatabase.Delete<Status>(a => a.Id == originalRecord.Id);
                            }
                        }

                        StagingLayerDatabase.Import(new[] { offer }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!studentDetailsResult.Response.NonNull(g => g.StudentDetail).IsNempty())
            {
                // The reload flag is raised whenever student details arrive, even if none of them
                // matches a local form.
                _needReloadOfStudentData = true;

                foreach (var studentDetail in studentDetailsResult.Response.StudentDetail)
                {
                    if (studentDetail.ApplicationFormId.IsNotNullOrWhiteSpace() && studentDetail.StudentId.IsNotNullOrWhiteSpace())
                    {
                        // Student details are stored under the local id of their application form.
                        // A detail whose form has no local record with that AdmissionsPlusId is
                        // skipped. Running after the application-form import lets forms written in
                        // this pass be found when their AdmissionsPlusId is set.
                        var applicationForm = StagingLayerDatabase.GetAll<ApplicationForm>().Where(a => a.AdmissionsPlusId == studentDetail.ApplicationFormId).FirstOrDefault();

                        if (!applicationForm.IsNull())
                        {
                            // The detail takes the form's local Id, so importing it overwrites the
                            // detail already stored for that form.
                            studentDetail.Id = applicationForm.Id;

                            // Both fields are stored in their split-array form. A null value is
                            // replaced by a default value before the split.
                            studentDetail.ReminderCounter = (studentDetail.ReminderCounter.NonNull(d => d.ToSafeString()) ?? "0").SplitStringToArray();
                            studentDetail.ToBEWrittenSubjectCodes = (studentDetail.ToBEWrittenSubjectCodes.NonNull(d => d.ToSafeString()) ?? "").SplitStringToArray();

                            StagingLayerDatabase.Import(new[] { studentDetail }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                        }
                    }
                }
            }

            if (!courseSpecificRequirementsResult.Response.NonNull(g => g.CourseSpecificRequirement).IsNempty())
            {
                foreach (var courseSpecificRequirement in courseSpecificRequirementsResult.Response.CourseSpecificRequirement)
                {
                    // Both an application form id and a student id are needed; otherwise the link
                    // is not imported.
                    if (courseSpecificRequirement.ApplicationFormId.IsNotNullOrWhiteSpace() && courseSpecificRequirement.StudentId.IsNotNullOrWhiteSpace())
                    {
                        StagingLayerDatabase.Import(new[] { courseSpecificRequirement }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!studentReferenceRecordsResult.Response.NonNull(g => g.ReferenceRecord).IsNempty())
            {
                foreach (var referenceRecord in studentReferenceRecordsResult.Response.ReferenceRecord)
                {
                    if (referenceRecord.StudentId.IsNotNullOrWhiteSpace())
                    {
                        // Every local reference contact for the student whose Id differs from the
                        // incoming one is deleted. As with application forms, one record per
                        // student remains after the import.
                        var originalRecords = StagingLayerDatabase.GetAll<ReferenceContactInfo>().Where(a => a.StudentId == referenceRecord.StudentId);

                        if (originalRecords.IsNotNull())
                        {
                            foreach (var originalRecord in originalRecords)
                            {
                                if (originalRecord.IsNotNull() && (originalRecord.Id != referenceRecord.Id || referenceRecord.Id.IsNullOrWhiteSpace()))
                                {
                                    StagingLayerDatabase.Delete<ReferenceContactInfo>(a => a.Id == originalRecord.Id);
                                }
                            }
                        }

                        StagingLayerDatabase.Import(new[] { referenceRecord }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!studentReferencesResult.Response.NonNull(g => g.Reference).IsNempty())
            {
                foreach (var reference in studentReferencesResult.Response.Reference)
                {
                    // References need both an application form id and a student id.
                    if (reference.ApplicationFormId.IsNotNullOrWhiteSpace() && reference.StudentId.IsNotNullOrWhiteSpace())
                    {
                        StagingLayerDatabase.Import(new[] { reference }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            // Qualifications, dependent courses, specific requirements, conversion grades, form
            // groups, courses and classes are imported as they arrive, with no filtering and no
            // clean-up first.
            if (!subjectQualificationsResult.Response.NonNull(g => g.Qualification).IsNempty())
            {
                foreach (var qualification in subjectQualificationsResult.Response.Qualification)
                {
                    StagingLayerDatabase.Import(new[] { qualification }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                }
            }

            if (!dependentCoursesResult.Response.NonNull(g => g.DependentCourse).IsNempty())
            {
                foreach (var dependentCourse in dependentCoursesResult.Response.DependentCourse)
                {
                    StagingLayerDatabase.Import(new[] { dependentCourse }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                }
            }

            if (!specificRequirementsResult.Response.NonNull(g => g.SpecificRequirement).IsNempty())
            {
                foreach (var specificRequirement in specificRequirementsResult.Response.SpecificRequirement)
                {
                    StagingLayerDatabase.Import(new[] { specificRequirement }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                }
            }

            if (!specificRequirementGroupsResult.Response.NonNull(g => g.SpecificRequirementGroup).IsNempty())
            {
                foreach (var specificRequirementGroup in specificRequirementGroupsResult.Response.SpecificRequirementGroup)
                {
                    // SpecificRequirementId is stored in its split-array form before import.
                    specificRequirementGroup.SpecificRequirementId = specificRequirementGroup.NonNull(s => s.SpecificRequirementId).SplitStringToArray();

                    StagingLayerDatabase.Import(new[] { specificRequirementGroup }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                }
            }

            if (!conversionGradesResult.Response.NonNull(g => g.ConversionGrade).IsNempty())
            {
                foreach (var conversionGrade in conversionGradesResult.Response.ConversionGrade)
                {
                    StagingLayerDatabase.Import(new[] { conversionGrade }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                }
            }

            if (!formGroupsResult.Response.NonNull(g => g.FormGroup).IsNempty())
            {
                foreach (var formGroup in formGroupsResult.Response.FormGroup)
                {
                    StagingLayerDatabase.Import(new[] { formGroup }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                }
            }

            if (!classBlocksResult.Response.NonNull(g => g.ClassBlock).IsNempty())
            {

                // Class blocks without a StudentId are skipped, like the other student-owned child
                // records.
                foreach (var classBlock in classBlocksResult.Response.ClassBlock)
                {
                    if (classBlock.StudentId.IsNotNullOrWhiteSpace())
                    {
                        StagingLayerDatabase.Import(new[] { classBlock }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                    }
                }
            }

            if (!coursesResult.Response.NonNull(g => g.Course).IsNempty())
            {
                foreach (var course in coursesResult.Response.Course)
                {
                    StagingLayerDatabase.Import(new[] { course }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                }
            }

            if (!classesResult.Response.NonNull(g => g.Clazz).IsNempty())
            {
                foreach (var clazz in classesResult.Response.Clazz)
                {
                    StagingLayerDatabase.Import(new[] { clazz }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                }
            }

            // delete objects
            if (!deletedObjectsResult.Response.NonNull(g => g.DeletedObject).IsNempty())
            {
                // These lists collect the local ids of records the server reported as deleted.
                // After the loop, they drive the bulk cascade deletes into dependent tables.
                var studentIds = new List<string>();
                var gradeResultIds = new List<string>();
                var studentCourseIds = new List<string>();
                var studentClassIds = new List<string>();
                var documentIds = new List<string>();
                var telephoneIds = new List<string>();
                var staffIds = new List<string>();

                // Student ids that appear in this pass's course registrations. A deleted student
                // still listed there is kept below.
                var deletedObjectStudentIds = studentCoursesResult.Response.NonNull(g => g.StudentCourse).IsNempty() ? new List<string>() : studentCoursesResult.Response.StudentCourse.Map(s => s.StudentId);
                // Deleted student rows whose StudentId is not among the course-registration
                // student ids. For example, deletions for models S1 and S2, where only S1's
                // StudentId has a course registration, give {S2}.
                var notFoundIds = deletedObjectsResult.Response.DeletedObject.Where(d => d.NonNull(c => c.Table) == "students" && deletedObjectStudentIds.NotContains(d.NonNull(c => c.StudentId))).Map(d => d.NonNull(c => c.ModelId));

                // Offer and offer-log deletions are excluded from this loop.
                foreach (var deletedObject in deletedObjectsResult.Response.DeletedObject.Where(d => d.NonNull(c => c.Table) != "admission_offers" && d.NonNull(c => c.Table) != "admission_offer_logs"))
                {
                    // Looks up the local student whose AdmissionsPlusId equals the row's ModelId.
                    // This is done for every table, and the lookup decides whether most of the
                    // branches below act.
                    var student = StagingLayerDatabase.GetAll<Student>().Where(s => s.NonNull(a => a.AdmissionsPlusId) == deletedObject.NonNull(c => c.ModelId)).FirstOrDefault();

                    if (deletedObject.NonNull(c => c.Table) == "students")
                    {
                        // Only students in the not-found set are removed from the staging store.
                        if (notFoundIds.Contains(deletedObject.NonNull(c => c.ModelId)))
                        {
                            StagingLayerDatabase.Delete<Student>(s => s.AdmissionsPlusId == deletedObject.ModelId);
                        }

                        // The student was looked up before the delete above, so its Id is still
                        // collected for the cascade even when its row was just removed.
                        if (student.IsNotNull())
                        {
                            studentIds.Add(student.Id);
                        }
                    }
                    else if (deletedObject.NonNull(c => c.Table) == "exam_results")
                    {
                        // The local result is looked up by its server id. When none matches but a
                        // student does, that student's GradeResult rows are deleted through their
                        // split SubjectRecordNo values.
                        var gradeResult = StagingLayerDatabase.GetAll<GradeResult>().Where(s => s.NonNull(a => a.AdmissionsPlusId) == deletedObject.NonNull(c => c.ModelId)).FirstOrDefault();

                        if (gradeResult.IsNull() && student.IsNotNull())
                        {
                            StagingLayerDatabase.Delete<GradeResult>(s => s.StudentId == student.Id && (s.SubjectRecordNo.NonNull(g => g.ToSafeString().SplitStringToArray()) + s.SubjectRecordNo.NonNull(g => g.ToSafeString().SplitStringToArray())).Contains(deletedObject.NonNull(c => c.ModelId)));
                        }

                        if (gradeResult.IsNotNull())
                        {
                            gradeResultIds.Add(gradeResult.NonNull(s => s.Id));
                        }
                    }
                    else if (deletedObject.NonNull(c => c.Table) == "student_course_registers")
                    {
                        var studentCourse = StagingLayerDatabase.GetAll<StudentCourse>().Where(s => s.NonNull(a => a.AdmissionsPlusId) == deletedObject.NonNull(c => c.ModelId)).FirstOrDefault();

                        // Course registrations are deleted either when no local one carries this
                        // server id but a student matched, or when ParentModelId names the matched
                        // student's local Id. Only that student's rows whose CourseCode or Id
                        // equals the ModelId are removed.
                        if ((studentCourse.IsNull() && student.IsNotNull()) || (student.IsNotNull() && deletedObject.NonNullOrDefault(a => a.ParentModelId).IsNotNullOrWhiteSpace() && student.Id == deletedObject.NonNullOrDefault(a => a.ParentModelId)))
                        {
                            StagingLayerDatabase.Delete<StudentCourse>(s => s.StudentId == student.Id && (s.CourseCode == deletedObject.NonNull(c => c.ModelId) || (s.Id == deletedObject.NonNull(c => c.ModelId))));
                        }

                        if (studentCourse.IsNotNull())
                        {
                            studentCourseIds.Add(studentCourse.NonNull(s => s.Id));
                        }
                    }
                    else if (deletedObject.NonNull(c => c.Table) == "student_clazz_registers")
                    {
                        var studentClass = StagingLayerDatabase.GetAll<StudentClass>().Where(s => s.NonNull(a => a.AdmissionsPlusId) == deletedObject.NonNull(c => c.ModelId)).FirstOrDefault();

                        // The same two triggers as for course registrations, matching on ClassCode
                        // or Id.
                        if ((studentClass.IsNull() && student.IsNotNull()) || (student.IsNotNull() && deletedObject.NonNullOrDefault(a => a.ParentModelId).IsNotNullOrWhiteSpace() && student.Id == deletedObject.NonNullOrDefault(a => a.ParentModelId)))
                        {
                            StagingLayerDatabase.Delete<StudentClass>(s => s.StudentId == student.Id && (s.ClassCode == deletedObject.NonNull(c => c.ModelId) || (s.Id == deletedObject.NonNull(c => c.ModelId))));
                        }

                        if (studentClass.IsNotNull())
                        {
                            studentClassIds.Add(studentClass.NonNull(s => s.Id));
                        }
                    }
                    else if (deletedObject.NonNull(c => c.Table) == "documents")
                    {
                        var document = StagingLayerDatabase.GetAll<Document>().Where(s => s.NonNull(a => a.AdmissionsPlusId) == deletedObject.NonNull(c => c.ModelId)).FirstOrDefault();

                        // Under the same two triggers, every document of the matched student is
                        // deleted, not just the one named by ModelId.
                        if ((document.IsNull() && student.IsNotNull()) || (student.IsNotNull() && deletedObject.NonNullOrDefault(a => a.ParentModelId).IsNotNullOrWhiteSpace() && student.Id == deletedObject.NonNullOrDefault(a => a.ParentModelId)))
                        {
                            StagingLayerDatabase.Delete<Document>(s => s.StudentId == student.Id);
                        }

                        if (document.IsNotNull())
                        {
                            documentIds.Add(document.NonNull(s => s.Id));
                        }
                    }
                    else if (deletedObject.NonNull(c => c.Table) == "telephones")
                    {
                        var telephone = StagingLayerDatabase.GetAll<Telephone>().Where(s => s.NonNull(a => a.AdmissionsPlusId) == deletedObject.NonNull(c => c.ModelId)).FirstOrDefault();

                        // Under the same triggers, every telephone of the matched student is
                        // deleted.
                        if ((telephone.IsNull() && student.IsNotNull()) || (student.IsNotNull() && deletedObject.NonNullOrDefault(a => a.ParentModelId).IsNotNullOrWhiteSpace() && student.Id == deletedObject.NonNullOrDefault(a => a.ParentModelId)))
                        {
                            StagingLayerDatabase.Delete<Telephone>(s => s.StudentId == student.Id);
                        }

                        if (telephone.IsNotNull())
                        {
                            telephoneIds.Add(telephone.NonNull(s => s.Id));
                        }
                    }
                    else if (deletedObject.NonNull(c => c.Table) == "accounts")
                    {
                        // A blank ParentModelId searches every local guardian. Otherwise only
                        // guardians whose Id occurs within the ParentModelId text are searched,
                        // using a substring test.
                        var guardians = string.IsNullOrEmpty(deletedObject.NonNullOrDefault(o => o.ParentModelId)) ? NewGuardian.All() : NewGuardian.All().Where(n => deletedObject.ParentModelId.NonNull(d => d.Contains(n.Id)));
                        var guardian = guardians.Where(s => s.NonNull(a => a.Id) == deletedObject.NonNull(c => c.ModelId)).FirstOrDefault();

                        if (guardian.IsNull() && student.IsNotNull())
                        {
                            NewGuardian.Delete(deletedObject.NonNull(c => c.ModelId));
                        }
                    }
                    else if (deletedObject.NonNull(c => c.Table) == "staffs")
                    {
                        // Staff are compared by lowercased AdmissionsPlusId against the ModelId as
                        // sent.
                        var staff = StagingLayerDatabase.GetAll<Staff>().Where(s => s.NonNull(a => a.AdmissionsPlusId.NonNull(g => g.ToLower())) == deletedObject.NonNull(c => c.ModelId)).FirstOrDefault();

                        if (staff.IsNull() && student.IsNotNull())
                        {
                            StagingLayerDatabase.Delete<Staff>(s => s.AdmissionsPlusId.NonNull(g => g.ToLower()) == deletedObject.NonNull(c => c.ModelId));
                        }

                        if (staff.IsNotNull())
                        {
                            staffIds.Add(staff.NonNull(s => s.Id));
                        }
                    }



                    // One progress message goes to the UI thread per deletion row processed,
                    // including rows whose table matched no branch.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        LoadingHelpers.UpdateMessage($"Validating student {student.NonNull(s => s.AdmissionsPlusId)} deletion of {deletedObject.NonNull(c => c.Table)} with id {deletedObject.NonNull(c => c.ModelId)}...", LoadingHelpers.ViewModelGuid, SharedEnums.MessageType.Message);
                        LoadingHelpers.Refresh();
                    });
                }

                // The cascade runs once, after all deletion rows have been processed, and each
                // list is used only when it is not empty.
                if (studentIds.IsNotNempty())
                {
                    // Guardian ids of the deleted students are gathered first. Sibling contact
                    // details are then deleted by matching their StudentId field against those
                    // guardian ids.
                    var newGuardianIds = NewGuardian.All().Where(n => studentIds.Contains(n.NonNull(s => s.StudentId))).Map(s => s.NonNull(g => g.Id));

                    if (newGuardianIds.IsNotNempty())
                    {
                        StagingLayerDatabase.Delete<SiblingContactDetails>(s => newGuardianIds.Contains(s.NonNull(g => g.StudentId)));
                    }

                    // Every listed table loses its rows whose StudentId is one of the collected
                    // student ids.
                    StagingLayerDatabase.Delete<NewSibling>(s => studentIds.Contains(s.NonNull(g => g.StudentId)));
                    StagingLayerDatabase.Delete<SchoolReport>(s => studentIds.Contains(s.NonNull(g => g.StudentId)));
                    StagingLayerDatabase.Delete<TermReport>(s => studentIds.Contains(s.NonNull(g => g.StudentId)));
                    StagingLayerDatabase.Delete<ApplicationStep>(s => studentIds.Contains(s.NonNull(g => g.StudentId)));
                    StagingLayerDatabase.Delete<AdmissionNote>(s => studentIds.Contains(s.NonNull(g => g.StudentId)));
                    StagingLayerDatabase.Delete<IEPClassification>(s => studentIds.Contains(s.NonNull(g => g.StudentId)));
                    StagingLayerDatabase.Delete<ReferenceContactInfo>(s => studentIds.Contains(s.NonNull(g => g.StudentId)));
                    StagingLayerDatabase.Delete<Reference>(s => studentIds.Contains(s.NonNull(g => g.StudentId)));
                    StagingLayerDatabase.Delete<DepartmentPreference>(s => studentIds.Contains(s.NonNull(g => g.StudentId)));
                }

                // Result breakdowns hang off grade results by GradeResultId.
                if (gradeResultIds.IsNotNempty())
                {
                    StagingLayerDatabase.Delete<ResultBreakdown>(s => gradeResultIds.Contains(s.NonNull(g => g.GradeResultId)));
                }

                // Block results, grade and class summaries, exam results, report participants and
                // report breakdowns all hang off the collected course registrations.
                if (studentCourseIds.IsNotNempty())
                {
                    StagingLayerDatabase.Delete<BlockResult>(s => studentCourseIds.Contains(s.NonNull(g => g.StudentCourseId)));
                    StagingLayerDatabase.Delete<GradeSummary>(s => studentCourseIds.Contains(s.NonNull(g => g.StudentCourseId)));
                    StagingLayerDatabase.Delete<ClassSummary>(s => studentCourseIds.Contains(s.NonNull(g => g.StudentCourseId)));
                    StagingLayerDatabase.Delete<ExamResult>(s => studentCourseIds.Contains(s.NonNull(g => g.StudentCourseId)));
                    StagingLayerDatabase.Delete<ReportParticipant>(s => studentCourseIds.Contains(s.NonNull(g => g.StudentCourseId)));
                    StagingLayerDatabase.Delete<ReportBreakdown>(s => studentCourseIds.Contains(s.NonNull(g => g.StudentCourseId)));
                }

                // Class blocks and attendance hang off the collected class registrations.
                if (studentClassIds.IsNotNempty())
                {
                    StagingLayerDatabase.Delete<ClassBlock>(s => studentClassIds.Contains(s.NonNull(g => g.StudentClassId)));
                    StagingLayerDatabase.Delete<ClassAttendance>(s => studentClassIds.Contains(s.NonNull(g => g.StudentClassId)));
                }

                // Document objects hang off the collected documents by DocumentId.
                if (documentIds.IsNotNempty())
                {
                    StagingLayerDatabase.Delete<DocumentObject>(s => documentIds.Contains(s.NonNull(g => g.DocumentId)));
                }

                if (telephoneIds.IsNotNempty())
                {
                    // Telephone numbers hang off the collected telephones by TelephoneId.
                    StagingLayerDatabase.Delete<TelephoneNumber>(s => telephoneIds.Contains(s.NonNull(g => g.TelephoneId)));
                }

                if (staffIds.IsNotNempty())
                {
                    // Staff roles hang off the collected staff by StaffId.
                    StagingLayerDatabase.Delete<StaffRole>(s => staffIds.Contains(s.NonNull(g => g.StaffId)));
                }
            }

            // After the deletions, one FormGroup per distinct grade is imported with IsPending set
            // to the text "False". For example, form groups for grades 8, 8 and 9 give two
            // records.
            if (!formGroupsResult.Response.NonNull(g => g.FormGroup).IsNempty())
            {
                foreach (var formGroup in formGroupsResult.Response.NonNull(g => g.FormGroup).Map(fg => fg.Grade).Distinct())
                {
                    StagingLayerDatabase.Import(new[] { new FormGroup() { Grade = formGroup, IsPending = false.ToString() } }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                }
            }

            // Blocks are imported last, after the deletion cascade and the form-group pass.
            if (!blocksResult.Response.NonNull(g => g.Block).IsNempty())
            {
                foreach (var block in blocksResult.Response.NonNull(g => g.Block))
                {
                    StagingLayerDatabase.Import(new[] { block }, false, Database.ImportMode.Force, new() { ConvertReferences = true });
                }
            }
        }
        #endregion
    }
}
