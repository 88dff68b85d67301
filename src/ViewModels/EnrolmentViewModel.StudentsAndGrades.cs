/*
 * Downloads student and grade-result records from the live sync API one page at a time, writes
 * student changes into the local database and then mirrors them into the on-screen student lists,
 * and drops repeated grade results. DownloadStudentData returns the list that SyncStudentData
 * takes, and RemoveDuplicateGradeResults takes a list of the type DownloadGradeData returns.
 * Session.IsSyncing is checked again and again, so clearing it stops work at the next check and
 * nothing further is saved or shown. _isInitialStudentSync and _isInitialGradeSync choose between
 * a full download and one limited by the last-sync time, and ErrorMessage is set whenever a
 * download gives up.
 */
using AdmissionsPlus.Helpers;
using static AdmissionsPlus.Helpers.Enums;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using static Common.Shared.SharedEnums;
using Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Path = System.IO.Path;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Returns every student page from the live sync API, or an empty list if syncing stops, a
        /// page cannot be fetched within the allowed passes, or any call throws; partial downloads
        /// are never returned.
        /// </summary>
        private List<LiveStudent> DownloadStudentData()
        {
            if (!Session.IsSyncing)
            {
                return new();
            }

            // Starts at 1 so the loop makes at least one pass; the real page count only arrives
            // with the first response.
            var totalPages = 1;
            var liveStudents = new List<LiveStudent>();
            var newStudents = new List<LiveStudent>();

            var curPage = 1;

            try
            {
                // `page` only bounds the number of passes, while curPage is the page actually
                // requested. A pass that gets no usable result still uses up one pass but leaves
                // curPage unchanged, so the same page is asked for again on the next pass. With
                // totalPages = 3 and page 2 failing once, pages 1, 2 and 2 are requested, page 3
                // is never reached and an empty list is returned.
                for (var page = 0; page < totalPages; page++)
                {
                    if (!Session.IsSyncing)
                    {
                        return new();
                    }

                    if (curPage > totalPages)
                    {
                        continue;
                    }

                    // On the first sync updated_after is null, so the whole list is requested;
                    // afterwards _studentLastSyncAt is formatted as it stands, with a literal Z
                    // appended and no time-zone conversion here.
                    var queryParams = new
                    {
                        api_key = Session.LiveSyncApiKey,
                        api_secret = Session.LiveSyncApiSecret,
                        page = curPage,
                        per_list = Session.LiveSyncStudentPaginationSize,
                        updated_after = _isInitialStudentSync ? null : _studentLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'")
                    };

                    // Blocks until the request completes and keeps only Item1 of the returned
                    // tuple; an exception thrown inside the task reaches the outer catch, which
                    // turns it into an empty result.
                    var result = Task.Run(() => ApiExtensions.Get<LiveStudents>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_STUDENTS, queryParams)).Result.Item1;
                    // A null response and an unparsed student list both use up a pass without
                    // advancing curPage, so they are logged and the same page is retried.
                    if (result == null)
                    {
                        Log.Event("Something went wrong with the API", logLevel: LogLevel.Error);
                        continue;
                    }

                    if (result.UpdatedStudents == null)
                    {
                        Log.Event("Something went wrong with the API - The system can not parse the data", logLevel: LogLevel.Error);
                        continue;
                    }

                    newStudents = newStudents
                        .Concat(result.UpdatedStudents.ToList())
                        .ToList();

                    // The bound is replaced by each response, so the loop follows the server's
                    // latest count: if page 1 reports 4 pages, up to four passes are made.
                    totalPages = result.TotalPages;
                    curPage++;
                }

                // True only when passes ran out before the last page was read; the pages already
                // gathered are thrown away rather than returned incomplete.
                if (curPage <= totalPages)
                {
                    ErrorMessage = "Cannot download live student data";
                    Log.Event(ErrorMessage, logLevel: LogLevel.Error);
                    return new();
                }

                liveStudents.AddRange(newStudents);
            }
            catch (Exception e)
            {
                ErrorMessage = "Cannot download live student data";
                Log.Event(ErrorMessage, e, LogLevel.Error);

                return new();
            }

            return liveStudents;
        }

        /// <summary>
        /// Merges downloaded students into the database within one context, then updates the bound
        /// lists on the UI thread; an early return on IsSyncing leaves both the database and the
        /// lists untouched for this batch.
        /// </summary>
        private void SyncStudentData(List<LiveStudent> updatedLiveStudents)
        {
            if (updatedLiveStudents.IsEmpty() || !Session.IsSyncing)
            {
                return;
            }

            // Holds AdmissionsPlusStudentIds already handled in this batch, so only the first
            // record for an ID is used.
            var syncedStudentIds = new List<string>();
            var newStudents = new List<Student>();
            var updatedStudents = new List<Student>();

            try
            {
                using (var context = new DbContext())
                {
                    // Loads every stored student once so matching below runs in memory instead of
                    // one query per record.
                    var students = context.Set<Student>().ToList();

                    foreach (var updatedLiveStudent in updatedLiveStudents)
                    {
                        try
                        {
                            if (!Session.IsSyncing)
                            {
                                return;
                            }

                            if (updatedLiveStudent.LiveSyncStudentId == null)
                            {
                                continue;
                            }

                            // Blank IDs are still added to the list below but never matched here,
                            // so records without an AdmissionsPlusStudentId are never treated as
                            // duplicates.
                            if (!updatedLiveStudent.AdmissionsPlusStudentId.IsNullOrWhiteSpace() && syncedStudentIds.Contains(updatedLiveStudent.AdmissionsPlusStudentId))
                            {
                                continue;
                            }

                            syncedStudentIds.Add(updatedLiveStudent.AdmissionsPlusStudentId);

                            // A record is skipped when every loaded form has a non-null
                            // AdmissionsPlusId differing from its form ID; it is kept if any form
                            // matches or any form ID is null, and with no forms loaded All returns
                            // true, so every record is skipped.
                            if (_applicationForms.All(af => af.AdmissionsPlusId != null && af.AdmissionsPlusId != updatedLiveStudent.AdmissionsPlusApplicationFormId))
                            {
                                continue;
                            }

                            // Matches on either ID, and the null checks stop two records that both
                            // lack an ID from matching each other.
                            var student = students.FirstOrDefault(s =>
                                s.LiveSyncStudentId != null && s.LiveSyncStudentId == updatedLiveStudent.LiveSyncStudentId ||
                                s.AdmissionsPlusId != null && s.AdmissionsPlusId == updatedLiveStudent.AdmissionsPlusStudentId);

                            if (student == null)
                            {
                                if (updatedLiveStudent.LiveSyncStudentId != null)
                                {
                                    // Looks again in the database by LiveSyncStudentId; a row
                                    // found this way is neither added nor updated.
                                    student = context.Set<Student>().FirstOrDefault(s => s.LiveSyncStudentId == updatedLiveStudent.LiveSyncStudentId);
                                    if (student != null)
                                    {
                                        continue;
                                    }
                                }

                                // A blank or "0" form group becomes null, a null Internal becomes
                                // false, and NeedRecalculateData is set so derived data is worked
                                // out again later.
                                var newStudent = new Student
                                {
                                    LiveSyncStudentId = updatedLiveStudent.LiveSyncStudentId,
                                    AdmissionsPlusId = updatedLiveStudent.AdmissionsPlusStudentId,
                                    AdmissionsPlusFormGroupId = !updatedLiveStudent.FormGroupId.IsNullOrWhiteSpace() && updatedLiveStudent.FormGroupId != "0" ? updatedLiveStudent.FormGroupId : null,
                                    AdmissionsPlusApplicationFormId = updatedLiveStudent.AdmissionsPlusApplicationFormId,
                                    EnrollmentStatus = updatedLiveStudent.EnrollmentStatus,
                                    ApplicationStatus = updatedLiveStudent.ApplicationStatus,
                                    ProofOfGrades = updatedLiveStudent.ProofOfGrades.CleanList(),
                                    GeneralNotes = updatedLiveStudent.GeneralNotes,
                                    LegalForename = updatedLiveStudent.LegalForename,
                                    Internal = updatedLiveStudent.Internal == true,
                                    LegalSurname = updatedLiveStudent.LegalSurname,
                                    PreferredForename = updatedLiveStudent.PreferredForename,
                                    PreferredSurname = updatedLiveStudent.PreferredSurname,
                                    Birthday = updatedLiveStudent.Birthday,
                                    Gender = updatedLiveStudent.Gender,
                                    CurrentSchoolName = updatedLiveStudent.CurrentSchoolName,
                                    Email = updatedLiveStudent.Email,
                                    EnrolledByTeacher = updatedLiveStudent.EnrolledByTeacher,
                                    UpdatedByTeacher = updatedLiveStudent.UpdatedByTeacher,
                                    IsUpdatedByWeb = updatedLiveStudent.IsUpdatedByWeb,
                                    NeedRecalculateData = true,
                                    CreatedAt = updatedLiveStudent.CreatedAt,
                                    UpdatedAt = updatedLiveStudent.UpdatedAt
                                };

                                newStudents.Add(newStudent);
                                continue;
                            }
                            
                            // The student came from this context, so its changes go out with the
                            // SaveChanges call below; it is also kept for the UI pass.
                            UpdateStudentData(student, updatedLiveStudent);
                            updatedStudents.Add(student);
                        }
                        catch (Exception e)
                        {
                            // A failure on one record is logged and the loop moves on; its ID
                            // stays in syncedStudentIds, so a later duplicate is still skipped.
                            Log.Event($"Cannot sync live student {updatedLiveStudent.FullName} (Live Student Id: {updatedLiveStudent.LiveSyncStudentId})", e, LogLevel.Error);
                        }
                    }

                    if (newStudents.IsNotEmpty())
                    {
                        context.Set<Student>().AddRange(newStudents);
                    }

                    // Both last-sync settings are updated only if their rows exist; none is
                    // created, and a null field stores a null value.
                    var lastSyncSettings = context.Set<AppSetting>().ToList();
                    var appStudentLastSyncAtSetting1 = lastSyncSettings.FirstOrDefault(s => s.Key == "App Student Last Sync At");
                    var webStudentLastSyncAtSetting1 = lastSyncSettings.FirstOrDefault(s => s.Key == "Web Student Last Sync At");

                    if (appStudentLastSyncAtSetting1 != null)
                    {
                        appStudentLastSyncAtSetting1.Value = _appStudentLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }

                    if (webStudentLastSyncAtSetting1 != null)
                    {
                        webStudentLastSyncAtSetting1.Value = _webStudentLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }

                    // Stopping here discards the new and updated rows and also skips the UI step,
                    // because return leaves the whole method.
                    if (!Session.IsSyncing)
                    {
                        return;
                    }

                    context.SaveChanges();

                    // From now on DownloadStudentData sends updated_after instead of asking for
                    // every student.
                    _isInitialStudentSync = false;
                }
            }
            catch (Exception e)
            {
                // The UI step below still runs after a database failure, using the lists built
                // before the error.
                Log.Event("Cannot update live student data back to the local database", e, LogLevel.Error);
            }

            try
            {
                // The bound collections are changed on the UI thread; a return inside this lambda
                // ends only the UI update.
                InvokeOnUiThread(() =>
                {
                    foreach (var newStudent in newStudents)
                    {
                        if (!Session.IsSyncing)
                        {
                            return;
                        }

                        // Only students of the form currently shown are added; others are saved
                        // but not listed.
                        if (newStudent.AdmissionsPlusApplicationFormId != Session.CurrentApplicationForm?.AdmissionsPlusId)
                        {
                            continue;
                        }

                        // Each list gets its own clone at index 0, so new students appear first
                        // and no two lists share one object; a status matching none of the checks
                        // below leaves the student only in AllStudents.
                        AllStudents.Insert(0, newStudent.Clone());

                        if (EnrolmentStatus.Pending.IsSameStatus(newStudent.EnrollmentStatus))
                        {
                            PendingStudents.Insert(0, newStudent.Clone());
                            continue;
                        }

                        if (EnrolmentStatus.DetailsToBeChecked.IsSameStatus(newStudent.EnrollmentStatus))
                        {
                            DetailsToBeCheckedStudents.Insert(0, newStudent.Clone());
                            continue;
                        }

                        if (EnrolmentStatus.ReadyToEnrol.IsSameStatus(newStudent.EnrollmentStatus))
                        {
                            ReadyToEnrolStudents.Insert(0, newStudent.Clone());
                            continue;
                        }

                        if (EnrolmentStatus.Enrolled.IsSameStatus(newStudent.EnrollmentStatus))
                        {
                            EnrolledStudents.Insert(0, newStudent.Clone());
                            continue;
                        }

                        if (EnrolmentStatus.EnrolmentWaiting.IsSameStatus(newStudent.EnrollmentStatus))
                        {
                            EnrolmentWaitingStudents.Insert(0, newStudent.Clone());
                            continue;
                        }

                        if (EnrolmentStatus.EnrolmentDeclined.IsSameStatus(newStudent.EnrollmentStatus))
                        {
                            EnrolmentDeclinedStudents.Insert(0, newStudent.Clone());
                        }
                    }

                    foreach (var updatedStudent in updatedStudents)
                    {
                        if (!Session.IsSyncing)
                        {
                            return;
                        }

                        // Every updated student is offered to all six status lists and to
                        // AllStudents, each paired with the status it holds.
                        UpdateExistingStudent(updatedStudent, PendingStudents, EnrolmentStatus.Pending);
                        UpdateExistingStudent(updatedStudent, DetailsToBeCheckedStudents, EnrolmentStatus.DetailsToBeChecked);
                        UpdateExistingStudent(updatedStudent, ReadyToEnrolStudents, EnrolmentStatus.ReadyToEnrol);
                        UpdateExistingStudent(updatedStudent, EnrolledStudents, EnrolmentStatus.Enrolled);
                        UpdateExistingStudent(updatedStudent, EnrolmentWaitingStudents, EnrolmentStatus.EnrolmentWaiting);
                        UpdateExistingStudent(updatedStudent, EnrolmentDeclinedStudents, EnrolmentStatus.EnrolmentDeclined);
                        UpdateExistingStudent(updatedStudent, AllStudents, EnrolmentStatus.All);
                    }
                });
            }
            catch (Exception e)
            {
                Log.Event("Cannot update live sync student data to the UI", e, LogLevel.Error);
            }
        }

        /// <summary>
        /// Follows the same paging, retry and all-or-nothing rules as DownloadStudentData, but for
        /// grade results, with its own page size and last-sync state.
        /// </summary>
        private List<LiveGradeResult> DownloadGradeData()
        {
            if (!Session.IsSyncing)
            {
                return new();
            }

            var totalPages = 1;
            var liveGradeResults = new List<LiveGradeResult>();
            var newGradeResults = new List<LiveGradeResult>();

            var curPage = 1;

            try
            {
                for (var page = 0; page < totalPages; page++)
                {
                    if (!Session.IsSyncing)
                    {
                        return new();
                    }

                    if (curPage > totalPages)
                    {
                        continue;
                    }

                    // updated_after is null while _isInitialGradeSync is true; otherwise
                    // _gradeLastSyncAt is formatted with a literal Z.
                    var queryParams = new
                    {
                        api_key = Session.LiveSyncApiKey,
                        api_secret = Session.LiveSyncApiSecret,
                        page = curPage,
                        per_list = Session.LiveSyncGradePaginationSize,
                        updated_after = _isInitialGradeSync ? null : _gradeLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'")
                    };

                    var result = Task.Run(() => ApiExtensions.Get<LiveGradeResults>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_GRADE_RESULTS, queryParams)).Result.Item1;
                    if (result == null)
                    {
                        Log.Event("Something went wrong with the API", logLevel: LogLevel.Error);
                        continue;
                    }

                    if (result.UpdatedGradeResults == null)
                    {
                        Log.Event("Something went wrong with the API - The system can not parse the data", logLevel: LogLevel.Error);
                        continue;
                    }

                    newGradeResults = newGradeResults
                        .Concat(result.UpdatedGradeResults.ToList())
                        .ToList();

                    totalPages = result.TotalPages;
                    curPage++;
                }

                // Any page not read within the passes makes the whole grade download count as
                // failed.
                if (curPage <= totalPages)
                {
                    ErrorMessage = "Cannot download live grade data";
                    Log.Event(ErrorMessage, logLevel: LogLevel.Error);
                    return new();
                }

                liveGradeResults.AddRange(newGradeResults);
            }
            catch (Exception e)
            {
                ErrorMessage = "Cannot download live grade data";
                Log.Event(ErrorMessage, e, LogLevel.Error);

                return new();
            }

            return liveGradeResults;
        }

        /// <summary>
        /// Keeps the first grade result for each AdmissionsPlusGradeResultId after sorting, and
        /// keeps every result whose ID is null or empty.
        /// </summary>
        private List<LiveGradeResult> RemoveDuplicateGradeResults(List<LiveGradeResult> results)
        {
            // some optional records don't have liveSyncStudentId, make sure they are moved to the bottom of the list
            results = results.OrderByDescending(r => !string.IsNullOrEmpty(r.LiveSyncStudentId)).ToList();

            // Sorting on a bool puts true first, and OrderByDescending keeps the input order
            // inside each group, so for one grade ID a record with a student ID wins; for [A: g1,
            // no student; B: g1, student; C: no ID] the result is [B, C].
            var uniqueIds = new List<string>();
            var filteredResults = new List<LiveGradeResult>();

            foreach (var result in results)
            {
                var id = result.AdmissionsPlusGradeResultId;
                // Results without a grade ID cannot be compared, so each one is passed through.
                if (string.IsNullOrEmpty(id))
                {
                    filteredResults.Add(result);
                    continue;
                }
                
                // uniqueIds only grows, so the second and any later result with the same ID is
                // dropped.
                if (!uniqueIds.Contains(id))
                {
                    uniqueIds.Add(id);
                    filteredResults.Add(result);
                }
            }

            return filteredResults;
        }
    }
}
