/*
 * Recomputes derived scores and colour flags for students marked for recalculation, copies the
 * results into the in-memory session student lists, and checks sync and server status.
 * CheckNeedRecalculateStudentDataStatus sets Session.IsRecalculatingStudentData before counting
 * flagged students, and RecalculateStudentData runs only while that flag stays set. It checks the
 * flag between students and returns early if the flag is cleared. The remaining methods read
 * stored app settings (cold data age, sync durations) or call the live server on the thread pool
 * and block on the result.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Processes;
using Common;
using Common.Extensions;
using Common.Shared;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;
using Common.ViewModels;
using static AdmissionsPlus.Helpers.Enums;
using AdmissionsPlus.Models.LiveSync;
using System.Threading.Tasks;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Returns false only when an exception is caught, with ErrorMessage set; an empty queue,
        /// an unset flag or an early stop all return true. Students it already processed but has
        /// not yet saved are left to the context without a SaveChanges call when it stops early.
        /// </summary>
        public bool RecalculateStudentData()
        {
            if (!Session.IsRecalculatingStudentData)
            {
                return true;
            }
            try
            {
                using (var db = new DbContext())
                {
                    // Null when no application form is selected, so the first ordering key is
                    // false for every student.
                    var selectedApplicationFormId = Session.CurrentApplicationForm?.AdmissionsPlusId;
                    // Sorting descending on a boolean puts true first, so students of the selected
                    // form come before all others, each group newest-updated first. For example,
                    // with form "A" selected, an A student updated yesterday precedes a B student
                    // updated today.
                    var students = db.Set<Student>()
                        .Where(st => st.NeedRecalculateData != null && st.NeedRecalculateData == true)
                        .OrderByDescending(st => !string.IsNullOrEmpty(selectedApplicationFormId) && st.AdmissionsPlusApplicationFormId == selectedApplicationFormId)
                        .ThenByDescending(st => st.UpdatedAt)
                        .ToList();

                    if (students.Count > 0)
                    {
                        // Related rows for all queued students are loaded in bulk by these id
                        // lists, then filtered in memory per student inside the loop instead of
                        // querying per student.
                        var studentAppIds = students
                            .Where(s => !string.IsNullOrEmpty(s.AppId))
                            .Select(s => s.AppId)
                            .Distinct()
                            .ToList();

                        var admissionPlusApplicationFormIds = students
                            .Where(s => s.AdmissionsPlusApplicationFormId != null)
                            .Select(s => s.AdmissionsPlusApplicationFormId)
                            .Distinct()
                            .ToList();

                        // Only grade results whose resultable type is "User" and that carry an app
                        // id belonging to a queued student are kept.
                        var gradeResults = db.Set<GradeResult>()
                            .Where(g => g.ResultableType == "User" && !string.IsNullOrEmpty(g.AppResultableId) && studentAppIds.Contains(g.AppResultableId))
                            .ToObservableCollection();

                        var references = db.Set<StudentReference>()
                            .Where(sr => studentAppIds.Contains(sr.StudentId))
                            .ToList();

                        var referenceRecords = db.Set<StudentReferenceRecord>()
                            .Where(srr => studentAppIds.Contains(srr.StudentId))
                            .ToList();

                        var subjects = db.Set<Course>()
                            .Where(c => admissionPlusApplicationFormIds.Contains(c.AdmissionsPlusApplicationFormId))
                            .ToList();

                        var studentSubjects = db.Set<StudentCourse>()
                            .Where(sc => studentAppIds.Contains(sc.StudentId))
                            .ToList();

                        var enrolmentSettings = db.Set<EnrolmentSetting>()
                            .Where(e => admissionPlusApplicationFormIds.Contains(e.AdmissionsPlusApplicationFormId))
                            .ToList();

                        // Counts processed students so changes are saved in batches of 10 rather
                        // than once per student.
                        var saveCounter = 0;
                        foreach (var student in students)
                        {
                            // Checked before each student, so clearing the session flag stops the
                            // run within one iteration.
                            if (!Session.IsRecalculatingStudentData)
                            {
                                return true;
                            }
                            // Students with no form id, or the id "0", are skipped and not
                            // counted, so their NeedRecalculateData stays true and they are
                            // selected again on the next run.
                            if (!student.AdmissionsPlusApplicationFormId.IsNullOrWhiteSpace() && student.AdmissionsPlusApplicationFormId != "0")
                            {
                                // The calculation runs on a clone with its related data attached,
                                // and only the chosen result fields are copied back to the tracked
                                // entity below.
                                var clonedStudent = student.Clone();
                                var studentGradeResults = gradeResults
                                    .Where(g => !string.IsNullOrEmpty(g.AppResultableId) && g.AppResultableId == student.AppId)
                                    .ToObservableCollection();
                                clonedStudent.GradeResults = studentGradeResults.Clone();
                                // If several references or reference records exist for one
                                // student, the first one in load order is used.
                                clonedStudent.Reference = references.FirstOrDefault(sr => sr.StudentId == student.AppId).Clone();
                                clonedStudent.ReferenceRecord = referenceRecords.FirstOrDefault(srr => srr.StudentId == student.AppId).Clone();

                                var allStudentSubjects = subjects
                                    .Where(c => c.AdmissionsPlusApplicationFormId == student.AdmissionsPlusApplicationFormId)
                                    .ToList()
                                    .Clone();
                                var recordStudentSubjects = studentSubjects
                                    .Where(sc => sc.StudentId == student.AppId)
                                    .ToList()
                                    .Clone();

                                var enrolmentSetting = enrolmentSettings.FirstOrDefault(e => e.AdmissionsPlusApplicationFormId == student.AdmissionsPlusApplicationFormId).Clone();
                                // StudentProcess computes the derived values on the cloned student
                                // from its form's enrolment setting, that form's full course list
                                // and the student's own course rows.
                                var studentProcess = new StudentProcess(clonedStudent, enrolmentSetting, allStudentSubjects, recordStudentSubjects);
                                studentProcess.UpdateProperties();

                                // Only these five values and the flag are copied back. Any other
                                // changes the process makes to the clone are not carried back to
                                // the tracked entity.
                                student.ColorCoding = clonedStudent.ColorCoding;
                                student.Color = clonedStudent.Color;
                                student.IsRedFlag = clonedStudent.IsRedFlag;
                                student.AveragePointScore = clonedStudent.AveragePointScore;
                                student.TotalPointScore = clonedStudent.TotalPointScore;
                                // Clearing the flag on both objects keeps the stored record from
                                // being selected again once it is saved.
                                student.NeedRecalculateData = clonedStudent.NeedRecalculateData = false;

                                // Pushes the new values into every session list that holds this
                                // student so views show them without a reload.
                                ReUpdateExistingStudentInList(student, clonedStudent);

                                if (!Session.IsRecalculatingStudentData)
                                {
                                    return true;
                                }
                                saveCounter++;
                                // With 25 processed students this saves after the 10th and 20th,
                                // and the trailing save below covers the last 5. With exactly 20,
                                // or with none processed, no extra save is made.
                                if (saveCounter % 10 == 0) { db.SaveChanges(); }
                            }
                        }
                        if (!Session.IsRecalculatingStudentData)
                        {
                            return true;
                        }
                        if (saveCounter % 10 != 0) { db.SaveChanges(); }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Cannot recalculate student data";
                Log.Event("Cannot recalculate student data", ex, SharedEnums.LogLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches entries by AppId in seven session lists and copies the values into every match,
        /// so a student held in several lists is updated in each. ColorCoding and IsRedFlag are
        /// taken from the first argument and the colour and scores from the second.
        /// </summary>
        public void ReUpdateExistingStudentInList(Student student, Student calculatingStudent)
        {
            // The lists are published together by LoadData; before it (the first download) none is shown.
            if (Session.AllStudents == null)
            {
                return;
            }

            Session.AllStudents.ForEach(s =>
            {
                if (s.AppId == student.AppId)
                {
                    s.ColorCoding = student.ColorCoding;
                    // A blank colour falls back to white, and a null red flag becomes false.
                    s.Color = calculatingStudent.Color.IsNullOrWhiteSpace() ? "#FFFFFF" : calculatingStudent.Color;
                    s.IsRedFlag = student.IsRedFlag ?? false;
                    s.AveragePointScore = calculatingStudent.AveragePointScore;
                    s.TotalPointScore = calculatingStudent.TotalPointScore;
                }
            });
            // Only AllStudents is null-checked, so reaching this line relies on the other lists
            // being set whenever AllStudents is.
            Session.PendingStudents.ForEach(s =>
            {
                if (s.AppId == student.AppId)
                {
                    s.ColorCoding = student.ColorCoding;
                    s.Color = calculatingStudent.Color.IsNullOrWhiteSpace() ? "#FFFFFF" : calculatingStudent.Color;
                    s.IsRedFlag = student.IsRedFlag ?? false;
                    s.AveragePointScore = calculatingStudent.AveragePointScore;
                    s.TotalPointScore = calculatingStudent.TotalPointScore;
                }
            });
            Session.DetailsToBeCheckedStudents.ForEach(s =>
            {
                if (s.AppId == student.AppId)
                {
                    s.ColorCoding = student.ColorCoding;
                    s.Color = calculatingStudent.Color.IsNullOrWhiteSpace() ? "#FFFFFF" : calculatingStudent.Color;
                    s.IsRedFlag = student.IsRedFlag ?? false;
                    s.AveragePointScore = calculatingStudent.AveragePointScore;
                    s.TotalPointScore = calculatingStudent.TotalPointScore;
                }
            });
            Session.ReadyToEnrolStudents.ForEach(s =>
            {
                if (s.AppId == student.AppId)
                {
                    s.ColorCoding = student.ColorCoding;
                    s.Color = calculatingStudent.Color.IsNullOrWhiteSpace() ? "#FFFFFF" : calculatingStudent.Color;
                    s.IsRedFlag = student.IsRedFlag ?? false;
                    s.AveragePointScore = calculatingStudent.AveragePointScore;
                    s.TotalPointScore = calculatingStudent.TotalPointScore;
                }
            });
            Session.EnrolledStudents.ForEach(s =>
            {
                if (s.AppId == student.AppId)
                {
                    s.ColorCoding = student.ColorCoding;
                    s.Color = calculatingStudent.Color.IsNullOrWhiteSpace() ? "#FFFFFF" : calculatingStudent.Color;
                    s.IsRedFlag = student.IsRedFlag ?? false;
                    s.AveragePointScore = calculatingStudent.AveragePointScore;
                    s.TotalPointScore = calculatingStudent.TotalPointScore;
                }
            });
            Session.EnrolmentWaitingStudents.ForEach(s =>
            {
                if (s.AppId == student.AppId)
                {
                    s.ColorCoding = student.ColorCoding;
                    s.Color = calculatingStudent.Color.IsNullOrWhiteSpace() ? "#FFFFFF" : calculatingStudent.Color;
                    s.IsRedFlag = student.IsRedFlag ?? false;
                    s.AveragePointScore = calculatingStudent.AveragePointScore;
                    s.TotalPointScore = calculatingStudent.TotalPointScore;
                }
            });
            Session.EnrolmentDeclinedStudents.ForEach(s =>
            {
                if (s.AppId == student.AppId)
                {
                    s.ColorCoding = student.ColorCoding;
                    s.Color = calculatingStudent.Color.IsNullOrWhiteSpace() ? "#FFFFFF" : calculatingStudent.Color;
                    s.IsRedFlag = student.IsRedFlag ?? false;
                    s.AveragePointScore = calculatingStudent.AveragePointScore;
                    s.TotalPointScore = calculatingStudent.TotalPointScore;
                }
            });
        }

        /// <summary>
        /// Returns true only when at least one student is flagged for recalculation. It returns
        /// false when a run is already flagged, when nothing is queued, or on error.
        /// </summary>
        public bool CheckNeedRecalculateStudentDataStatus()
        {
            if (Session.IsRecalculatingStudentData)
            {
                return false;
            }
            // The flag is set before the query and left set on every path here, which is what lets
            // RecalculateStudentData proceed after a true result.
            Session.IsRecalculatingStudentData = true;
            ErrorMessage = string.Empty;
            try
            {
                using (var db = new DbContext())
                {
                    var studentCount = db.Set<Student>().Count(st => st.NeedRecalculateData != null && st.NeedRecalculateData == true);
                    if (studentCount <= 0)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Cannot check student need recalculate data status";
                Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the stored timestamp exists, parses in the exact format and is at
        /// least 24 hours old. A missing setting, an unparsable value or an exception gives false.
        /// </summary>
        public bool CheckNeedReDownloadColdDataStatus()
        {
            try
            {
                using (var db = new DbContext())
                {
                    var lastDownloadedColdDataAtSetting = db.Set<AppSetting>().FirstOrDefault(s => s.Key == "Last Downloaded Cold Data At");
                    if (lastDownloadedColdDataAtSetting != null &&
                        lastDownloadedColdDataAtSetting.Value.IsNotNullOrWhiteSpace() &&
                        DateTime.TryParseExact(lastDownloadedColdDataAtSetting.Value, "yyyy-MM-dd HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime lastDownloadedColdDataAt))
                    {
                        // The trailing Z is matched as a literal and DateTimeStyles.None applies
                        // no UTC conversion, so the parsed value is compared directly with local
                        // time. A stamp 25 hours earlier yields true, and one 23 hours earlier
                        // yields false.
                        return DateTime.Now - lastDownloadedColdDataAt >= TimeSpan.FromHours(24);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Event("Cannot check need re-download cold data status", ex, SharedEnums.LogLevel.Error);
            }
            return false;
        }

        /// <summary>
        /// Reads all settings once and fills the four session durations. A missing or unparsable
        /// key sets its duration to null. If the context reports an error, ErrorMessage is set and
        /// the session values keep their previous contents.
        /// </summary>
        public void LoadSyncDuration()
        {
            try
            {
                using (DbContext db = new DbContext())
                {
                    if (db.HasError)
                    {
                        ErrorMessage = db.ErrorMessage;
                        return;
                    }
                    var settings = db.Set<AppSetting>().ToList();
                    Session.InitialSyncDurationSeconds = GetSettingAsDouble(settings, "Initial Sync Duration Seconds");
                    Session.HotSyncDurationSeconds = GetSettingAsDouble(settings, "Hot Sync Duration Seconds");
                    Session.WarmSyncDurationSeconds = GetSettingAsDouble(settings, "Warm Sync Duration Seconds");
                    Session.ColdSyncDurationSeconds = GetSettingAsDouble(settings, "Cold Sync Duration Seconds");
                }
            }
            catch (Exception ex)
            {
                Log.Event("Cannot load sync duration data", ex, SharedEnums.LogLevel.Error);
            }
        }

        /// <summary>
        /// If a key appears more than once, the first match wins. Parsing uses the invariant
        /// culture, so "1.5" gives 1.5 under any locale, while "1,5" fails under NumberStyles.Float
        /// and yields null.
        /// </summary>
        private double? GetSettingAsDouble(List<AppSetting> settings, string key)
        {
            string value = settings.FirstOrDefault(s => s.Key == key)?.Value;
            if (string.IsNullOrWhiteSpace(value)) return null;
            if (!double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double result)) return null;
            return result;
        }

        public bool CheckAdmissionsPlusServerStatus()
        {
            try
            {
                // The API key and secret are passed as the query parameters of the status request.
                var queryParams = new { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret };
                // The request runs on the thread pool and is waited on synchronously. Reading
                // Result blocks the caller until the request finishes, and failures
                // inside the task arrive as an AggregateException in the catch below.
                var task = Task.Run(() =>
                {
                    return ApiExtensions.Get<Models.App.AdmissionsPlusStatus>(Session.SchoolLiveSyncApiUrl,
                        Constants.API_LIVE_ADMISSIONS_PLUS_SERVER_STATUS,
                        queryParams);
                });

                var checkAdmissionsPlusServerStatusResponse = task.Result;
                var admissionsPlusStatus = checkAdmissionsPlusServerStatusResponse.Item1;

                // A null payload means the request failed, and it is reported as
                // the server not being ready.
                if (admissionsPlusStatus == null)
                {
                    Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                    return false;
                }

                // Only an IsReady value that converts to true reports the server as ready; any
                // other value returns false.
                if (admissionsPlusStatus.IsReady.ToBoolean() == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those wrapped by task.Result, set ErrorMessage and report
                // the server as not ready.
                ErrorMessage = "Cannot check Admissions+ server status";
                Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Rates the live server by how long a ping takes and stores the rating in
        /// ServerConnectionStrength. The return value tells whether the ping succeeded.
        /// </summary>
        public bool CheckLiveServerStatus()
        {
            // A check already in progress makes this call return true at once, without touching
            // ServerConnectionStrength.
            if (_isCheckingLiveServerStatus)
            {
                return true;
            }

            // The strength reads Disconnected for the whole time the ping is pending and stays
            // Disconnected on every failure path.
            ServerConnectionStrength = ServerConnectionStrength.Disconnected;
            try
            {
                _isCheckingLiveServerStatus = true;
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var task = Task.Run(() => Session.SchoolLiveSyncApiUrl.Ping());
                // Only a status code whose text starts with "2" counts as success. A null code or
                // any other status marks the server disconnected and logs the second tuple value.
                if (task.Result.Item1 == null || !task.Result.Item1.Value.ToString().StartsWith("2"))
                {
                    ServerConnectionStrength = ServerConnectionStrength.Disconnected;
                    ErrorMessage = "Something went wrong with the API";
                    Log.Event($"{ErrorMessage}: {task.Result.Item2}", SharedEnums.LogLevel.Error);
                    // The guard is cleared on each exit path so later checks can run.
                    _isCheckingLiveServerStatus = false;
                    return false;
                }

                stopwatch.Stop();
                // The time includes thread-pool scheduling as well as the request. For example,
                // 2.5 seconds rates Excellent, 7 seconds Fair and 12 seconds Poor, with exactly 3
                // or 10 seconds falling into the better band.
                double elapsedSeconds = stopwatch.Elapsed.TotalSeconds;
                if (elapsedSeconds <= 3)
                {
                    ServerConnectionStrength = ServerConnectionStrength.Excellent;
                }
                else if (elapsedSeconds <= 10)
                {
                    ServerConnectionStrength = ServerConnectionStrength.Fair;
                }
                else
                {
                    ServerConnectionStrength = ServerConnectionStrength.Poor;
                }
            }
            catch (Exception ex)
            {
                ServerConnectionStrength = ServerConnectionStrength.Disconnected;
                _isCheckingLiveServerStatus = false;
                ErrorMessage = "Cannot check live server status data";
                Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
                return false;
            }
            _isCheckingLiveServerStatus = false;
            return true;
        }
    }
}
