/*
 * Uploads the student being edited to the live-sync server ahead of the local save, and maps local
 * grades, telephones and students to the server's shapes. SaveStudentDataToLiveSync builds one
 * request from the view model's course lists, the timetable's chosen classes, the grades and the
 * telephones, posts it, and on success copies the returned ids onto the student. It also keeps the
 * returned course and class rows in two fields for a later step. KeepUploadedIds matches answered
 * grades and telephones to local ones by position, and AddNewStudentViewModel's upload uses it
 * too. SaveUploadedIds reads the ids an upload put on Student, so it only has something new to
 * store after a successful SaveStudentDataToLiveSync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.ViewModels;
using Newtonsoft.Json.Linq;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentProcessViewModel : BaseViewModel
    {
        /// <summary>
        /// The course and class rows the last upload answered, with the server's ids; Save gives them to the rows it stores.
        /// </summary>
        private List<LiveStudentCourse> _uploadedStudentCourses = new List<LiveStudentCourse>();
        /// <summary>
        /// The class rows answered by the server. Like the course list above, a successful upload
        /// replaces it; a refused or failed upload leaves the previous contents in place.
        /// </summary>
        private List<LiveStudentClass> _uploadedStudentClasses = new List<LiveStudentClass>();

        /// <summary>
        /// Posts the student's profile, status, courses (and, when enrolling, classes), grades and telephones as Save is
        /// about to store them, with what Save removes as deleted objects, and keeps the ids the server answers. A refusal
        /// from the server sets ErrorCode and ErrorMessage (e100/e101 ask for a reload); an upload that does not get through
        /// leaves NeedReUploadData set for the background re-upload, and the local save goes on.
        /// </summary>
        public void SaveStudentDataToLiveSync(bool isUpdateStudentToLiveSync)
        {
            ErrorMessage = string.Empty;
            ErrorCode = string.Empty;
            // This is set before anything is sent, so every exit other than full success leaves
            // the flag on: a refusal, a reply without a student, or an exception.
            Student.NeedReUploadData = true;
            try
            {
                var liveStudent = ToLiveStudent(Student);
                // The form group sent is the one picked in the dialog, not the stored one
                // ToLiveStudent copied. With none picked it becomes null.
                liveStudent.FormGroupId = FormGroups?.FirstOrDefault(x => x.IsSelected)?.AdmissionsPlusId;
                // When no staff member is signed in, the teacher already stored on the student is
                // sent instead.
                liveStudent.UpdatedByTeacher = Session.CurrentStaff?.Email ?? Student.UpdatedByTeacher;
                // Only an enrolling upload names the enrolling teacher, carries classes and
                // reports un-enrolled classes as deleted.
                if (isUpdateStudentToLiveSync)
                {
                    liveStudent.EnrolledByTeacher = Session.CurrentStaff?.Email ?? Student.EnrolledByTeacher;
                }

                // The classes Save enrols: selected, valid classes of selected courses, each once.
                var enrolledClasses = SelectedCourses.Where(c => c.Blocks?.Count > 0).OrderBy(c => c.DisplayName)
                    .SelectMany(c => c.Blocks.SelectMany(b => b.Classes).Where(cl => !cl.IsInvalid && cl.IsSelected).Select(cl => (Course: c, Class: cl)))
                    .GroupBy(x => x.Class.AdmissionsPlusId).Select(g => g.First()).ToList();
                // Pairs each course id with the status it is sent under, so a course can appear
                // more than once. For example, a confirmed course with a class chosen yields a
                // selected-to-enrol pair and an enrolled pair. Waiting-list courses keep the
                // stored waiting-list or waiting-to-enrol status, and a course newly added to the
                // waiting list defaults to waiting list.
                var courses = OfferListCourses.Select(c => (c.AdmissionsPlusId, Status: Constants.STUDENT_COURSE_STATUS_OFFER_LIST))
                    .Concat(WaitingListCourses.Where(c => c.IsAddedToWaitingList).Select(c => (c.AdmissionsPlusId, Status: StudentCourses.FirstOrDefault(sc => sc.AdmissionsPlusCourseId == c.AdmissionsPlusId
                                && (sc.Status == Constants.STUDENT_COURSE_STATUS_WAITING_LIST || sc.Status == Constants.STUDENT_COURSE_STATUS_WAITING_TO_ENROL))?.Status
                            ?? Constants.STUDENT_COURSE_STATUS_WAITING_LIST)))
                    .Concat(ConfirmCourses.Select(c => (c.AdmissionsPlusId, Status: Constants.STUDENT_COURSE_STATUS_SELECTED_TO_ENROL)))
                    .Concat(enrolledClasses.Select(x => x.Course.AdmissionsPlusId).Distinct().Select(id => (AdmissionsPlusId: id, Status: Constants.STUDENT_COURSE_STATUS_ENROLLED)))
                    .ToList();

                // What Save removes: stored rows of these lists the body no longer holds (offers only where Save looks at
                // them), un-enrolled classes when enrolling, and the grades and telephones deleted since the last save.
                var listStatuses = new[] { Constants.STUDENT_COURSE_STATUS_OFFER_LIST, Constants.STUDENT_COURSE_STATUS_WAITING_LIST, Constants.STUDENT_COURSE_STATUS_WAITING_TO_ENROL, Constants.STUDENT_COURSE_STATUS_SELECTED_TO_ENROL, Constants.STUDENT_COURSE_STATUS_ENROLLED };
                // A stored row is removed when its exact (course, status) pair is missing from
                // courses. For example, a stored waiting-list row for a course since moved to
                // confirmed sends its live-sync id as deleted. A grade or telephone counts as
                // deleted when its id was present before the edit and is absent now. Notices that
                // end up with no ids are dropped.
                var deletedObjects = new List<DeletedObject>
                {
                    Deleted(Constants.DELETED_OBJECT_TYPE_STUDENT_COURSE, StudentCourses.Where(sc => listStatuses.Contains(sc.Status) && !courses.Contains((sc.AdmissionsPlusCourseId, sc.Status))
                        && (sc.Status != Constants.STUDENT_COURSE_STATUS_OFFER_LIST || sc.Course != null && sc.Course.IfHideRejected != true)).Select(sc => sc.LiveSyncStudentCourseId)),
                    Deleted(Constants.DELETED_OBJECT_TYPE_STUDENT_CLASS, isUpdateStudentToLiveSync ? EnrolledStudentClassOfCurrentStudent.Where(sc => !enrolledClasses.Any(x => x.Class.AdmissionsPlusId == sc.AdmissionsPlusClassId)).Select(sc => sc.LiveSyncStudentClassId) : null),
                    Deleted(Constants.DELETED_OBJECT_TYPE_GRADE, BeforeSaveStudent?.GradeResults?.Select(g => g.LiveSyncGradeResultId).Except(Student.GradeResults?.Select(g => g.LiveSyncGradeResultId) ?? Enumerable.Empty<string>())),
                    Deleted(Constants.DELETED_OBJECT_TYPE_TELEPHONE, BeforeSaveStudent?.Telephones?.Select(t => t.LiveSyncTelephoneId).Except(Student.Telephones?.Select(t => t.LiveSyncTelephoneId) ?? Enumerable.Empty<string>()))
                }.Where(d => d.DeletedObjectIds.Count > 0).ToList();

                var body = new Dictionary<string, object>
                {
                    [Constants.API_LIVE_SYNC_STUDENTS] = new[] { liveStudent },
                    [Constants.API_LIVE_SYNC_STUDENT_COURSES] = courses.Select(c =>
                    {
                        // Matching on both course and status lets an existing row keep its
                        // live-sync id, position and test status. A pair with no stored row goes
                        // without ids.
                        var studentCourse = StudentCourses.FirstOrDefault(sc => sc.AdmissionsPlusCourseId == c.AdmissionsPlusId && sc.Status == c.Status);
                        return new LiveStudentCourse
                        {
                            LiveSyncStudentCourseId = studentCourse?.LiveSyncStudentCourseId,
                            LiveSyncStudentId = Student.LiveSyncStudentId,
                            AdmissionsPlusStudentCourseId = studentCourse?.AdmissionsPlusId,
                            AdmissionsPlusStudentId = Student.AdmissionsPlusId,
                            AdmissionsPlusCourseId = c.AdmissionsPlusId,
                            Status = c.Status,
                            Position = studentCourse?.Position,
                            TestStatus = studentCourse?.TestStatus
                        };
                    }).ToList(),
                    [Constants.API_LIVE_SYNC_GRADE_RESULTS] = (Student.GradeResults ?? Enumerable.Empty<GradeResult>()).Select(g => ToLiveGradeResult(Student, g)).ToList(),
                    [Constants.API_LIVE_SYNC_TELEPHONES] = (Student.Telephones ?? Enumerable.Empty<Telephone>()).Select(t => ToLiveTelephone(Student, t)).ToList()
                };
                // The deleted-objects key is added only when there is something to delete.
                if (deletedObjects.Count > 0)
                {
                    body[Constants.API_LIVE_SYNC_DELETED_OBJECTS] = deletedObjects;
                }
                if (isUpdateStudentToLiveSync)
                {
                    // Each enrolled class reuses the ids of the student's stored enrolled row for
                    // that class, if one exists.
                    body[Constants.API_LIVE_SYNC_STUDENT_CLASSES] = enrolledClasses.Select(x =>
                    {
                        var studentClass = AllStudentClassOfCurrentStudent?.FirstOrDefault(sc => sc.AdmissionsPlusClassId == x.Class.AdmissionsPlusId && sc.Status == Constants.STUDENT_COURSE_STATUS_ENROLLED);
                        return new LiveStudentClass
                        {
                            LiveSyncStudentClassId = studentClass?.LiveSyncStudentClassId,
                            LiveSyncStudentId = Student.LiveSyncStudentId,
                            AdmissionsPlusStudentClassId = studentClass?.AdmissionsPlusId,
                            AdmissionsPlusStudentId = Student.AdmissionsPlusId,
                            AdmissionsPlusClassId = x.Class.AdmissionsPlusId,
                            Status = Constants.STUDENT_COURSE_STATUS_ENROLLED
                        };
                    }).ToList();
                }

                // Of the tuple Post returns, only the parsed reply and the message are used; the
                // message is only logged.
                var (response, _, message, _) = ApiExtensions.Post<JObject>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_SUBMIT_STUDENT_DETAIL, body,
                    new { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret });

                // The server refuses a change it can't take (e.g. e100: changed by another teacher, e101: class full).
                if (((string)response?["error_code"]).IsNotNullOrWhiteSpace())
                {
                    // On a refusal nothing from the reply is kept and NeedReUploadData stays set.
                    // The caller reads ErrorCode to decide what to do next.
                    ErrorCode = (string)response["error_code"];
                    // When the server sends no message, a text naming the student and the code is
                    // used instead.
                    ErrorMessage = (string)response["message"] ?? $"Cannot save {Student.FullName}'s information ({ErrorCode})";
                    Log.Event($"Upload of student {Student.ToLogString} refused: {ErrorCode} {ErrorMessage}", LogLevel.Warning);
                    return;
                }

                // A reply without a student id counts as not getting through. It is logged only,
                // ErrorMessage stays empty, and the flag stays set for the background re-upload.
                var savedStudent = response?[Constants.API_LIVE_SYNC_STUDENTS]?.FirstOrDefault()?.ToObject<LiveStudent>();
                if (savedStudent?.LiveSyncStudentId == null)
                {
                    Log.Event($"Cannot upload student {Student.ToLogString}: {message}", LogLevel.Error);
                    return;
                }

                // CreatedAt is not taken here, unlike the new-student upload.
                Student.LiveSyncStudentId = savedStudent.LiveSyncStudentId;
                Student.UpdatedAt = savedStudent.UpdatedAt;
                // The reply is known to be non-null here. A missing key gives an empty list, which
                // clears the rows kept from an earlier upload.
                _uploadedStudentCourses = response[Constants.API_LIVE_SYNC_STUDENT_COURSES]?.ToObject<List<LiveStudentCourse>>() ?? new List<LiveStudentCourse>();
                _uploadedStudentClasses = response[Constants.API_LIVE_SYNC_STUDENT_CLASSES]?.ToObject<List<LiveStudentClass>>() ?? new List<LiveStudentClass>();
                // Grade and telephone ids are taken after LiveSyncStudentId is set, because
                // KeepUploadedIds copies that id onto each row.
                KeepUploadedIds(Student, response);
                // The flag is cleared last, so an exception while reading ids keeps the student
                // queued for re-upload.
                Student.NeedReUploadData = false;
                Log.Event($"Uploaded student {Student.ToLogString}");
            }
            catch (Exception ex)
            {
                // Exceptions are only logged and ErrorMessage stays empty, so the caller goes on
                // with the local save.
                Log.Event($"Cannot upload student {Student.ToLogString}", ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Stores on the student's rows the server's ids the last upload answered, for the background re-upload, which
        /// uploads without a Save after it.
        /// </summary>
        public void SaveUploadedIds()
        {
            try
            {
                using (var dbContext = new DbContext())
                {
                    KeepStoredRows(dbContext);
                    // Stored rows are found by local AppId, and only ids that are still null are
                    // filled (??=), so ids already stored are kept.
                    var gradeResultIds = (Student.GradeResults ?? Enumerable.Empty<GradeResult>()).Select(g => g.AppId).ToList();
                    foreach (var gradeResult in dbContext.Set<GradeResult>().Where(g => gradeResultIds.Contains(g.AppId)).ToList())
                    {
                        gradeResult.LiveSyncStudentId ??= Student.LiveSyncStudentId;
                        // First always finds a match, because the AppIds searched for were taken
                        // from Student.GradeResults itself.
                        gradeResult.LiveSyncGradeResultId ??= Student.GradeResults.First(g => g.AppId == gradeResult.AppId).LiveSyncGradeResultId;
                    }
                    var telephoneIds = (Student.Telephones ?? Enumerable.Empty<Telephone>()).Select(t => t.AppId).ToList();
                    foreach (var telephone in dbContext.Set<Telephone>().Where(t => telephoneIds.Contains(t.AppId)).ToList())
                    {
                        telephone.LiveSyncStudentId ??= Student.LiveSyncStudentId;
                        // As with grades, the AppId came from Student.Telephones, so First has a
                        // match.
                        telephone.LiveSyncTelephoneId ??= Student.Telephones.First(t => t.AppId == telephone.AppId).LiveSyncTelephoneId;
                    }
                    // The number of rows written is not checked; only a thrown failure reaches the
                    // log below.
                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot store the uploaded ids of student {Student.ToLogString}", ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Gives the student's grades and telephones the server's ids of the records answered for them, in the order sent.
        /// </summary>
        public static void KeepUploadedIds(Student student, JObject response)
        {
            // The response must be non-null, and callers pass it only after a student id was found
            // in it. Absent arrays give empty lists, so nothing changes.
            var gradeResults = response[Constants.API_LIVE_SYNC_GRADE_RESULTS]?.ToObject<List<LiveGradeResult>>() ?? new List<LiveGradeResult>();
            // Zip pairs rows by position and stops at the shorter list. If three grades are sent
            // and two answered, the third keeps its old ids.
            foreach (var (gradeResult, saved) in (student.GradeResults ?? Enumerable.Empty<GradeResult>()).Zip(gradeResults))
            {
                gradeResult.LiveSyncGradeResultId = saved.LiveSyncGradeResultId;
                // This copies the student's live-sync id, which callers set from the reply before
                // calling.
                gradeResult.LiveSyncStudentId = student.LiveSyncStudentId;
            }
            var telephones = response[Constants.API_LIVE_SYNC_TELEPHONES]?.ToObject<List<LiveTelephone>>() ?? new List<LiveTelephone>();
            // Telephones are paired by position in the same way, so the reply must list them in
            // the order sent.
            foreach (var (telephone, saved) in (student.Telephones ?? Enumerable.Empty<Telephone>()).Zip(telephones))
            {
                telephone.LiveSyncTelephoneId = saved.LiveSyncTelephoneId;
                telephone.LiveSyncStudentId = student.LiveSyncStudentId;
            }
        }

        /// <summary>
        /// A student's grade under the live-sync server's names, as Save stores it.
        /// </summary>
        public static LiveGradeResult ToLiveGradeResult(Student student, GradeResult gradeResult)
        {
            // A grade never uploaded goes with a null live-sync id. The resultable id and type tie
            // the grade to this student.
            return new LiveGradeResult
            {
                LiveSyncGradeResultId = gradeResult.LiveSyncGradeResultId,
                LiveSyncStudentId = student.LiveSyncStudentId,
                AdmissionsPlusGradeResultId = gradeResult.AdmissionsPlusId,
                AdmissionsPlusResultableId = student.AdmissionsPlusId,
                ResultableType = Constants.GRADE_RESULT_TYPE_USER,
                Type = gradeResult.Type,
                Title = gradeResult.Title,
                QualificationLevel = gradeResult.QualificationLevel,
                Grade = gradeResult.Grade,
                Status = gradeResult.Status,
                ReceivedDate = gradeResult.ReceivedDate,
                GradeByReferee = gradeResult.GradeByReferee,
                IfTaken = gradeResult.IfTaken,
                AwardCount = gradeResult.AwardCount
            };
        }

        /// <summary>
        /// A student's telephone under the live-sync server's names, as Save stores it.
        /// </summary>
        public static LiveTelephone ToLiveTelephone(Student student, Telephone telephone)
        {
            // A telephone never uploaded goes with a null live-sync id; the student's ids link it
            // to its owner.
            return new LiveTelephone
            {
                LiveSyncTelephoneId = telephone.LiveSyncTelephoneId,
                LiveSyncStudentId = student.LiveSyncStudentId,
                AdmissionsPlusTelephoneId = telephone.AdmissionsPlusId,
                AdmissionsPlusStudentId = student.AdmissionsPlusId,
                Number = telephone.Number,
                Type = telephone.Type,
                IsPrimary = telephone.IsPrimary,
                IsMain = telephone.IsMain
            };
        }

        // A deleted-objects notice of the given type naming the stored ids (rows never uploaded have none).
        private static DeletedObject Deleted(string objectType, IEnumerable<string> ids)
        {
            // Null and blank ids are dropped and duplicates removed. A null list, such as the
            // classes of a non-enrolling upload or the grades without a BeforeSaveStudent, gives
            // an empty notice that the caller filters out.
            return new DeletedObject { ObjectType = objectType, DeletedObjectIds = (ids ?? Enumerable.Empty<string>()).Where(id => id.IsNotNullOrWhiteSpace()).Distinct().ToList() };
        }

        /// <summary>
        /// The student's fields under the live-sync server's names, as a download brings them.
        /// </summary>
        public static LiveStudent ToLiveStudent(Student student)
        {
            // FormGroupId here is the stored group, which SaveStudentDataToLiveSync overrides.
            // IsUpdatedByWeb is always sent as false.
            return new LiveStudent
            {
                LiveSyncStudentId = student.LiveSyncStudentId,
                AdmissionsPlusStudentId = student.AdmissionsPlusId,
                AdmissionsPlusApplicationFormId = student.AdmissionsPlusApplicationFormId,
                FormGroupId = student.AdmissionsPlusFormGroupId,
                EnrollmentStatus = student.EnrollmentStatus,
                ApplicationStatus = student.ApplicationStatus,
                ProofOfGrades = student.ProofOfGrades.CleanList(),
                GeneralNotes = student.GeneralNotes,
                LegalForename = student.LegalForename,
                LegalSurname = student.LegalSurname,
                Internal = student.Internal,
                PreferredForename = student.PreferredForename,
                PreferredSurname = student.PreferredSurname,
                Birthday = student.Birthday,
                Gender = student.Gender,
                CurrentSchoolName = student.CurrentSchoolName,
                Email = student.Email,
                EnrolledByTeacher = student.EnrolledByTeacher,
                UpdatedByTeacher = student.UpdatedByTeacher,
                IsUpdatedByWeb = false
            };
        }
    }
}
