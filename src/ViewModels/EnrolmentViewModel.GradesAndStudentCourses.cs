/*
 * Writes downloaded live grade results into the local database and fetches student-course changes
 * from the live sync API page by page. SyncGradeData loads students, grade results and specific
 * requirement groups through one context. It sorts the incoming records by the kind of owner they
 * belong to and replaces each matched owner's stored grades before one save. It reads the grade
 * last-sync fields and _applicationForms, and clears _isInitialGradeSync only after a successful
 * save. DownloadStudentCourseData uses _studentCourseLastSyncAt and _isInitialStudentCourseSync to
 * choose the query it sends. Both methods check Session.IsSyncing repeatedly and stop quietly once
 * it turns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.ViewModels;
using Telerik.Windows.Controls;
using System.Windows.Input;
using Window = System.Windows.Window;
using System.Windows.Threading;
using System.Threading.Tasks;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.GridView.Commands;
using Common.Shared;
using MenuItem = System.Windows.Controls.MenuItem;
using Notification = Telerik.Windows.Controls.Notification;
using System.Windows.Media.Animation;
using System.Data.Entity;
using System.Windows;
using System.Windows.Controls;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Grades are replaced per owner rather than merged record by record: for each matched
        /// student, application form or specific requirement group, the stored grades of that owner
        /// are removed and the incoming set is added. Owners with no local match are skipped.
        /// Failures are logged and swallowed, so callers get no signal beyond the log.
        /// </summary>
        private void SyncGradeData(List<LiveGradeResult> updatedLiveGradeResults)
        {
            // Nothing is read or written when there is no input or syncing has stopped, and
            // _isInitialGradeSync keeps its value.
            if (updatedLiveGradeResults.IsEmpty() || !Session.IsSyncing) return;
            try
            {
                // All removals, additions and sync-time settings go through this one context and
                // are committed by a single SaveChanges, so any early return below discards the
                // whole batch.
                using (var dbContext = new AdmissionsPlus.Models.Databases.DbContext())
                {
                    // Whole tables are loaded into memory because the lookups below run as
                    // LINQ-to-objects. The students are tracked by this context, so the
                    // NeedRecalculateData flag set later is saved together with the grade changes.
                    var localStudents = dbContext.Set<Student>().ToList();
                    var localGradeResults = dbContext.Set<GradeResult>().ToList();
                    var specificRequirementGroups = dbContext.Set<SpecificRequirementGroup>().ToList();

                    // Remove Duplicate
                    updatedLiveGradeResults = RemoveDuplicateGradeResults(updatedLiveGradeResults);

                    // Group grade results by Type and ID
                    var updatedStudentGrades = updatedLiveGradeResults
                        .Where(sc => sc.LiveSyncStudentId != null &&
                                     sc.AdmissionsPlusResultableId != null &&
                                     sc.ResultableType == "User")
                        .GroupBy(sc => sc.LiveSyncStudentId)
                        .ToList();

                    // Application-form and specific-requirement records must have no live student
                    // id. Records matching none of the three filters, such as a "User" record
                    // without a live student id, are dropped.
                    var updatedApplicationGrades = updatedLiveGradeResults
                        .Where(sc => sc.LiveSyncStudentId == null && 
                                     sc.AdmissionsPlusResultableId != null && 
                                     sc.ResultableType == nameof(ApplicationForm))
                        .GroupBy(sc => sc.AdmissionsPlusResultableId)
                        .ToList();

                    // Same shape as the application-form grouping, keyed by the requirement
                    // group's remote id.
                    var updatedSpecificRequirementGrades = updatedLiveGradeResults
                        .Where(sc => sc.LiveSyncStudentId == null &&
                                     sc.AdmissionsPlusResultableId != null &&
                                     sc.ResultableType == nameof(SpecificRequirementGroup))
                        .GroupBy(sc => sc.AdmissionsPlusResultableId)
                        .ToList();

                    // Changes are collected first and applied together after all three loops, so
                    // removals are computed against the table as it was loaded, not against rows
                    // added in this run.
                    var gradeResultsForAdding = new List<GradeResult>();
                    var gradeResultsForRemoving = new List<GradeResult>();

                    // Each group holds all incoming "User" grades that share one live student id.
                    foreach (var studentGroup in updatedStudentGrades)
                    {
                        // Stopping mid-loop returns before SaveChanges, so the database is left
                        // untouched.
                        if (!Session.IsSyncing) return;
                        // Find existing student
                        var existingStudent = studentGroup.Key != null
                            ? localStudents.FirstOrDefault(s => s.LiveSyncStudentId == studentGroup.Key)
                            : null;
                        // This is the fallback when no student has this live id: the first
                        // record's AdmissionsPlusResultableId is matched against the students'
                        // AdmissionsPlusId, and the other records' ids are not checked.
                        if (existingStudent == null)
                        {
                            var gradeResult = studentGroup.FirstOrDefault();
                            if (gradeResult?.AdmissionsPlusResultableId != null)
                            {
                                existingStudent = localStudents.FirstOrDefault(s =>
                                    s.AdmissionsPlusId == gradeResult.AdmissionsPlusResultableId);
                            }
                        }

                        // A group whose student is found neither way is skipped, and its grades
                        // are not stored.
                        if (existingStudent != null)
                        {
                            // Marks the student for recalculation. ReUpdateExistingStudentInList
                            // receives the same student as both arguments.
                            existingStudent.NeedRecalculateData = true;
                            ReUpdateExistingStudentInList(existingStudent, existingStudent);
                            // Update grade results
                            gradeResultsForRemoving.AddRange(localGradeResults
                                .Where(gr => gr.ResultableType == "User" 
                                          && gr.AppResultableId != null 
                                          && existingStudent.AppId != null
                                          && gr.AppResultableId == existingStudent.AppId));
                            // Stored student grades are matched by AppResultableId against the
                            // student's local AppId, not by a remote id. The new rows carry that
                            // AppId, so a later sync finds them the same way. A student without an
                            // AppId has nothing removed, but its new rows are still added.
                            gradeResultsForAdding.AddRange(studentGroup
                                .Select(sg => new GradeResult
                                {
                                    LiveSyncGradeResultId = sg.LiveSyncGradeResultId,
                                    LiveSyncStudentId = sg.LiveSyncStudentId,
                                    AppResultableId = existingStudent?.AppId,
                                    ResultableId = sg.AdmissionsPlusResultableId,
                                    ReceivedDate = sg.ReceivedDate,
                                    Type = sg.Type,
                                    Grade = sg.Grade,
                                    Title = sg.Title,
                                    Status = sg.Status,
                                    IfTaken = sg.IfTaken,
                                    IsCompulsory = sg.IsCompulsory,
                                    NewGrade = sg.NewGrade,
                                    CourseCode = sg.CourseCode,
                                    AwardCount = sg.AwardCount,
                                    QualificationLevel = sg.QualificationLevel,
                                    Level = sg.Level,
                                    GradeByReferee = sg.GradeByReferee,
                                    ResultableType = "User",
                                    CreatedAt = sg.CreatedAt,
                                    UpdatedAt = sg.UpdatedAt,
                                    AdmissionsPlusId = sg.AdmissionsPlusGradeResultId
                                }));
                        }
                    }
                    
                    // Application forms come from the view model's _applicationForms collection
                    // rather than from this context. The AppId copied into new rows is whatever
                    // that collection holds.
                    foreach (var applicationFormGroup in updatedApplicationGrades)
                    {
                        if (!Session.IsSyncing) return;

                        var existingApplicationForm = applicationFormGroup.Key != null
                        ? _applicationForms.FirstOrDefault(s => s.AdmissionsPlusId != null && s.AdmissionsPlusId == applicationFormGroup.Key)
                        : null;

                        // Stored form grades are matched by ResultableId against the form's remote
                        // AdmissionsPlusId. Student grades, by contrast, are matched by local
                        // AppId.
                        if (existingApplicationForm != null)
                        {
                            // Update grade results
                            gradeResultsForRemoving.AddRange(localGradeResults
                                .Where(gr => gr.ResultableType == nameof(ApplicationForm)
                                          && gr.ResultableId != null
                                          && existingApplicationForm.AdmissionsPlusId != null
                                          && gr.ResultableId == existingApplicationForm.AdmissionsPlusId));
                            // Example: a form with three stored grades and two incoming records
                            // ends up with exactly the two incoming ones.
                            gradeResultsForAdding.AddRange(applicationFormGroup
                                .Select(sg => new GradeResult
                                {
                                    LiveSyncGradeResultId = sg.LiveSyncGradeResultId,
                                    LiveSyncStudentId = sg.LiveSyncStudentId,
                                    AppResultableId = existingApplicationForm?.AppId,
                                    ResultableId = sg.AdmissionsPlusResultableId,
                                    ReceivedDate = sg.ReceivedDate,
                                    Type = sg.Type,
                                    Grade = sg.Grade,
                                    Title = sg.Title,
                                    Status = sg.Status,
                                    IfTaken = sg.IfTaken,
                                    IsCompulsory = sg.IsCompulsory,
                                    NewGrade = sg.NewGrade,
                                    CourseCode = sg.CourseCode,
                                    AwardCount = sg.AwardCount,
                                    QualificationLevel = sg.QualificationLevel,
                                    Level = sg.Level,
                                    GradeByReferee = sg.GradeByReferee,
                                    ResultableType = nameof(ApplicationForm),
                                    CreatedAt = sg.CreatedAt,
                                    UpdatedAt = sg.UpdatedAt,
                                    AdmissionsPlusId = sg.AdmissionsPlusGradeResultId
                                }));
                        }
                    }

                    // Requirement groups are looked up in the list loaded from this context above.
                    foreach (var specificRequirementGroup in updatedSpecificRequirementGrades)
                    {
                        if (!Session.IsSyncing) return;

                        var existingSpecificRequirementGroup = specificRequirementGroup.Key != null
                        ? specificRequirementGroups.FirstOrDefault(s => s.AdmissionsPlusId != null && s.AdmissionsPlusId == specificRequirementGroup.Key)
                        : null;

                        // Requirement groups not found locally are skipped, so their incoming
                        // grades are not stored.
                        if (existingSpecificRequirementGroup != null)
                        {
                            // Update grade results
                            gradeResultsForRemoving.AddRange(localGradeResults
                                .Where(gr => gr.ResultableType == nameof(SpecificRequirementGroup)
                                          && gr.ResultableId != null
                                          && existingSpecificRequirementGroup.AdmissionsPlusId != null
                                          && gr.ResultableId == existingSpecificRequirementGroup.AdmissionsPlusId));
                            // Each new row takes the requirement group's local AppId as
                            // AppResultableId, while removal is matched on the remote id.
                            gradeResultsForAdding.AddRange(specificRequirementGroup
                                .Select(sg => new GradeResult
                                {
                                    LiveSyncGradeResultId = sg.LiveSyncGradeResultId,
                                    LiveSyncStudentId = sg.LiveSyncStudentId,
                                    AppResultableId = existingSpecificRequirementGroup?.AppId,
                                    ResultableId = sg.AdmissionsPlusResultableId,
                                    ReceivedDate = sg.ReceivedDate,
                                    Type = sg.Type,
                                    Grade = sg.Grade,
                                    Title = sg.Title,
                                    Status = sg.Status,
                                    IfTaken = sg.IfTaken,
                                    IsCompulsory = sg.IsCompulsory,
                                    NewGrade = sg.NewGrade,
                                    CourseCode = sg.CourseCode,
                                    AwardCount = sg.AwardCount,
                                    QualificationLevel = sg.QualificationLevel,
                                    Level = sg.Level,
                                    GradeByReferee = sg.GradeByReferee,
                                    ResultableType = nameof(SpecificRequirementGroup),
                                    CreatedAt = sg.CreatedAt,
                                    UpdatedAt = sg.UpdatedAt,
                                    AdmissionsPlusId = sg.AdmissionsPlusGradeResultId
                                }));
                        }
                    }
                    // Both the removals and the additions take effect only when SaveChanges runs.
                    dbContext.Set<GradeResult>().RemoveRange(gradeResultsForRemoving);
                    dbContext.Set<GradeResult>().AddRange(gradeResultsForAdding);
    
                    // Settings rows are looked up by fixed key. A missing row is not created, so
                    // that timestamp is not stored.
                    var appSetting = dbContext.Set<AppSetting>().ToList();
                    var appGradeLastSyncAt = appSetting.FirstOrDefault(s => s.Key == "App Grade Last Sync At");
                    var webGradeLastSyncAt = appSetting.FirstOrDefault(s => s.Key == "Web Grade Last Sync At");

                    if (appGradeLastSyncAt != null)
                    {
                        // The 'Z' is appended as a literal; ToString does not convert the value to
                        // UTC. A null field writes null into the setting.
                        appGradeLastSyncAt.Value = this._appGradeLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }

                    if (webGradeLastSyncAt != null)
                    {
                        webGradeLastSyncAt.Value = this._webGradeLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                    
                    // This is the last point at which a stop can abandon the work: returning here
                    // discards removals, additions and the timestamp updates.
                    if (!Session.IsSyncing) return;
                    dbContext.SaveChanges();

                    // Disable initial grade sync
                    this._isInitialGradeSync = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from SaveChanges, is logged and swallowed, and
                // _isInitialGradeSync keeps its value.
                Log.Event("Cannot update live grade data back to the local database", ex, Common.Shared.SharedEnums.LogLevel.ERROR);
            }
        }
              
        /// <summary>
        /// Returns an empty list whenever syncing stops, a response cannot be read or an exception
        /// occurs, so partial pages are never returned. Callers cannot tell an empty result from a
        /// failure.
        /// </summary>
        private List<LiveStudentCourse> DownloadStudentCourseData()
        {
            if (!Session.IsSyncing) return new List<LiveStudentCourse>();
            // Starts at one so the first request is made. The loop bound is re-read on each pass,
            // so the TotalPages of each response sets how many passes run.
            var totalNumberOfPages = 1;
            List<LiveStudentCourse>  downloadedLiveStudentCourses = new List<LiveStudentCourse>();
            List<LiveStudentCourse> liveStudentCourses = new List<LiveStudentCourse>();
            
            // page tracks i + 1, so the page check inside the loop holds on every pass.
            var page = 1;
            try
            {
                // Example: if page 1 reports TotalPages 3, passes i = 0, 1, 2 request pages 1, 2
                // and 3. If it reports 0 or 1, the loop ends after the first request.
                for (var i = 0; i < totalNumberOfPages; i++)
                {
                    if (!Session.IsSyncing) return new List<LiveStudentCourse>();
                    if (page <= totalNumberOfPages)
                    {
                        // A null _studentCourseLastSyncAt gives a null startDate. As above, the
                        // 'Z' is a literal and not a UTC conversion.
                        var startDate = _studentCourseLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                        // On the initial sync, updated_after is sent as null instead of the
                        // last-sync time.
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = page,
                            per_list = Session.LiveSyncStudentCoursePaginationSize,
                            updated_after = _isInitialStudentCourseSync ? null : startDate
                        };

                        // Task.Run(...).Result blocks this thread until the request finishes. A
                        // fault surfaces as an AggregateException and is handled by the catch
                        // below. Only Item1 of the returned tuple is used.
                        var result = Task.Run(() => ApiExtensions.Get<LiveStudentCourses>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_STUDENT_COURSES, queryParams)).Result.Item1;

                        // On a null or unparsable response the download stops and the pages
                        // gathered so far are dropped, so an empty list is returned.
                        if (result == null)
                        {
                            Log.Event("Something went wrong with the API",
                                Common.Shared.SharedEnums.LogLevel.ERROR);
                            return new List<LiveStudentCourse>();
                        }
                        else if (result.UpdatedStudentCourses == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data",
                                Common.Shared.SharedEnums.LogLevel.ERROR);
                            return new List<LiveStudentCourse>();
                        }
                        else
                        {
                            // Each page is appended by building a new list from the old one plus
                            // the page's records.
                            liveStudentCourses = liveStudentCourses.Concat(result.UpdatedStudentCourses.ToList()).ToList();
                            
                            // The total taken from the latest response replaces the loop bound, so
                            // a later page can lengthen or shorten the download.
                            totalNumberOfPages = result.TotalPages;
                            
                            page++;
                        }
                    }
                }
                
                // Reached only after every page has been read without a stop or a bad response.
                downloadedLiveStudentCourses.AddRange(liveStudentCourses);
            }
            catch(Exception ex)
            {
                // ErrorMessage is set only when an exception occurs. Null or unparsable responses
                // are only logged.
                ErrorMessage = $"Cannot download live student course data";
                Log.Event(ErrorMessage, ex, Common.Shared.SharedEnums.LogLevel.ERROR);
                return new List<LiveStudentCourse>();
            }

            return downloadedLiveStudentCourses;
        }
    }
}
