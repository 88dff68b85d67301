/*
 * Downloads changed enrolment settings page by page and writes them into the local database during
 * a live sync, along with course, timetable, requirement, qualification and referee data.
 * Enrolment settings are merged row by row, and the current form's setting in Session is
 * refreshed. Every other kind is rebuilt wholesale through ReplaceTableData, which swaps out a
 * table in one save. Each step checks Session.IsSyncing and returns before saving once it is
 * cleared, so a stopped sync leaves that kind's table unchanged. Referee records look up the saved
 * references table, so student references have to be synced before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.ViewModels;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        #region Download enrolment settings

        /// <summary>
        /// Pulls every page of changed enrolment settings, only those changed since the last sync once the first
        /// sync has been applied. Empty when syncing is off or stops, or on any exception.
        /// </summary>
        private List<LiveEnrolmentSetting> DownloadEnrolmentSettingData()
        {
            // Checked before any request, so a sync that has already stopped makes no call; the
            // empty list then makes SyncEnrolmentSettingData return at once.
            if (!Session.IsSyncing)
            {
                return new List<LiveEnrolmentSetting>();
            }

            // Starts at one so the loop makes at least one request; each parsed page replaces it
            // with the server's TotalPages, which lets the loop run further.
            int totalPages = 1;
            List<LiveEnrolmentSetting> enrolmentSettings = new List<LiveEnrolmentSetting>();
            // This is the next page to request, counting from 1. It only moves on after a page is
            // parsed, so a failed page is requested again on the next pass and uses up one of the
            // passes.
            int page = 1;

            try
            {
                // The bound is read again on every pass, so raising totalPages inside the body
                // extends the loop. For example, if page 1 reports TotalPages 3, passes i = 1 and
                // 2 fetch pages 2 and 3.
                for (int i = 0; i < totalPages; i++)
                {
                    // Checked for every page, so stopping the sync mid-download drops the pages
                    // already fetched instead of returning them.
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveEnrolmentSetting>();
                    }

                    // Skips the request once page has passed totalPages, which happens when a
                    // later page reports fewer pages than an earlier one.
                    if (page <= totalPages)
                    {
                        // updated_after is null on the first sync, and also when no last-sync time
                        // is held, so the server sends every setting. After that, only settings
                        // changed since the stored time are requested.
                        var queryParams = new { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret, page = page, per_list = Session.LiveSyncEnrolmentSettingPaginationSize,
                            updated_after = _isInitialEnrolmentSettingSync ? null : _enrolmentSettingLastSyncAt?.ToString(Constants.LOCAL_DATE_TIME_FORMAT) };

                        // Task.Run moves the call onto the thread pool and .Result blocks this
                        // thread until it ends. An exception from the call arrives wrapped and is
                        // handled by the catch below; Item1 is the parsed response.
                        var liveEnrolmentSettings = Task.Run(() => ApiExtensions.Get<LiveEnrolmentSettings>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_ENROLMENT_SETTINGS, queryParams)).Result.Item1;
                        // A failed page is logged and the pass is used up without moving page on;
                        // see page above.
                        if (liveEnrolmentSettings == null)
                        {
                            Log.Event("Something went wrong with the API", LogLevel.Error);
                            continue;
                        }

                        if (liveEnrolmentSettings.UpdatedEnrolmentSettings == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.Error);
                            continue;
                        }

                        enrolmentSettings.AddRange(liveEnrolmentSettings.UpdatedEnrolmentSettings);
                        // The latest page's count replaces the earlier one, so the server can
                        // lengthen or shorten the loop on any page.
                        totalPages = liveEnrolmentSettings.TotalPages;
                        page++;
                    }
                }

                // This is true when failed pages used up the passes. For example, with TotalPages
                // 3 and page 2 failing once, the passes end after pages 1 and 2 with page = 3, so
                // the whole download is discarded rather than returned short.
                if (page <= totalPages)
                {
                    ErrorMessage = "Cannot download live enrolment setting data";
                    Log.Event(ErrorMessage, LogLevel.Error);
                    return new List<LiveEnrolmentSetting>();
                }
            }
            catch (Exception ex)
            {
                // Both an incomplete download and an exception leave the same ErrorMessage and an
                // empty list.
                ErrorMessage = "Cannot download live enrolment setting data";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
                return new List<LiveEnrolmentSetting>();
            }

            return enrolmentSettings;
        }

        #endregion

        #region Sync settings data

        /// <summary>
        /// Applies changed enrolment settings: one per application form, matched on its live-sync id or its form,
        /// then stores the sync marks and ends the initial sync of this kind.
        /// </summary>
        private void SyncEnrolmentSettingData(List<LiveEnrolmentSetting> updatedLiveEnrolmentSettings)
        {
            // An empty batch returns before the database is opened, so the sync marks are not
            // rewritten and the initial-sync flag keeps its value.
            if (updatedLiveEnrolmentSettings.IsEmpty() || !Session.IsSyncing)
            {
                return;
            }

            try
            {
                using (var dbContext = new DbContext())
                {
                    // All settings are loaded once and matched in memory for the whole batch.
                    var enrolmentSettings = dbContext.Set<EnrolmentSetting>().ToList();

                    foreach (var updatedLiveEnrolmentSetting in updatedLiveEnrolmentSettings)
                    {
                        // Returning here disposes the context without saving, so none of the
                        // settings handled so far are written.
                        if (!Session.IsSyncing)
                        {
                            return;
                        }

                        // Either id may match, so a local setting with no live-sync id yet is
                        // found by its form and then receives the live id. For example, a local
                        // row for form 7 with no live id meets an incoming setting with live id 12
                        // and form 7; it matches on the form and carries 12 after the update. The
                        // null checks stop two missing ids from counting as a match.
                        var enrolmentSetting = enrolmentSettings.FirstOrDefault(s =>
                            (s.LiveSyncEnrolmentSettingId != null && s.LiveSyncEnrolmentSettingId == updatedLiveEnrolmentSetting.LiveSyncEnrolmentSettingId) ||
                            (s.AdmissionsPlusApplicationFormId != null && s.AdmissionsPlusApplicationFormId == updatedLiveEnrolmentSetting.AdmissionsPlusApplicationFormId));
                        if (enrolmentSetting == null)
                        {
                            // CreatedAt is set only here; UpdateEnrolmentSettingData does not copy
                            // it, so an existing row keeps its creation time.
                            enrolmentSetting = new EnrolmentSetting { CreatedAt = updatedLiveEnrolmentSetting.CreatedAt };
                            // Also added to the in-memory list, so a later item in the same batch
                            // for the same form or live id updates this new row instead of
                            // creating a second one.
                            enrolmentSettings.Add(enrolmentSetting);
                            dbContext.Set<EnrolmentSetting>().Add(enrolmentSetting);
                        }

                        UpdateEnrolmentSettingData(enrolmentSetting, updatedLiveEnrolmentSetting);
                    }

                    // Only rows that already exist are written, as for the other kinds.
                    var appSettings = dbContext.Set<AppSetting>().ToList();
                    var appLastSyncSetting = appSettings.FirstOrDefault(s => s.Key == "App Enrolment Setting Last Sync At");
                    var webLastSyncSetting = appSettings.FirstOrDefault(s => s.Key == "Web Enrolment Setting Last Sync At");
                    // Each mark takes the time held in its own field, in the same format the
                    // download uses for updated_after; a null time stores a null value.
                    if (appLastSyncSetting != null)
                    {
                        appLastSyncSetting.Value = _appEnrolmentSettingLastSyncAt?.ToString(Constants.LOCAL_DATE_TIME_FORMAT);
                    }

                    if (webLastSyncSetting != null)
                    {
                        webLastSyncSetting.Value = _webEnrolmentSettingLastSyncAt?.ToString(Constants.LOCAL_DATE_TIME_FORMAT);
                    }

                    // This is the last check before saving; returning here discards both the
                    // settings and the marks.
                    if (!Session.IsSyncing)
                    {
                        return;
                    }

                    dbContext.SaveChanges();
                    // Cleared only after the save succeeds, so a run that stopped or failed
                    // earlier repeats the full download next time.
                    _isInitialEnrolmentSettingSync = false;

                    // The embargo and course rules read the current form's setting from Session.
                    if (Session.CurrentApplicationForm != null)
                    {
                        // Falls back to the setting already in Session when no synced row belongs
                        // to the current form, so a sync does not blank it.
                        Session.EnrolmentSetting = enrolmentSettings.FirstOrDefault(s => s.AdmissionsPlusApplicationFormId == Session.CurrentApplicationForm.AdmissionsPlusId) ?? Session.EnrolmentSetting;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; nothing is reported back to the caller.
                Log.Event("Cannot update live enrolment setting data back to the local database", ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Copies every synced field, both ids included, onto the local row. The list fields pass
        /// through CleanList before they are stored, and CreatedAt is left as it was.
        /// </summary>
        private static void UpdateEnrolmentSettingData(EnrolmentSetting enrolmentSetting, LiveEnrolmentSetting live)
        {
            enrolmentSetting.LiveSyncEnrolmentSettingId = live.LiveSyncEnrolmentSettingId;
            enrolmentSetting.AdmissionsPlusApplicationFormId = live.AdmissionsPlusApplicationFormId;
            enrolmentSetting.InternalRestrictApplyByEntryRequirementByTeacher = live.InternalRestrictApplyByEntryRequirementByTeacher;
            enrolmentSetting.ExternalRestrictApplyByEntryRequirementByTeacher = live.ExternalRestrictApplyByEntryRequirementByTeacher;
            enrolmentSetting.IsSubjectClashPrevented = live.IsSubjectClashPrevented;
            enrolmentSetting.CapOnApplicantsToEnrolPerSubject = live.CapOnApplicantsToEnrolPerSubject;
            enrolmentSetting.ReserveCoursePopupMessage = live.ReserveCoursePopupMessage;
            enrolmentSetting.MaximumLearningHours = live.MaximumLearningHours;
            enrolmentSetting.MinimumLearningHours = live.MinimumLearningHours;
            enrolmentSetting.MaximumRequiredCourses = live.MaximumRequiredCourses;
            enrolmentSetting.MinimumRequiredCourses = live.MinimumRequiredCourses;
            enrolmentSetting.IsFormGroupRequired = live.IsFormGroupRequired;
            enrolmentSetting.MinimumSelectionCourseIds = live.MinimumSelectionCourseIds.CleanList();
            enrolmentSetting.CalculatedApsCategories = live.CalculatedApsCategories.CleanList();
            enrolmentSetting.IsEnableCapOnApplicantsPerSubject = live.IsEnableCapOnApplicantsPerSubject;
            enrolmentSetting.CalculateApsBasedOnAllGrade = live.CalculateApsBasedOnAllGrade;
            enrolmentSetting.NumberOfCalculatedGrades = live.NumberOfCalculatedGrades;
            enrolmentSetting.OverwriteStudentGradesWithTheRefereesGrades = live.OverwriteStudentGradesWithTheRefereesGrades;
            enrolmentSetting.IsEnabledOfferListing = live.IsEnabledOfferListing;
            enrolmentSetting.MinimumAverageApsScoreRequired = live.MinimumAverageApsScoreRequired;
            enrolmentSetting.MinimumTotalApsScoreRequired = live.MinimumTotalApsScoreRequired;
            enrolmentSetting.IsEnabledReserveList = live.IsEnabledReserveList;
            enrolmentSetting.MaximumRequiredReserveCourses = live.MaximumRequiredReserveCourses;
            enrolmentSetting.MinimumRequiredReserveCourses = live.MinimumRequiredReserveCourses;
            enrolmentSetting.RequiredNumberOfCourses = live.RequiredNumberOfCourses;
            enrolmentSetting.InternalPreventClashingOfReserveAndMainCourses = live.InternalPreventClashingOfReserveAndMainCourses;
            enrolmentSetting.ExternalPreventClashingOfReserveAndMainCourses = live.ExternalPreventClashingOfReserveAndMainCourses;
            enrolmentSetting.EmbargoStartTime = live.EmbargoStartTime;
            enrolmentSetting.EmbargoEndTime = live.EmbargoEndTime;
            enrolmentSetting.FlaggedSpecificRequirementIds = live.FlaggedSpecificRequirementIds.CleanList();
            enrolmentSetting.EmbargoStaffType = live.EmbargoStaffType;
            enrolmentSetting.EmbargoStaffIds = live.EmbargoStaffIds.CleanList();
            enrolmentSetting.UpdatedAt = live.UpdatedAt;
        }

        /// <summary>
        /// Form groups of the application forms; the whole table is replaced.
        /// </summary>
        private void SyncFormGroupData(List<LiveFormGroup> updatedLiveFormGroups)
        {
            // An empty download returns before ReplaceTableData, so the table keeps its rows
            // instead of being emptied. Each Sync...Data method below works the same way.
            if (updatedLiveFormGroups.IsEmpty() || !Session.IsSyncing) return;
            // Rows are rebuilt from the download alone, so any change made locally to a form group
            // is replaced on each sync.
            ReplaceTableData(_ => updatedLiveFormGroups.Select(fg => new FormGroup
            {
                AdmissionsPlusId = fg.AdmissionsPlusFormGroupId,
                AdmissionsPlusApplicationFormId = fg.AdmissionsPlusApplicationFormId,
                Name = fg.Name,
                TeacherFirstName = fg.TeacherFirstName,
                TeacherLastName = fg.TeacherLastName,
                TeacherEmail = fg.TeacherEmail,
                YearGroup = fg.YearGroup,
                Capacity = fg.Capacity,
                Description = fg.Description,
                Position = fg.Position
            }), "form group");
        }

        #endregion

        #region Sync course data

        /// <summary>
        /// Classes of the courses; the whole table is replaced.
        /// </summary>
        private void SyncClassData(List<LiveClass> updatedLiveClasses)
        {
            if (updatedLiveClasses.IsEmpty() || !Session.IsSyncing) return;
            // A class points to its course only by AdmissionsPlusCourseId, so building the rows
            // needs no lookup of local courses.
            ReplaceTableData(_ => updatedLiveClasses.Select(c => new Class
            {
                AdmissionsPlusId = c.AdmissionsPlusClassId,
                AdmissionsPlusCourseId = c.AdmissionsPlusCourseId,
                Name = c.Name,
                Code = c.Code,
                MaximumEnrollmentsPerTeacher = c.MaximumEnrollmentsPerTeacher,
                MaximumApplicantsPerClass = c.MaximumApplicantsPerClass,
                MinimumStudentsForClass = c.MinimumStudentsForClass,
                ColorCode = c.ColorCode
            }), "class");
        }

        /// <summary>
        /// Timetable blocks of the application forms; the whole table is replaced.
        /// </summary>
        private void SyncBlockData(List<LiveBlock> updatedLiveBlocks)
        {
            if (updatedLiveBlocks.IsEmpty() || !Session.IsSyncing) return;
            ReplaceTableData(_ => updatedLiveBlocks.Select(b => new Block
            {
                AdmissionsPlusId = b.AdmissionsPlusBlockId,
                AdmissionsPlusApplicationFormId = b.AdmissionsPlusApplicationFormId,
                Name = b.Name,
                Position = b.Position
            }), "block");
        }

        /// <summary>
        /// Which class runs in which block; the whole table is replaced.
        /// </summary>
        private void SyncClassBlockData(List<LiveClassBlock> updatedLiveClassBlocks)
        {
            if (updatedLiveClassBlocks.IsEmpty() || !Session.IsSyncing) return;
            // Class blocks hold only the Admissions+ ids of their block and class, so they need no
            // local lookup when those tables are rebuilt.
            ReplaceTableData(_ => updatedLiveClassBlocks.Select(cb => new ClassBlock
            {
                AdmissionsPlusId = cb.AdmissionsPlusClassBlockId,
                AdmissionsPlusBlockId = cb.AdmissionsPlusBlockId,
                AdmissionsPlusClassId = cb.AdmissionsPlusClassId
            }), "class block");
        }

        /// <summary>
        /// The courses each course depends on; the whole table is replaced.
        /// </summary>
        private void SyncDependentCourseData(List<LiveDependentCourse> updatedLiveDependentCourses)
        {
            if (updatedLiveDependentCourses.IsEmpty() || !Session.IsSyncing) return;
            // DependentCourseIds passes through CleanList, as the list fields of the enrolment
            // settings do.
            ReplaceTableData(_ => updatedLiveDependentCourses.Select(dc => new DependentCourse
            {
                AdmissionsPlusId = dc.AdmissionsPlusDependentCourseId,
                AdmissionsPlusCourseId = dc.AdmissionsPlusCourseId,
                DependentCourseIds = dc.DependentCourseIds.CleanList()
            }), "dependent course");
        }

        #endregion

        #region Sync requirement data

        /// <summary>
        /// Specific requirements; the whole table is replaced.
        /// </summary>
        private void SyncSpecificRequirementData(List<LiveSpecificRequirement> updatedLiveSpecificRequirements)
        {
            if (updatedLiveSpecificRequirements.IsEmpty() || !Session.IsSyncing) return;
            ReplaceTableData(_ => updatedLiveSpecificRequirements.Select(sr => new SpecificRequirement
            {
                AdmissionsPlusId = sr.AdmissionsPlusSpecificRequirementId,
                Name = sr.Name,
                Category = sr.Category
            }), "specific requirement");
        }

        /// <summary>
        /// Groups of specific requirements; the whole table is replaced.
        /// </summary>
        private void SyncSpecificRequirementGroupData(List<LiveSpecificRequirementGroup> updatedLiveSpecificRequirementGroups)
        {
            if (updatedLiveSpecificRequirementGroups.IsEmpty() || !Session.IsSyncing) return;
            ReplaceTableData(_ => updatedLiveSpecificRequirementGroups.Select(srg => new SpecificRequirementGroup
            {
                AdmissionsPlusId = srg.AdmissionsPlusSpecificRequirementGroupId,
                AdmissionsPlusSpecificRequirementId = srg.AdmissionsPlusSpecificRequirementId
            }), "specific requirement group");
        }

        /// <summary>
        /// Qualifications and their grades; the whole table is replaced.
        /// </summary>
        private void SyncQualificationData(List<LiveQualification> updatedLiveQualifications)
        {
            if (updatedLiveQualifications.IsEmpty() || !Session.IsSyncing) return;
            // GradeOptions passes through CleanList before it is stored.
            ReplaceTableData(_ => updatedLiveQualifications.Select(q => new Qualification
            {
                AdmissionsPlusId = q.AdmissionsPlusQualificationId,
                Title = q.Title,
                Type = q.Type,
                Level = q.Level,
                AwardCount = q.AwardCount,
                Grade = q.Grade,
                GradeOptions = q.GradeOptions.CleanList(),
                IsInUsed = q.IsInUsed,
                QualificationLevel = q.QualificationLevel,
                QualificationTitle = q.QualificationTitle
            }), "qualification");
        }

        /// <summary>
        /// Grade conversions; the whole table is replaced.
        /// </summary>
        private void SyncConversionGradeData(List<LiveConversionGrade> updatedLiveConversionGrades)
        {
            if (updatedLiveConversionGrades.IsEmpty() || !Session.IsSyncing) return;
            ReplaceTableData(_ => updatedLiveConversionGrades.Select(cg => new ConversionGrade
            {
                AdmissionsPlusId = cg.AdmissionsPlusConversionGradeId,
                OriginGrade = cg.OriginGrade,
                ConvertedGradeFirst = cg.ConvertedGradeFirst,
                ConvertedGradeSecond = cg.ConvertedGradeSecond
            }), "conversion grade");
        }

        #endregion

        #region Sync reference data

        /// <summary>
        /// Students' referees, linked to the local student by its Admissions+ or live-sync id; a referee of a
        /// student not held locally is left out. The whole table is replaced.
        /// </summary>
        private void SyncStudentReferenceData(List<LiveStudentReference> updatedLiveStudentReferences)
        {
            if (updatedLiveStudentReferences.IsEmpty() || !Session.IsSyncing) return;
            ReplaceTableData(dbContext =>
            {
                // Students are read through the same context before the old references are staged
                // for removal, then matched in memory.
                var students = dbContext.Set<Student>().ToList();
                // Each reference is paired with its local student by either id, and the null
                // checks stop missing ids from matching. Unmatched references are dropped by the
                // Where, and StudentId takes the student's local AppId. For example, a reference
                // for student 40 is absent until a local student with that id exists and a later
                // sync runs.
                return updatedLiveStudentReferences
                    .Select(r => (Live: r, Student: students.FirstOrDefault(s =>
                        (s.AdmissionsPlusId != null && s.AdmissionsPlusId == r.AdmissionsPlusStudentId) ||
                        (s.LiveSyncStudentId != null && s.LiveSyncStudentId == r.LiveSyncStudentId))))
                    .Where(r => r.Student != null)
                    .Select(r => new StudentReference
                    {
                        AdmissionsPlusId = r.Live.AdmissionsPlusStudentReferenceId,
                        StudentId = r.Student.AppId,
                        LiveSyncStudentId = r.Live.LiveSyncStudentId,
                        AdmissionsPlusStudentId = r.Live.AdmissionsPlusStudentId,
                        FirstName = r.Live.FirstName,
                        LastName = r.Live.LastName,
                        Email = r.Live.Email,
                        RefereeRelationship = r.Live.RefereeRelationship,
                        Telephone = r.Live.Telephone,
                        CreatedAt = r.Live.CreatedAt,
                        UpdatedAt = r.Live.UpdatedAt
                    });
            }, "student reference");
        }

        /// <summary>
        /// What the referees sent, linked to the student of its reference (applied just before); a record whose
        /// reference is not held locally is left out. The whole table is replaced.
        /// </summary>
        private void SyncStudentReferenceRecordData(List<LiveStudentReferenceRecord> updatedLiveStudentReferenceRecords)
        {
            if (updatedLiveStudentReferenceRecords.IsEmpty() || !Session.IsSyncing) return;
            ReplaceTableData(dbContext =>
            {
                // References are read as last saved, so SyncStudentReferenceData has to save
                // first. If it was skipped or stopped, the records are matched against the older
                // references.
                var references = dbContext.Set<StudentReference>().ToList();
                // Records match on the reference's AdmissionsPlusId only, and StudentId is copied
                // from the matched reference, so each record follows the local student of its
                // reference.
                return updatedLiveStudentReferenceRecords
                    .Select(r => (Live: r, Reference: references.FirstOrDefault(sr => sr.AdmissionsPlusId != null && sr.AdmissionsPlusId == r.AdmissionsPlusReferenceId)))
                    .Where(r => r.Reference != null)
                    .Select(r => new StudentReferenceRecord
                    {
                        AdmissionsPlusId = r.Live.AdmissionsPlusStudentReferenceRecordId,
                        StudentId = r.Reference.StudentId,
                        AdmissionsPlusReferenceId = r.Live.AdmissionsPlusReferenceId,
                        Name = r.Live.Name,
                        Position = r.Live.Position,
                        School = r.Live.School,
                        Strength = r.Live.Strength,
                        Weakness = r.Live.Weakness,
                        SpecialNeed = r.Live.SpecialNeed,
                        RefereeRelationship = r.Live.RefereeRelationship,
                        FirstName = r.Live.FirstName,
                        LastName = r.Live.LastName,
                        PreferredEmail = r.Live.PreferredEmail,
                        PreferredTelephone = r.Live.PreferredTelephone,
                        IsStudentSuitable = r.Live.IsStudentSuitable,
                        IsCompleted = r.Live.IsCompleted,
                        IsGradesConfirmed = r.Live.IsGradesConfirmed,
                        Token = r.Live.Token,
                        ReasonWhyNotSuitable = r.Live.ReasonWhyNotSuitable,
                        SchoolOther = r.Live.SchoolOther,
                        SchoolOutsideUk = r.Live.SchoolOutsideUk,
                        AttachedReference = r.Live.AttachedReference,
                        CompletedAt = r.Live.CompletedAt,
                        IsSchoolPrivacyPolicyAgreed = r.Live.IsSchoolPrivacyPolicyAgreed,
                        IsRegisterTermPrivacy = r.Live.IsRegisterTermPrivacy,
                        SubmittedAt = r.Live.SubmittedAt,
                        IsCurrentlyAtSchoolOrNursery = r.Live.IsCurrentlyAtSchoolOrNursery,
                        AttachedReferenceUploadedAt = r.Live.AttachedReferenceUploadedAt,
                        CreatedAt = r.Live.CreatedAt,
                        UpdatedAt = r.Live.UpdatedAt
                    });
            }, "student reference record");
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Replaces every local row of <typeparamref name="T"/> with the rows built from a whole download, in one
        /// save; when syncing stops or anything fails, the table keeps its rows.
        /// </summary>
        private static void ReplaceTableData<T>(Func<DbContext, IEnumerable<T>> buildRows, string dataName) where T : class
        {
            // Builds the rows, stages removal of every old row and the addition of every new one,
            // then saves them together.
            try
            {
                using (var dbContext = new DbContext())
                {
                    // ToList runs the deferred projection here, once. Its lookups through
                    // dbContext therefore happen before the old rows are staged for removal, and
                    // AddRange receives a fixed list.
                    var rows = buildRows(dbContext).ToList();
                    // The whole table is read so that every old row can be staged for removal.
                    dbContext.Set<T>().RemoveRange(dbContext.Set<T>().ToList());
                    dbContext.Set<T>().AddRange(rows);

                    // Returning here disposes the context with nothing saved, so the old rows
                    // stay.
                    if (!Session.IsSyncing)
                    {
                        return;
                    }

                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // The exception does not leave this method; only the data name tells the log which
                // kind failed.
                Log.Event($"Cannot update live {dataName} data back to the local database", ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Takes a student off the on-screen lists (matched by its local id), for one deleted on the server or
        /// moved to another application form.
        /// </summary>
        private void DeleteStudent(Student student)
        {
            try
            {
                // Invoke waits until the lists have been changed before this method returns.
                InvokeOnUiThread(() =>
                {
                    // A student can appear in more than one of these lists, so each list is
                    // checked; the ?. below skips a list that is null.
                    foreach (var students in new[] { AllStudents, PendingStudents, DetailsToBeCheckedStudents, ReadyToEnrolStudents, EnrolledStudents, EnrolmentWaitingStudents, EnrolmentDeclinedStudents })
                    {
                        // Matching by AppId finds the student on screen even when the instance
                        // passed in is a different object for the same student.
                        var existingStudent = students?.FirstOrDefault(s => s.AppId == student.AppId);
                        if (existingStudent != null)
                        {
                            students.Remove(existingStudent);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot remove student {student.FullName} from the lists", ex, LogLevel.Error);
            }
        }

        // The bound lists belong to the UI thread. Kept in its own method (as is the one below) so that a sync
        // without WPF (the tests) fails only here, where its caller catches it, and still saves its data.
        private static void InvokeOnUiThread(Action action)
        {
            // Dispatcher.Invoke runs the action synchronously on the dispatcher's thread and
            // rethrows any exception from it here.
            Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Gives the main window's view model the application forms held by this view model;
        /// App.MainWindow has to exist by the time this runs.
        /// </summary>
        private void UpdateMainViewModelApplicationForms()
        {
            App.MainWindow.MainViewModel.ApplicationForms = _applicationForms;
        }

        #endregion
    }
}
