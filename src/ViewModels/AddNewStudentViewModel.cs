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
    /// <summary>
    /// A student added by hand: uploaded to the live-sync server, then saved locally. An upload that does not get through
    /// leaves NeedReUploadData set, so the background re-upload sends the student later.
    /// </summary>
    public class AddNewStudentViewModel : BaseViewModel
    {
        private Student _student;

        /// <summary>
        /// The student being added; the dialog fills its fields.
        /// </summary>
        public Student Student
        {
            get => _student;
            set => SetProperty(ref _student, value);
        }

        /// <summary>
        /// Sets what a new student carries besides the form fields: new, to be scored, and the staff who added it.
        /// </summary>
        public void UpdateStudentProperties()
        {
            ErrorMessage = string.Empty;
            try
            {
                Student.IsNewStudent = true;
                Student.IsUpdated = true;
                Student.NeedRecalculateData = true;
                if (Session.CurrentStaff != null)
                {
                    Student.UpdatedByTeacher = Session.CurrentStaff.Email;
                }
                else
                {
                    Student.NeedRebindUpdatedByTeacher = true;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Cannot prepare the new student's data. Please try again.";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Posts the student with its grades and telephones to the live-sync server; on success it takes the server's ids
        /// and times.
        /// </summary>
        public void SaveNewStudentToLiveSync()
        {
            Student.NeedReUploadData = true;
            try
            {
                var body = new Dictionary<string, object>
                {
                    [Constants.API_LIVE_SYNC_STUDENTS] = new[] { EnrolmentProcessViewModel.ToLiveStudent(Student) },
                    [Constants.API_LIVE_SYNC_GRADE_RESULTS] = (Student.GradeResults ?? Enumerable.Empty<GradeResult>()).Select(g => EnrolmentProcessViewModel.ToLiveGradeResult(Student, g)).ToList(),
                    [Constants.API_LIVE_SYNC_TELEPHONES] = (Student.Telephones ?? Enumerable.Empty<Telephone>()).Select(t => EnrolmentProcessViewModel.ToLiveTelephone(Student, t)).ToList()
                };
                var (response, _, message, _) = ApiExtensions.Post<JObject>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_CREATE_NEW_STUDENT, body,
                    new { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret });
                var savedStudent = response?[Constants.API_LIVE_SYNC_STUDENTS]?.FirstOrDefault()?.ToObject<LiveStudent>();
                if (savedStudent?.LiveSyncStudentId == null)
                {
                    Log.Event($"Cannot upload new student {Student.ToLogString}: {message}", LogLevel.Error);
                    return;
                }

                Student.LiveSyncStudentId = savedStudent.LiveSyncStudentId;
                Student.CreatedAt = savedStudent.CreatedAt;
                Student.UpdatedAt = savedStudent.UpdatedAt;
                EnrolmentProcessViewModel.KeepUploadedIds(Student, response);
                Student.NeedReUploadData = false;
                Log.Event($"Uploaded new student {Student.ToLogString}");
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot upload new student {Student.ToLogString}", ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Adds the student and its grade results to the local database.
        /// </summary>
        public void Save()
        {
            ErrorMessage = string.Empty;
            try
            {
                using var dbContext = new DbContext();
                dbContext.Set<Student>().Add(Student);
                foreach (var gradeResult in Student.GradeResults ?? Enumerable.Empty<GradeResult>())
                {
                    gradeResult.ResultableType = Constants.GRADE_RESULT_TYPE_USER;
                    gradeResult.AppResultableId = Student.AppId;
                    gradeResult.LiveSyncStudentId = Student.LiveSyncStudentId;
                    dbContext.Set<GradeResult>().Add(gradeResult);
                }

                if (dbContext.SaveChanges() < 0)
                {
                    ErrorMessage = dbContext.ErrorMessage;
                    return;
                }

                Log.Event("Successfully saved new student " + Student.ToLogString);
            }
            catch (Exception ex)
            {
                ErrorMessage = "Cannot save student " + Student.FullName + ". Please try again.";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
            }
        }
    }
}
