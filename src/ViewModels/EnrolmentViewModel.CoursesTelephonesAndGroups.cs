/*
 * Pulls course data from the live sync API page by page, and writes live telephone, general
 * requirement and admission group data into the local database. Every method checks
 * Session.IsSyncing on entry, inside its loops and, for the sync methods, just before SaveChanges,
 * so clearing that flag stops the work and nothing is saved. DownloadCourseData returns an empty
 * list on any failure instead of throwing, while the three sync methods catch and log exceptions.
 * SyncTelephoneData also writes the timestamps held in _appTelephoneLastSyncAt and
 * _webTelephoneLastSyncAt into app settings and clears _isInitialTelephoneSync after a successful
 * save.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.Shared;
using Common.ViewModels;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static Common.Shared.SharedEnums;
using Task = System.Threading.Tasks.Task;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Download the latest API data for courses
        /// </summary>
        /// <returns></returns>
        public List<LiveCourse> DownloadCourseData()
        {
            // Check if syncing is allowed
            if (!Session.IsSyncing)
            {
                // An empty list is also the result for an empty download or a failure, so callers
                // cannot tell these cases apart.
                return new List<LiveCourse>();
            }

            // pages starts at 1 so the loop runs at least once, and each successful response
            // replaces it with TotalPages, which moves the loop bound. For example, with
            // TotalPages of 3 and no failures, passes 0, 1 and 2 read pages 1, 2 and 3, and
            // startPage ends at 4.
            Int32 pages = 1;
            var dataList = new List<LiveCourse>();
            // Pages are gathered in downloadList and copied to dataList only after the check below
            // confirms every page arrived, so a partial download is never returned.
            var downloadList = new List<LiveCourse>();
            int startPage = 1;

            try
            {
                for (Int32 loops = 0; loops < pages; loops++)
                {
                    // Check if syncing is allowed
                    if (!Session.IsSyncing)
                    {
                        // Stopping mid-download throws away every page already fetched.
                        return new List<LiveCourse>();
                    }

                    var queryParams = new { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret, page = startPage, per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE };
                    // The calling thread blocks until the request finishes; an exception raised
                    // there comes through Result and is caught by the handler below. Item1 holds
                    // the parsed response body.
                    var apiResult = Task.Run(() => ApiExtensions.Get<LiveCourses>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_COURSES, queryParams)).Result.Item1;
                    // A failed or unparsable response leaves startPage unchanged, so the same page
                    // is asked for again on the next pass, and that pass still counts toward
                    // pages; a page left unread empties the result below.
                    if (apiResult == null)
                    {
                        Log.Event("Something went wrong with the API", LogLevel.Error);
                    }
                    else if(apiResult.UpdatedCourses == null)
                    {
                        Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.Error);
                    }
                    else
                    {
                        downloadList = downloadList.Concat(apiResult.UpdatedCourses.ToList()).ToList();
                        // pages is taken from the latest response each time, so a later page
                        // reporting a smaller total ends the loop sooner.
                        pages = apiResult.TotalPages;

                        startPage++;
                    }
                }

                // Example: TotalPages is 3 and page 2 fails once. Pass 0 reads page 1, pass 1
                // fails on page 2, and pass 2 reads page 2. The loop then ends with startPage at
                // 3, which is not past 3, so an empty list is returned.
                if (startPage <= pages)
                {
                    Log.Event("Something went wrong with the API - Not every page could be downloaded", LogLevel.Error);
                    return new List<LiveCourse>();
                }

                dataList.AddRange(downloadList);
            }
            catch(Exception ex)
            {
                // The message is kept in ErrorMessage as well as being logged.
                ErrorMessage = "Cannot download live course data";
                Log.Event(ErrorMessage, ex, LogLevel.Error);

                return new List<LiveCourse>();
            }

            return dataList;
        }

        /// <summary>
        /// Replaces the stored telephones of each student named in the update with the live rows
        /// for that student. Telephones of students absent from the update are left alone.
        /// </summary>
        private void SyncTelephoneData(List<LiveTelephone> updatedLiveTelephones)
        {
            // Check if this is allowed
            if (!Session.IsSyncing)
            {
                return;
            }

            // Check if empty
            if (updatedLiveTelephones.IsEmpty())
            {
                return;
            }

            try
            {
                // A fresh context is used per call, so any early return before SaveChanges
                // discards all pending removals, additions and settings changes.
                using (var dbContext = new DbContext())
                {
                    // Both tables are loaded in full, and every lookup below is a linear search
                    // over these in-memory lists.
                    var studentDatabase = dbContext.Set<Student>().ToList();
                    var telephoneDatabase = dbContext.Set<Telephone>().ToList();

                    // Live phones with a null LiveSyncStudentId fall into one group that is
                    // skipped at the key check below, even when they carry an
                    // AdmissionsPlusStudentId.
                    var grouped = updatedLiveTelephones
                        .GroupBy(sc => sc.LiveSyncStudentId)
                        .ToList();

                    var matchingTelephones = new List<Telephone>();
                    var existingTelephones = new List<Telephone>();

                    foreach (var studentGroup in grouped)
                    {
                        // Check if this is allowed
                        if (!Session.IsSyncing)
                        {
                            return;
                        }

                        if (studentGroup.Key == null)
                        {
                            continue;
                        }

                        var existingStudent = studentDatabase.FirstOrDefault(s => s.LiveSyncStudentId == studentGroup.Key);
                        if (existingStudent == null)
                        {
                            // The fallback matches the student only through the first phone's
                            // AdmissionsPlusStudentId, on the reading that all phones in the group
                            // belong to the same student.
                            var telephone = studentGroup.FirstOrDefault();
                            if (telephone?.AdmissionsPlusStudentId != null)
                            {
                                existingStudent = studentDatabase.FirstOrDefault(s => s.AdmissionsPlusId == telephone.AdmissionsPlusStudentId);
                            }
                        }

                        if (existingStudent == null)
                        {
                            continue;
                        }

                        // A stored phone is taken for removal if it matches the student by either
                        // id; each clause applies only when that id on the student is not null, so
                        // a null id matches nothing.
                        existingTelephones.AddRange(telephoneDatabase
                            .Where(sc => (sc.LiveSyncStudentId == existingStudent.LiveSyncStudentId && existingStudent.LiveSyncStudentId != null) ||
                                         (sc.AdmissionsPlusStudentId == existingStudent.AdmissionsPlusId && existingStudent.AdmissionsPlusId != null)));

                        // New rows are linked to the local student through AppId, and all other
                        // fields are copied from the live phone as they stand.
                        matchingTelephones.AddRange(studentGroup.Select(sg => new Telephone
                        {
                            LiveSyncTelephoneId = sg.LiveSyncTelephoneId,
                            AdmissionsPlusId = sg.AdmissionsPlusTelephoneId,
                            AdmissionsPlusStudentId = sg.AdmissionsPlusStudentId,
                            StudentId = existingStudent.AppId,
                            LiveSyncStudentId = sg.LiveSyncStudentId,
                            Number = sg.Number,
                            Type = sg.Type,
                            IsMain = sg.IsMain,
                            IsPrimary = sg.IsPrimary,
                            CreatedAt = sg.CreatedAt,
                            UpdatedAt = sg.UpdatedAt
                        }));
                    }

                    // Removal comes before adding, and both reach the database together at
                    // SaveChanges.
                    dbContext.Set<Telephone>().RemoveRange(existingTelephones);
                    dbContext.Set<Telephone>().AddRange(matchingTelephones);

                    // Update telephone sync dates
                    var appSettingsDatabase = dbContext.Set<AppSetting>().ToList();

                    // Setting rows are matched by exact key, and a missing row is not created, so
                    // that timestamp is simply not stored.
                    var appTelephoneLastSyncAt = appSettingsDatabase.FirstOrDefault(s => s.Key == "App Telephone Last Sync At");
                    var webTelephoneLastSyncAt = appSettingsDatabase.FirstOrDefault(s => s.Key == "Web Telephone Last Sync At");
                    if (appTelephoneLastSyncAt != null)
                    {
                        // The format gives milliseconds and a literal Z with no conversion to UTC
                        // here; a null field stores null.
                        appTelephoneLastSyncAt.Value = _appTelephoneLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }
                    if (webTelephoneLastSyncAt != null)
                    {
                        webTelephoneLastSyncAt.Value = _webTelephoneLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }

                    // Check if this is allowed
                    if (!Session.IsSyncing)
                    {
                        return;
                    }

                    // The telephone changes and both timestamps are committed in one SaveChanges
                    // call.
                    dbContext.SaveChanges();

                    // Update class level
                    _isInitialTelephoneSync = false;
                }
            }
            catch (Exception ex)
            {
                // On failure _isInitialTelephoneSync keeps its current value, because it is only
                // cleared after a successful save.
                Log.Event($"Cannot update live telephone data back to the local database", ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Rebuilds the whole general requirement table from the live list, keeping only
        /// requirements that point to a course or application form present locally.
        /// </summary>
        public void SyncGeneralRequirementData(List<LiveGeneralRequirement> updatedLiveGeneralRequirements)
        {
            // Check if empty
            if (updatedLiveGeneralRequirements.IsEmpty())
            {
                return;
            }

            // Check if this is allowed
            if (!Session.IsSyncing)
            {
                return;
            }

            var tempGeneralRequirements = new List<GeneralRequirement>();
            try
            {
                using (var dbContext = new DbContext())
                {
                    var generalRequirementDatabase = dbContext.Set<GeneralRequirement>().ToList();
                    // ToDictionary throws on a duplicate AdmissionsPlusId, which the outer handler
                    // catches, so nothing is saved in that case.
                    var courseDatabase = dbContext.Set<Course>().ToList();
                    var applicationFormDatabase = dbContext.Set<ApplicationForm>().ToList();

                    // Dictionaries for fast lookups
                    var courseLookup = courseDatabase
                        .Where(c => !c.AdmissionsPlusId.IsNullOrWhiteSpace())
                        .ToDictionary(c => c.AdmissionsPlusId, c => c);

                    var applicationFormLookup = applicationFormDatabase
                        .Where(af => !af.AdmissionsPlusId.IsNullOrWhiteSpace())
                        .ToDictionary(af => af.AdmissionsPlusId, af => af);

                    foreach (var liveGeneralRequirement in updatedLiveGeneralRequirements)
                    {
                        try
                        {
                            // Check if this is allowed
                            if (!Session.IsSyncing)
                            {
                                return;
                            }

                            string generalRequirementId = liveGeneralRequirement.AdmissionsPlusGeneralRequirementId;
                            string courseId = liveGeneralRequirement.AdmissionsPlusCourseId;
                            string applicationFormId = liveGeneralRequirement.AdmissionsPlusApplicationFormId;

                            if (generalRequirementId.IsNullOrWhiteSpace())
                            {
                                continue;
                            }

                            // A requirement is kept if either its course or its form exists
                            // locally. Both ids are stored as given, even when one of them does
                            // not resolve.
                            bool hasCourse = !courseId.IsNullOrWhiteSpace() && courseLookup.ContainsKey(courseId);
                            bool hasApplicationForm = !applicationFormId.IsNullOrWhiteSpace() && applicationFormLookup.ContainsKey(applicationFormId);

                            if (!hasCourse && !hasApplicationForm)
                            {
                                continue;
                            }

                            var generalRequirement = new GeneralRequirement
                            {
                                AdmissionsPlusId = generalRequirementId,
                                AdmissionsPlusCourseId = courseId,
                                AdmissionsPlusApplicationFormId = applicationFormId,
                                Types = liveGeneralRequirement.Types.CleanList(),
                                Criteria = liveGeneralRequirement.Criteria,
                                Grade = liveGeneralRequirement.Grade,
                                GroupKey = liveGeneralRequirement.GroupKey,
                                Level = liveGeneralRequirement.Level,
                                NewGrade = liveGeneralRequirement.NewGrade,
                                Number = liveGeneralRequirement.Number
                            };

                            tempGeneralRequirements.Add(generalRequirement);
                        }
                        catch (Exception ex)
                        {
                            // The per-item handler lets one bad live row be skipped and logged
                            // while the rest are still processed.
                            Log.Event($"Cannot sync live general requirement Admissions+ Id '{liveGeneralRequirement.AdmissionsPlusGeneralRequirementId}'", ex, LogLevel.Error);
                        }
                    }

                    // Save to database
                    dbContext.Set<GeneralRequirement>().RemoveRange(generalRequirementDatabase);
                    // The line above removed every stored requirement, so after saving the table
                    // holds only the live rows that passed the checks; skipped rows are dropped,
                    // not kept.
                    dbContext.Set<GeneralRequirement>().AddRange(tempGeneralRequirements);

                    // Check if this is allowed
                    if (!Session.IsSyncing)
                    {
                        // Stopping here leaves the table untouched, because the removals are not
                        // yet saved.
                        return;
                    }

                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot update live general requirement data back to the local database", ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Sets each matched student's Groups to the distinct admission group names found in their
        /// notes. Both lists must be non-empty, so an empty note list leaves every student's groups
        /// as they were.
        /// </summary>
        public void SyncAdmissionGroupData(List<LiveAdmissionGroup> updatedLiveAdmissionGroups, List<LiveAdmissionGroupNote> updatedLiveAdmissionGroupNotes)
        {
            // Check if empty
            if (updatedLiveAdmissionGroups.IsEmpty() || updatedLiveAdmissionGroupNotes.IsEmpty())
            {
                return;
            }

            // Check if this is allowed
            if (!Session.IsSyncing)
            {
                return;
            }

            try
            {
                using (var dbContext = new DbContext())
                {
                    // Giving the admission group notes a name
                    foreach (var admissionGroupNote in updatedLiveAdmissionGroupNotes)
                    {
                        // Check if this is allowed
                        if (!Session.IsSyncing)
                        {
                            return;
                        }

                        // Names are written onto the caller's note objects; a note whose group is
                        // not found or has no name is left without a name and is ignored later.
                        if (!admissionGroupNote.AdmissionsPlusAdmissionGroupId.IsNullOrWhiteSpace())
                        {
                            // Each note does a linear search of the group list; the first group
                            // with the same id and a non-blank name wins.
                            var liveAdmissionGroup = updatedLiveAdmissionGroups.Where(g => g.AdmissionsPlusAdmissionGroupId.IsNotNullOrWhiteSpace() && g.AdmissionsPlusAdmissionGroupId == admissionGroupNote.AdmissionsPlusAdmissionGroupId && g.Name.IsNotNullOrWhiteSpace()).FirstOrDefault();
                            if (liveAdmissionGroup != null)
                            {
                                admissionGroupNote.Name = liveAdmissionGroup.Name;
                            }
                        }
                    }

                    // Look up all students in the DB first
                    var studentIds = updatedLiveAdmissionGroupNotes
                        .Where(n => n.AdmissionsPlusStudentId != null)
                        .Select(n => n.AdmissionsPlusStudentId)
                        .Distinct()
                        .ToList();

                    // Only students whose AdmissionsPlusId appears in the notes are loaded, and
                    // changes to them are saved through this context.
                    var studentDatabase = dbContext.Set<Student>()
                        .Where(s => studentIds.Contains(s.AdmissionsPlusId))
                        .ToList();

                    // Notes with no name are filtered out, so a student whose notes all lack names
                    // keeps their previous groups.
                    foreach (var studentGroup in updatedLiveAdmissionGroupNotes.Where(n => n.AdmissionsPlusStudentId != null && n.Name.IsNotNullOrWhiteSpace()).GroupBy(n => n.AdmissionsPlusStudentId))
                    {
                        try
                        {
                            // Check if this is allowed
                            if (!Session.IsSyncing)
                            {
                                return;
                            }

                            string studentId = studentGroup.Key;
                            var student = studentDatabase.FirstOrDefault(s => s.AdmissionsPlusId == studentId);
                            if (student == null)
                            {
                                continue;
                            }

                            // Duplicate names collapse: notes named A, B and A give the list A, B.
                            var groupNames = studentGroup
                                .Where(n => n.Name.IsNotNullOrWhiteSpace())
                                .Select(n => n.Name)
                                .Distinct()
                                .ToList();

                            // The list replaces the student's groups outright, so any group not
                            // named in this update is dropped.
                            student.Groups = groupNames;
                        }
                        catch (Exception ex)
                        {
                            Log.Event($"Cannot sync live admission groups for student Admissions+ Id '{studentGroup.Key}'", ex, LogLevel.Error);
                        }
                    }

                    // Check if this is allowed
                    if (!Session.IsSyncing)
                    {
                        return;
                    }

                    // Saves the changed Groups of the students loaded above; students skipped
                    // during the loop keep their stored groups.
                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot update live admission group data back to the local database", ex, LogLevel.Error);
            }
        }
    }
}
