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
        /// Posts the student's profile, status and courses (and, when enrolling, classes) as Save is about to store them.
        /// A refusal from the server sets ErrorCode and ErrorMessage (e100/e101 ask for a reload); an upload that does not
        /// get through leaves NeedReUploadData set for the background re-upload, and the local save goes on.
        /// </summary>
        public void SaveStudentDataToLiveSync(bool isUpdateStudentToLiveSync)
        {
            ErrorMessage = string.Empty;
            ErrorCode = string.Empty;
            Student.NeedReUploadData = true;
            try
            {
                var liveStudent = ToLiveStudent(Student);
                liveStudent.FormGroupId = FormGroups?.FirstOrDefault(x => x.IsSelected)?.AdmissionsPlusId;
                liveStudent.UpdatedByTeacher = Session.CurrentStaff?.Email ?? Student.UpdatedByTeacher;
                if (isUpdateStudentToLiveSync)
                {
                    liveStudent.EnrolledByTeacher = Session.CurrentStaff?.Email ?? Student.EnrolledByTeacher;
                }

                // The classes Save enrols: selected, valid classes of selected courses, each once.
                var enrolledClasses = SelectedCourses.Where(c => c.Blocks?.Count > 0).OrderBy(c => c.DisplayName)
                    .SelectMany(c => c.Blocks.SelectMany(b => b.Classes).Where(cl => !cl.IsInvalid && cl.IsSelected).Select(cl => (Course: c, Class: cl)))
                    .GroupBy(x => x.Class.AdmissionsPlusId).Select(g => g.First()).ToList();
                var courses = OfferListCourses.Select(c => (c.AdmissionsPlusId, Status: Constants.STUDENT_COURSE_STATUS_OFFER_LIST))
                    .Concat(WaitingListCourses.Select(c => (c.AdmissionsPlusId, Status: StudentCourses.FirstOrDefault(sc => sc.AdmissionsPlusCourseId == c.AdmissionsPlusId
                                && (sc.Status == Constants.STUDENT_COURSE_STATUS_WAITING_LIST || sc.Status == Constants.STUDENT_COURSE_STATUS_WAITING_TO_ENROL))?.Status
                            ?? (c.IsAddedToWaitingList ? Constants.STUDENT_COURSE_STATUS_WAITING_LIST : null)))
                        .Where(c => c.Status != null))
                    .Concat(ConfirmCourses.Select(c => (c.AdmissionsPlusId, Status: Constants.STUDENT_COURSE_STATUS_SELECTED_TO_ENROL)))
                    .Concat(enrolledClasses.Select(x => x.Course.AdmissionsPlusId).Distinct().Select(id => (AdmissionsPlusId: id, Status: Constants.STUDENT_COURSE_STATUS_ENROLLED)));

                var body = new Dictionary<string, object>
                {
                    [Constants.API_LIVE_SYNC_STUDENTS] = new[] { liveStudent },
                    [Constants.API_LIVE_SYNC_STUDENT_COURSES] = courses.Select(c =>
                    {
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
                    }).ToList()
                };
                if (isUpdateStudentToLiveSync)
                {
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

                var (response, _, message, _) = ApiExtensions.Post<JObject>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_SUBMIT_STUDENT_DETAIL, body,
                    new { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret });

                // The server refuses a change it can't take (e.g. e100: changed by another teacher, e101: class full).
                if (((string)response?["error_code"]).IsNotNullOrWhiteSpace())
                {
                    ErrorCode = (string)response["error_code"];
                    ErrorMessage = (string)response["message"] ?? $"Cannot save {Student.FullName}'s information ({ErrorCode})";
                    Log.Event($"Upload of student {Student.ToLogString} refused: {ErrorCode} {ErrorMessage}", LogLevel.Warning);
                    return;
                }

                var savedStudent = response?[Constants.API_LIVE_SYNC_STUDENTS]?.FirstOrDefault()?.ToObject<LiveStudent>();
                if (savedStudent?.LiveSyncStudentId == null)
                {
                    Log.Event($"Cannot upload student {Student.ToLogString}: {message}", LogLevel.Error);
                    return;
                }

                Student.LiveSyncStudentId = savedStudent.LiveSyncStudentId;
                Student.UpdatedAt = savedStudent.UpdatedAt;
                Student.NeedReUploadData = false;
                Log.Event($"Uploaded student {Student.ToLogString}");
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot upload student {Student.ToLogString}", ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// The student's fields under the live-sync server's names, as a download brings them.
        /// </summary>
        public static LiveStudent ToLiveStudent(Student student)
        {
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
