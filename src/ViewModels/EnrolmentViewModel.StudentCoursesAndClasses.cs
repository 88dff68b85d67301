/*
 * Brings the local database in line with live-sync data: two sync methods replace each matched
 * student's course or class links with the rows received, and two download methods page through
 * the live-sync API for changed class links and documents. Every method checks Session.IsSyncing
 * between steps, so a stopped sync returns early. Downloads return an empty list rather than a
 * partial one, and sync methods write nothing unless they reach SaveChanges. The initial-sync
 * flags decide whether a download asks for all rows or only rows changed after a stored time, and
 * the sync methods save the app and web timestamps with their changes.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using AdmissionsPlus.Views.Pages;
using Common;
using Common.Extensions;
using Common.Models;
using Common.Shared;
using Common.ViewModels;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        #region Private methods

        // ========================================
        // STUDENT COURSE LIVE SYNC METHODS
        // ========================================

        /// <summary>
        /// Sync student course data to local database
        /// </summary>
        /// <param name="updatedLiveStudentCourses">List of updated student course data from the API</param>
        private void SyncStudentCourseData(List<LiveStudentCourse> updatedLiveStudentCourses)
        {
            // Checked before any database work, and again for each student and just before saving,
            // so a stopped sync returns at the next check.
            if (!Session.IsSyncing)
            {
                return;
            }

            if (updatedLiveStudentCourses.IsEmpty())
            {
                return;
            }

            try
            {
                // One context holds all reads, removals, additions and setting updates, so the
                // single SaveChanges below commits them together or not at all.
                using (DbContext dbContext = new DbContext())
                {
                    // Whole tables are loaded once, so the per-student lookups below are in-memory
                    // searches; the removed links are tracked entities from this list.
                    var students = dbContext.Set<Student>().ToList();
                    var courses = dbContext.Set<Course>().ToList();
                    var studentCourses = dbContext.Set<StudentCourse>().ToList();

                    // Rows are grouped by live student id, and each group counts as that student's
                    // complete set of course links. Example: three rows for live id 7 and one row
                    // for live id 9 give two groups.
                    var updatedStudentGroups = updatedLiveStudentCourses.GroupBy(sc => sc.LiveSyncStudentId).ToList();
                    List<StudentCourse> newStudentCourses = new List<StudentCourse>();
                    List<StudentCourse> studentCourseListNeedRemove = new List<StudentCourse>();
                    foreach (var studentGroup in updatedStudentGroups)
                    {
                        // Returning here leaves the using block without saving, so links gathered
                        // for earlier students in this call are dropped.
                        if (!Session.IsSyncing)
                        {
                            return;
                        }

                        // Rows with no live student id all fall into one null-key group, which is
                        // never applied even when its rows carry an AdmissionsPlus student id.
                        if (studentGroup.Key == null)
                        {
                            continue;
                        }

                        var existingStudent = students.FirstOrDefault(s => s.LiveSyncStudentId == studentGroup.Key);
                        if (existingStudent == null)
                        {
                            // The fallback match reads only the group's first row, so a different
                            // AdmissionsPlus student id on a later row is not considered.
                            var studentCourse = studentGroup.FirstOrDefault();
                            if (studentCourse?.AdmissionsPlusStudentId != null)
                            {
                                existingStudent = students.FirstOrDefault(s => s.AdmissionsPlusId == studentCourse.AdmissionsPlusStudentId);
                            }
                        }

                        // A student found by neither id is skipped, and that group's rows are not
                        // applied in this run.
                        if (existingStudent == null)
                        {
                            continue;
                        }
                        
                        // The flag is set on a tracked entity, so it is saved together with the
                        // link changes.
                        existingStudent.NeedRecalculateData = true;
                        ReUpdateExistingStudentInList(existingStudent, existingStudent);
                        // Every current link of the student is queued for removal, matched by live
                        // id or by AdmissionsPlus id. Each match applies only when the student's
                        // id is non-null, so a null id on the student does not match links that
                        // also have a null id.
                        studentCourseListNeedRemove.AddRange(studentCourses.Where(sc => (sc.LiveSyncStudentId == existingStudent.LiveSyncStudentId && existingStudent.LiveSyncStudentId != null) || (sc.AdmissionsPlusStudentId == existingStudent.AdmissionsPlusId && existingStudent.AdmissionsPlusId != null)));
                        foreach (var sg in studentGroup)
                        {
                            // Rows naming a course that is not in the local table are skipped, but
                            // the student's old links are still removed. Example: a student with 3
                            // local links and a group of 2 rows, one naming an unknown course,
                            // ends with 1 link.
                            if (courses.FirstOrDefault(c => c.AdmissionsPlusId != null && sg.AdmissionsPlusCourseId != null && c.AdmissionsPlusId == sg.AdmissionsPlusCourseId) == null)
                            {
                                continue;
                            }

                            // StudentId points at the local student's AppId; every other field is
                            // copied from the live row.
                            newStudentCourses.Add(new StudentCourse
                            {
                                LiveSyncStudentCourseId = sg.LiveSyncStudentCourseId,
                                LiveSyncStudentId = sg.LiveSyncStudentId,
                                AdmissionsPlusId = sg.AdmissionsPlusStudentCourseId,
                                AdmissionsPlusStudentId = sg.AdmissionsPlusStudentId,
                                AdmissionsPlusCourseId = sg.AdmissionsPlusCourseId,
                                StudentId = existingStudent.AppId,
                                Status = sg.Status,
                                Position = sg.Position,
                                TestStatus = sg.TestStatus,
                                CreatedAt = sg.CreatedAt,
                                UpdatedAt = sg.UpdatedAt
                            });
                        }
                    }

                    // Removals and additions are only queued here and take effect at SaveChanges.
                    dbContext.Set<StudentCourse>().RemoveRange(studentCourseListNeedRemove);
                    dbContext.Set<StudentCourse>().AddRange(newStudentCourses);

                    var appSettings = dbContext.Set<AppSetting>().ToList();
                    // Settings are found by key, and a missing row is not created, so that
                    // timestamp is not stored.
                    var appStudentCourseLastAt = appSettings.FirstOrDefault(s => s.Key == "App Student Course Last Sync At");
                    var webStudentCourseLastAt = appSettings.FirstOrDefault(s => s.Key == "Web Student Course Last Sync At");
                    if (appStudentCourseLastAt != null)
                    {
                        // A null field writes null into the setting. The format keeps milliseconds
                        // and appends a literal Z without converting the value to UTC.
                        appStudentCourseLastAt.Value = _appStudentCourseLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }

                    if (webStudentCourseLastAt != null)
                    {
                        webStudentCourseLastAt.Value = _webStudentCourseLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }

                    // This is the last cancellation point: stopping here discards the link changes
                    // and the new timestamps together.
                    if (!Session.IsSyncing)
                    {
                        return;
                    }

                    dbContext.SaveChanges();
                    // Because the flag is cleared only after a successful save, a failed or
                    // cancelled run leaves the next run treated as initial.
                    _isInitialStudentCourseSync = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the initial-sync flag keeps its value.
                Log.Event("Cannot update live student course data back to the local database", ex, SharedEnums.LogLevel.ERROR);
            }
        }

        // ========================================
        // STUDENT CLASS LIVE SYNC METHODS
        // ========================================

        /// <summary>
        /// Download student class data from the API with pagination support
        /// </summary>
        /// <returns>List of LiveStudentClass objects</returns>
        private List<LiveStudentClass> DownloadStudentClassData()
        {
            if (!Session.IsSyncing)
            {
                return new List<LiveStudentClass>();
            }

            // numberOfPage starts at 1 so the first request is always made, then it takes each
            // response's TotalPages. Example: TotalPages 3 fetches pages 1, 2 and 3, and the loop
            // stops when i reaches 3; TotalPages 0 keeps page 1's rows and stops.
            int numberOfPage = 1;
            var updatedLiveStudentClasses = new List<LiveStudentClass>();
            var tempUpdatedLiveStudentClasses = new List<LiveStudentClass>();
            int page = 1;
            try
            {
                for (var i = 0; i < numberOfPage; i++)
                {
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveStudentClass>();
                    }

                    // i always equals page minus 1 inside the loop, so this test is true whenever
                    // it is reached.
                    if (page <= numberOfPage)
                    {
                        // updated_after is null on an initial sync. Otherwise it limits the
                        // request to rows changed after _studentClassLastSyncAt, and it is also
                        // null when that time is unset.
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = page,
                            per_list = Session.LiveSyncStudentClassPaginationSize,
                            updated_after = _isInitialStudentClassSync ? null : _studentClassLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'")
                        };

                        // .Result blocks the calling thread until the request finishes, and only
                        // the tuple's first item, the parsed body, is used. An exception from the
                        // task is caught below and gives an empty list.
                        var liveStudentClasses = Task.Run(() => ApiExtensions.Get<LiveStudentClasses>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_STUDENT_CLASSES, queryParams)).Result.Item1;
                        if (liveStudentClasses == null)
                        {
                            Log.Event("Something went wrong with the API", SharedEnums.LogLevel.ERROR);
                            // A failed page ends the download with an empty result, so no
                            // partial set is returned.
                            return new List<LiveStudentClass>();
                        }

                        // A response without its row list is handled the same way as a failed
                        // request.
                        if (liveStudentClasses.UpdatedLiveStudentClasses == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.ERROR);
                            return new List<LiveStudentClass>();
                        }

                        tempUpdatedLiveStudentClasses = tempUpdatedLiveStudentClasses.Concat(liveStudentClasses.UpdatedLiveStudentClasses.ToList()).ToList();
                        // Each response's TotalPages replaces the page count, so the loop follows
                        // the latest value the server reports.
                        numberOfPage = liveStudentClasses.TotalPages;
                        page++;
                    }
                }
                // Rows reach the result only after every page has been fetched and parsed.
                updatedLiveStudentClasses.AddRange(tempUpdatedLiveStudentClasses);
            }
            catch (Exception ex)
            {
                // Only the exception path sets ErrorMessage; the null-response returns above only
                // log.
                ErrorMessage = "Cannot download live student class data";
                Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.ERROR);
                return new List<LiveStudentClass>();
            }

            return updatedLiveStudentClasses;
        }

        /// <summary>
        /// Sync student class data to the local database
        /// </summary>
        /// <param name="updatedLiveStudentClasses">List of updated student class data from the API</param>
        private void SyncStudentClassData(List<LiveStudentClass> updatedLiveStudentClasses)
        {
            if (!Session.IsSyncing)
            {
                return;
            }

            // An empty download changes nothing, and the initial-sync flag keeps its value.
            if (updatedLiveStudentClasses.IsEmpty())
            {
                return;
            }

            try
            {
                using (DbContext dbContext = new DbContext())
                {
                    var students = dbContext.Set<Student>().ToList();
                    var classes = dbContext.Set<Class>().ToList();
                    var studentClasses = dbContext.Set<StudentClass>().ToList();

                    // This uses the same per-student replacement as the course sync: each group is
                    // the student's full set of class links.
                    var updatedStudentGroups = updatedLiveStudentClasses.GroupBy(sc => sc.LiveSyncStudentId).ToList();
                    List<StudentClass> newStudentClasses = new List<StudentClass>();
                    List<StudentClass> studentClassListNeedRemove = new List<StudentClass>();
                    foreach (var studentGroup in updatedStudentGroups)
                    {
                        if (!Session.IsSyncing)
                        {
                            return;
                        }

                        // The null-key group, which holds rows with no live student id, is
                        // skipped.
                        if (studentGroup.Key == null)
                        {
                            continue;
                        }

                        var existingStudent = students.FirstOrDefault(s => s.LiveSyncStudentId == studentGroup.Key);
                        if (existingStudent == null)
                        {
                            // Only the group's first row supplies the fallback AdmissionsPlus
                            // student id.
                            var studentClass = studentGroup.FirstOrDefault();
                            if (studentClass?.AdmissionsPlusStudentId != null)
                            {
                                existingStudent = students.FirstOrDefault(s => s.AdmissionsPlusId == studentClass.AdmissionsPlusStudentId);
                            }
                        }

                        if (existingStudent == null)
                        {
                            continue;
                        }

                        existingStudent.NeedRecalculateData = true;
                        ReUpdateExistingStudentInList(existingStudent, existingStudent);
                        // All of the student's current class links are queued for removal; a null
                        // id on the student takes no part in the match.
                        studentClassListNeedRemove.AddRange(studentClasses.Where(sc => (sc.LiveSyncStudentId == existingStudent.LiveSyncStudentId && existingStudent.LiveSyncStudentId != null) || (sc.AdmissionsPlusStudentId == existingStudent.AdmissionsPlusId && existingStudent.AdmissionsPlusId != null)));
                        foreach (var sg in studentGroup)
                        {
                            // A row naming a class that is missing locally is dropped while the
                            // old links are still removed, so the student can end with fewer links
                            // than the group held.
                            if (classes.FirstOrDefault(c => c.AdmissionsPlusId != null && sg.AdmissionsPlusClassId != null && c.AdmissionsPlusId == sg.AdmissionsPlusClassId) == null)
                            {
                                continue;
                            }

                            newStudentClasses.Add(new StudentClass
                            {
                                LiveSyncStudentClassId = sg.LiveSyncStudentClassId,
                                LiveSyncStudentId = sg.LiveSyncStudentId,
                                AdmissionsPlusId = sg.AdmissionsPlusStudentClassId,
                                AdmissionsPlusStudentId = sg.AdmissionsPlusStudentId,
                                AdmissionsPlusClassId = sg.AdmissionsPlusClassId,
                                StudentId = existingStudent.AppId,
                                Status = sg.Status,
                                CreatedAt = sg.CreatedAt,
                                UpdatedAt = sg.UpdatedAt
                            });
                        }
                    }

                    dbContext.Set<StudentClass>().RemoveRange(studentClassListNeedRemove);
                    dbContext.Set<StudentClass>().AddRange(newStudentClasses);

                    // Missing setting rows stay missing, and a null timestamp field stores null.
                    var appSettings = dbContext.Set<AppSetting>().ToList();
                    var appStudentClassLastAt = appSettings.FirstOrDefault(s => s.Key == "App Student Class Last Sync At");
                    var webStudentClassLastAt = appSettings.FirstOrDefault(s => s.Key == "Web Student Class Last Sync At");
                    if (appStudentClassLastAt != null)
                    {
                        appStudentClassLastAt.Value = _appStudentClassLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }

                    if (webStudentClassLastAt != null)
                    {
                        webStudentClassLastAt.Value = _webStudentClassLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }

                    // If sync has stopped, the context is disposed without saving, so removals,
                    // additions and timestamps are all dropped.
                    if (!Session.IsSyncing)
                    {
                        return;
                    }

                    dbContext.SaveChanges();
                    // Cleared only after a successful save, so the next download is still an
                    // initial one (no updated_after) after a failure.
                    _isInitialStudentClassSync = false;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged only, and the pending changes in the disposed context
                // are not kept.
                Log.Event("Cannot update live student class data back to the local database", ex, SharedEnums.LogLevel.ERROR);
            }
        }

        // ========================================
        // DOCUMENT LIVE SYNC METHODS
        // ========================================

        /// <summary>
        /// Download document data from the API with pagination support
        /// </summary>
        /// <returns>List of LiveDocument objects</returns>
        private List<LiveDocument> DownloadDocumentData()
        {
            if (!Session.IsSyncing)
            {
                return new List<LiveDocument>();
            }

            // Paging works as in DownloadStudentClassData: the first page is always requested, and
            // each reply's TotalPages sets how many more follow.
            int numberOfPage = 1;
            var updatedLiveDocuments = new List<LiveDocument>();
            var tempUpdatedLiveDocuments = new List<LiveDocument>();
            int page = 1;
            try
            {
                for (var i = 0; i < numberOfPage; i++)
                {
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveDocument>();
                    }

                    if (page <= numberOfPage)
                    {
                        // updated_after is null during the initial document sync; otherwise it
                        // comes from _documentLastSyncAt in the millisecond format with a literal
                        // Z.
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = page,
                            per_list = Session.LiveSyncDocumentPaginationSize,
                            updated_after = _isInitialDocumentSync ? null : _documentLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'")
                        };

                        // The call blocks until the request ends; any exception it raises reaches
                        // the catch below, which returns an empty list.
                        var liveDocuments = Task.Run(() => ApiExtensions.Get<LiveDocuments>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_DOCUMENTS, queryParams)).Result.Item1;
                        if (liveDocuments == null)
                        {
                            Log.Event("Something went wrong with the API", SharedEnums.LogLevel.ERROR);
                            // A failed page ends the download with an empty result.
                            return new List<LiveDocument>();
                        }

                        // A reply that could not be parsed into a document list stops the download
                        // in the same way as a failed request.
                        if (liveDocuments.UpdatedDocuments == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.ERROR);
                            return new List<LiveDocument>();
                        }

                        tempUpdatedLiveDocuments = tempUpdatedLiveDocuments.Concat(liveDocuments.UpdatedDocuments.ToList()).ToList();
                        // Each reply's TotalPages resets the loop bound before the next pass.
                        numberOfPage = liveDocuments.TotalPages;
                        page++;
                    }
                }
                // Documents are copied into the result only after every page has succeeded.
                updatedLiveDocuments.AddRange(tempUpdatedLiveDocuments);
            }
            catch (Exception ex)
            {
                // This message is set only when an exception occurs; the null-reply paths above
                // leave it unchanged.
                ErrorMessage = "Cannot download live document data";
                Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.ERROR);
                return new List<LiveDocument>();
            }

            return updatedLiveDocuments;
        }

        #endregion
    }
}
