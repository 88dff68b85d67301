/*
 * Copies the edited in-memory Student onto its stored row and brings the student's stored rows in
 * line with the view model's lists: offer, waiting-list, selected_to_enrol and enrolled course
 * rows, enrolled class rows, phones, selectable property answers and grades. Save stages every add
 * and remove on one context and writes them with a first SaveChanges. KeepStoredRows then reloads
 * the stored course and class rows into StudentCourses, _enrolledStudentCourses,
 * AllStudentClassOfCurrentStudent and EnrolledStudentClassOfCurrentStudent, and a second
 * SaveChanges writes the sync ids it filled in. The next Save judges what is new and what to
 * remove from those reloaded lists, so this order is needed. Failures are logged and reported
 * through ErrorMessage, not thrown.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using static Common.Shared.SharedEnums;
using Common.ViewModels;

#endregion

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentProcessViewModel : BaseViewModel
    {
        /// <summary>
        /// isEnrol only decides whether enrolled class rows are written and whether the enrolling
        /// teacher is recorded. Course rows of every status are reconciled either way.
        /// </summary>
        public void Save(bool isEnrol = true)
        {
            // Both are cleared first so a message from an earlier failed save does not outlive a
            // successful one. ErrorCode is only cleared here.
            ErrorMessage = string.Empty;
            ErrorCode = string.Empty;
            try
            {
                // Adds and removes below are only staged on this context. An exception before the
                // first SaveChanges therefore writes nothing.
                using (var dbContext = new DbContext(null))
                {
                    // The stored row is found by AppId, and fields are copied onto it one by one
                    // rather than attaching the in-memory Student.
                    var existingStudent = dbContext.Set<Student>().FirstOrDefault(s => s.AppId == Student.AppId);
                    // With no stored row the method returns before any change is staged.
                    if (existingStudent == null)
                    {
                        ErrorMessage = "Unexpected error while loading student data. Please try again";
                        Log.Event(ErrorMessage, LogLevel.Error);
                        return;
                    }

                    // Offers for courses that hide rejected entries, or with no loaded Course, are
                    // left out, so they are never removed below.
                    var studentCourseOffers = StudentCourses.Where(x => 
                        x.Status == "offer" &&
                        x.Course != null && x.Course.IfHideRejected != true) .ToList();

                    // Both waiting statuses form one group. These lists are snapshots of
                    // StudentCourses taken before any row is added, so rows added below never
                    // appear in them.
                    var studentCourseWaitings = StudentCourses.Where(x => x.Status == "waiting list" || x.Status == "waiting_to_enrol").ToList();

                    // Snapshot of the rows selected to enrol, used to tell which confirm courses
                    // already have a row and which rows are no longer wanted.
                    var studentCourseConfirms = StudentCourses.Where(x => x.Status == "selected_to_enrol").ToList();

                    // Takes the first form group marked selected_to_enrol. If there is none, the
                    // id is null and both the stored row and Student lose their form group.
                    var updatedFormGroupId = FormGroups.FirstOrDefault(x => x.Status == "selected_to_enrol")
                        ?.AdmissionsPlusId;

                    existingStudent.LegalForename = Student.LegalForename;
                    existingStudent.LegalSurname = Student.LegalSurname;
                    existingStudent.Birthday = Student.Birthday;
                    existingStudent.PreferredForename = Student.PreferredForename;
                    existingStudent.PreferredSurname = Student.PreferredSurname;
                    existingStudent.Gender = Student.Gender;
                    existingStudent.AdmissionsPlusFormGroupId = Student.AdmissionsPlusFormGroupId = updatedFormGroupId;
                    existingStudent.GeneralNotes = Student.GeneralNotes;
                    existingStudent.ProofOfGrades = Student.ProofOfGrades.CleanList();
                    existingStudent.IsUpdated = Student.IsUpdated = true;
                    existingStudent.IsUpdatedByWeb = false;
                    existingStudent.Color = Student.Color;
                    existingStudent.ColorCoding = Student.ColorCoding;
                    existingStudent.IsRedFlag = Student.IsRedFlag;
                    existingStudent.TotalPointScore = Student.TotalPointScore;
                    existingStudent.AveragePointScore = Student.AveragePointScore;

                    // Checks the whole of StudentCourses, not the filtered offers. An offer on a
                    // course that hides rejected entries still counts as existing, so it is not
                    // added twice.
                    foreach (var offerListCourse in this.OfferListCourses)
                    {
                        if (StudentCourses.FirstOrDefault(x => x.Status == "offer" && x.AdmissionsPlusCourseId == offerListCourse.AdmissionsPlusId) == null)
                        {
                            dbContext.Set<StudentCourse>().Add(new StudentCourse()
                            {
                                AdmissionsPlusId = null,
                                Status = "offer",
                                LiveSyncStudentId = Student.LiveSyncStudentId,
                                AdmissionsPlusStudentId = Student.AdmissionsPlusId,
                                StudentId = Student.AppId,
                                AdmissionsPlusCourseId = offerListCourse.AdmissionsPlusId
                            });
                        }
                    }

                    // Example: the snapshot holds offers for courses A and B and OfferListCourses
                    // holds B and C. C gets a new row above, and A is listed here for removal.
                    var removedOfferListCourseIds = studentCourseOffers
                        .Where(c => !this.OfferListCourses.Select(t => t.AdmissionsPlusId).Contains(c.AdmissionsPlusCourseId))
                        .Select(c => c.AdmissionsPlusCourseId).ToList();
                    // Deletion reads stored rows, not the snapshot, so every stored offer row of
                    // this student for a removed course id goes, duplicates included.
                    foreach (StudentCourse offer in dbContext.Set<StudentCourse>()
                                 .Where(sc => sc.StudentId == Student.AppId && removedOfferListCourseIds.Any(c => c == sc.AdmissionsPlusCourseId) && sc.Status == "offer")
                                 .ToList())
                        dbContext.Set<StudentCourse>().Remove(offer);


                    // Only courses flagged IsAddedToWaitingList get a row. A course in the list
                    // without the flag is treated as absent.
                    foreach (var waitingListCourse in this.WaitingListCourses)
                    {
                        if (studentCourseWaitings.FirstOrDefault(x => x.AdmissionsPlusCourseId == waitingListCourse.AdmissionsPlusId) == null && waitingListCourse.IsAddedToWaitingList)
                        {
                            dbContext.Set<StudentCourse>().Add(new StudentCourse()
                            {
                                AdmissionsPlusId = null,
                                Status = "waiting list",
                                LiveSyncStudentId = Student.LiveSyncStudentId,
                                AdmissionsPlusStudentId = Student.AdmissionsPlusId,
                                StudentId = Student.AppId,
                                AdmissionsPlusCourseId = waitingListCourse.AdmissionsPlusId
                            });
                        }
                    }
                    // The same flag filter is applied here, so a course left in WaitingListCourses
                    // but unflagged has its waiting row removed.
                    var removedWaitingListCourseIds = studentCourseWaitings
                        .Where(c => !this.WaitingListCourses.Where(t => t.IsAddedToWaitingList).Select(t => t.AdmissionsPlusId).Contains(c.AdmissionsPlusCourseId))
                        .Select(c => c.AdmissionsPlusCourseId).ToList();
                    // Rows with status "waiting_to_enrol" count as waiting-list rows, so they are removed here too.
                    foreach (StudentCourse waitingListStudentCourse in dbContext.Set<StudentCourse>()
                                 .Where(sc => sc.StudentId == Student.AppId && removedWaitingListCourseIds.Any(c => c == sc.AdmissionsPlusCourseId) && (sc.Status == "waiting list" || sc.Status == "waiting_to_enrol"))
                                 .ToList())
                        dbContext.Set<StudentCourse>().Remove(waitingListStudentCourse);

                    // A confirm course gets a selected_to_enrol row only if the snapshot has none
                    // for it.
                    foreach (Course confirmCourse in ConfirmCourses)
                    {
                        if (studentCourseConfirms.FirstOrDefault(x => x.AdmissionsPlusCourseId == confirmCourse.AdmissionsPlusId) == null)
                        {
                            dbContext.Set<StudentCourse>().Add(new StudentCourse()
                            {
                                AdmissionsPlusId = null,
                                Status = "selected_to_enrol",
                                LiveSyncStudentId = Student.LiveSyncStudentId,
                                AdmissionsPlusStudentId = Student.AdmissionsPlusId,
                                StudentId = Student.AppId,
                                AdmissionsPlusCourseId = confirmCourse.AdmissionsPlusId
                            });
                        }
                    }

                    // Confirm rows whose course has left ConfirmCourses are listed for removal.
                    var removedConfirmCourseIds = studentCourseConfirms
                        .Where(c => !this.ConfirmCourses.Select(t => t.AdmissionsPlusId).Contains(c.AdmissionsPlusCourseId))
                        .Select(c => c.AdmissionsPlusCourseId).ToList();
                    foreach (StudentCourse studentConfirmCourse in dbContext.Set<StudentCourse>()
                                 .Where(sc => sc.StudentId == Student.AppId && removedConfirmCourseIds.Any(c => c == sc.AdmissionsPlusCourseId) && sc.Status == "selected_to_enrol")
                                 .ToList())
                        dbContext.Set<StudentCourse>().Remove(studentConfirmCourse);

                    // Phones are matched by either sync id or the student's AppId, and each sync id half requires the
                    // student's id to be non-null so that rows with a null id never match a student with a null id.
                    // All matches are deleted and replaced from the in-memory list.
                    var updatedTelephones = dbContext.Set<Telephone>().Where(t => t.LiveSyncStudentId == existingStudent.LiveSyncStudentId && existingStudent.LiveSyncStudentId != null || t.AdmissionsPlusStudentId == existingStudent.AdmissionsPlusId && existingStudent.AdmissionsPlusId != null || t.StudentId == existingStudent.AppId).ToObservableCollection();
                    // Every matched phone is deleted and every in-memory phone is re-added with
                    // its own ids copied over. An empty Student.Telephones leaves the student with
                    // no stored phones.
                    dbContext.Set<Telephone>().RemoveRange(updatedTelephones);
                    dbContext.Set<Telephone>().AddRange(Student.Telephones.Select(t => new Telephone()
                    {
                        LiveSyncStudentId = Student.LiveSyncStudentId,
                        AdmissionsPlusStudentId = Student.AdmissionsPlusId,
                        LiveSyncId = t.LiveSyncId,
                        LiveSyncTelephoneId = t.LiveSyncTelephoneId,
                        StudentId = Student.AppId,
                        Number = t.Number,
                        Type = t.Type,
                        DisplayType = t.DisplayType,
                        IsPrimary = t.IsPrimary,
                        IsMain = t.IsMain,
                        CreatedAt = t.CreatedAt,
                        UpdatedAt = t.UpdatedAt,
                        AppId = t.AppId,
                        AdmissionsPlusId = t.AdmissionsPlusId,
                        ContactName = t.ContactName,
                        PhoneCountryCode = t.PhoneCountryCode,
                        PhoneAreaCode = t.PhoneAreaCode,
                        PhoneNumber = t.PhoneNumber,
                        Category = t.Category,
                        Kind = t.Kind,
                        IsMobile = t.IsMobile
                    }));

                    var enrolledStudentClasses = new List<StudentClass>();
                    var enrolledStudentCourses = new List<StudentCourse>();

                    foreach (Course selectedCourse in this.SelectedCourses.Where(c => c.Blocks.Count > 0).OrderBy(c => c.DisplayName))
                    {
                        foreach (Block block in selectedCourse.Blocks)
                        {
                            foreach (Class blockClass in block.Classes)
                            {
                                // Only valid, selected classes count. A course whose classes are
                                // all invalid or unselected gets no enrolled course row.
                                if (!blockClass.IsInvalid && blockClass.IsSelected)
                                {
                                    // IsNew comes from the enrolled class and course lists that
                                    // KeepStoredRows loaded at the last save. A class or course
                                    // already enrolled there is not inserted again.
                                    StudentClass studentClass = this.EnrolledStudentClassOfCurrentStudent.FirstOrDefault(x => x.AdmissionsPlusClassId == blockClass.AdmissionsPlusId);
                                    StudentCourse studentCourse = this._enrolledStudentCourses.FirstOrDefault(x => x.AdmissionsPlusCourseId == selectedCourse.AdmissionsPlusId);
                                    // A class reached through two blocks is only listed once.
                                    if (enrolledStudentClasses.FirstOrDefault(sc => sc.AdmissionsPlusClassId == blockClass.AdmissionsPlusId) == null)
                                    {
                                        enrolledStudentClasses.Add(new StudentClass()
                                        {
                                            StudentId = Student.AppId,
                                            LiveSyncStudentId = Student.LiveSyncStudentId,
                                            AdmissionsPlusStudentId = Student.AdmissionsPlusId,
                                            AdmissionsPlusClassId = blockClass.AdmissionsPlusId,
                                            IsNew = studentClass == null,
                                            Status = "enrolled"
                                        });
                                        // The course row is made together with its first
                                        // qualifying class, and only once per course.
                                        if (!enrolledStudentCourses.Any(sc => sc.AdmissionsPlusCourseId == selectedCourse.AdmissionsPlusId))
                                        {
                                            enrolledStudentCourses.Add(new StudentCourse()
                                            {
                                                AdmissionsPlusId = null,
                                                Status = "enrolled",
                                                LiveSyncStudentId = Student.LiveSyncStudentId,
                                                AdmissionsPlusStudentId = Student.AdmissionsPlusId,
                                                StudentId = Student.AppId,
                                                IsNew = studentCourse == null,
                                                AdmissionsPlusCourseId = selectedCourse.AdmissionsPlusId
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Only new rows are inserted. Existing enrolled course rows are left as
                    // stored.
                    foreach (StudentCourse enrolledStudentCourse in enrolledStudentCourses)
                    {
                        if (enrolledStudentCourse.IsNew)
                        {
                            enrolledStudentCourse.Status = "enrolled";
                            // A DateTime.MinValue or missing Student.UpdatedAt counts as unset, so
                            // the row keeps its default timestamps. The same rule is used for
                            // classes, grades and the student row.
                            if (Student.UpdatedAt.HasValue && Student.UpdatedAt.Value != DateTime.MinValue)
                            {
                                enrolledStudentCourse.CreatedAt = Student.UpdatedAt;
                                enrolledStudentCourse.UpdatedAt = Student.UpdatedAt;
                            }
                            dbContext.Set<StudentCourse>().Add(enrolledStudentCourse);
                        }
                    }

                    var removedStudentCourses = this._enrolledStudentCourses.Where(c => !enrolledStudentCourses.Select(t => t.AdmissionsPlusCourseId).Contains(c.AdmissionsPlusCourseId)).ToList();
                    // ToList runs the status query first, and the course filter runs in memory.
                    // Example: stored enrolled rows for A and B and a selection giving B and C, so
                    // C is inserted above and A is deleted here.
                    foreach (StudentCourse studentCourse in dbContext.Set<StudentCourse>().Where(sc => sc.StudentId == Student.AppId && sc.Status == "enrolled").ToList().Where(c => !enrolledStudentCourses.Select(t => t.AdmissionsPlusCourseId).Contains(c.AdmissionsPlusCourseId)).ToList())
                        dbContext.Set<StudentCourse>().Remove(studentCourse);

                    // Answers whose Property is not loaded or not selectable are neither written
                    // nor deleted.
                    List<StudentProperty> list = Student.Properties.Where(sp => sp.Property != null && sp.Property.IsSelectable).ToList();
                    // An answer is matched by its server id, or by its app id when it was made in
                    // the app; an answer with no stored row is inserted.
                    var updatedStudentPropertyIds = list.Select(sp => sp.AdmissionsPlusId ?? sp.AppId).ToList();
                    // One query fetches rows matching any wanted id in either column, so each
                    // answer below can be matched in memory.
                    List<StudentProperty> storedProperties = dbContext.Set<StudentProperty>().Where(sp => updatedStudentPropertyIds.Contains(sp.AdmissionsPlusId) || updatedStudentPropertyIds.Contains(sp.AppId)).ToList();
                    foreach (StudentProperty updatedProperty in list)
                    {
                        // An answer with a server id matches only by that id; one without it
                        // matches by AppId. Example: an answer with null AdmissionsPlusId and
                        // AppId "x" matches the stored row whose AppId is "x".
                        StudentProperty studentProperty = storedProperties.FirstOrDefault(sp => updatedProperty.AdmissionsPlusId != null ? sp.AdmissionsPlusId == updatedProperty.AdmissionsPlusId : sp.AppId == updatedProperty.AppId);
                        if (studentProperty == null)
                        {
                            // Add returns the new entity, so the value assignments below fill new
                            // and matched rows alike. The model id falls back to the student's
                            // server id, then to its AppId.
                            studentProperty = dbContext.Set<StudentProperty>().Add(new StudentProperty
                            {
                                AppId = updatedProperty.AppId,
                                AdmissionsPlusModelId = updatedProperty.AdmissionsPlusModelId ?? Student.AdmissionsPlusId ?? Student.AppId,
                                AdmissionsPlusPropertyId = updatedProperty.AdmissionsPlusPropertyId,
                                Code = updatedProperty.Code,
                                Model = updatedProperty.Model
                            });
                        }
                        studentProperty.Value = updatedProperty.Value;
                        studentProperty.ValueData = updatedProperty.ValueData;
                    }


                    // Class rows are only inserted or removed when enrolling. A plain save leaves
                    // stored classes as they were.
                    if (isEnrol)
                    {
                        foreach (StudentClass enrolledStudentClass in enrolledStudentClasses)
                        {
                            if (enrolledStudentClass.IsNew)
                            {
                                enrolledStudentClass.Status = "enrolled";
                                if (Student.UpdatedAt.HasValue && Student.UpdatedAt.Value != DateTime.MinValue)
                                {
                                    enrolledStudentClass.CreatedAt = Student.UpdatedAt;
                                    enrolledStudentClass.UpdatedAt = Student.UpdatedAt;
                                }
                                dbContext.Set<StudentClass>().Add(enrolledStudentClass);
                            }
                        }

                        // Removal is driven by EnrolledStudentClassOfCurrentStudent: a stored
                        // enrolled class row is deleted only if that list holds its class and the
                        // selection does not. A stored row missing from that list is kept.
                        var removedStudentClasses = this.EnrolledStudentClassOfCurrentStudent.Where(c => !enrolledStudentClasses.Select(t => t.AdmissionsPlusClassId).Contains(c.AdmissionsPlusClassId)).ToList();
                        foreach (StudentClass removedStudentClass in dbContext.Set<StudentClass>().Where(sc => sc.StudentId == Student.AppId && sc.Status == "enrolled").ToList().Where(c => removedStudentClasses.Select(t => t.AdmissionsPlusClassId).Contains(c.AdmissionsPlusClassId)).ToList())
                            dbContext.Set<StudentClass>().Remove(removedStudentClass);
                    }

                    // Both statuses are taken from Student as they are, with no check.
                    existingStudent.EnrollmentStatus = Student.EnrollmentStatus;
                    existingStudent.ApplicationStatus = Student.ApplicationStatus;

                    // Grades are replaced wholesale: every "User" row for this AppId is deleted
                    // and recreated, with its ids, from the in-memory list. A null or empty AppId
                    // matches nothing, so nothing is deleted, but the new rows are still added.
                    var existingGradeResults = dbContext.Set<GradeResult>().Where(g => g.ResultableType == "User" && g.AppResultableId != null && g.AppResultableId != string.Empty && g.AppResultableId == Student.AppId).ToObservableCollection();
                    dbContext.Set<GradeResult>().RemoveRange(existingGradeResults);
                    // Each grade row is rebuilt and tied to the student through ResultableId,
                    // AppResultableId and LiveSyncStudentId. An empty GradeResults list leaves the
                    // student with no grades.
                    foreach (GradeResult gradeResult in Student.GradeResults)
                    {
                        GradeResult db_result = new GradeResult()
                        {
                            ResultableId = Student.AdmissionsPlusId,
                            ResultableType = "User",
                            AppResultableId = Student.AppId,
                            LiveSyncStudentId = Student.LiveSyncStudentId,
                            LiveSyncGradeResultId = gradeResult.LiveSyncGradeResultId,
                            AdmissionsPlusId = gradeResult.AdmissionsPlusId,
                            AppId = gradeResult.AppId,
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
                        if (Student.UpdatedAt.HasValue && Student.UpdatedAt.Value != DateTime.MinValue)
                        {
                            db_result.CreatedAt = Student.UpdatedAt;
                            db_result.UpdatedAt = Student.UpdatedAt;
                        }
                        dbContext.Set<GradeResult>().Add(db_result);
                    }
                    // Save updated by data
                    if (Session.CurrentStaff != null)
                    {
                        // The staff email is written to both objects. When isEnrol is true, the
                        // enrolling teacher is recorded too.
                        existingStudent.UpdatedByTeacher = Student.UpdatedByTeacher = Session.CurrentStaff.Email;

                        if (isEnrol)
                            existingStudent.EnrolledByTeacher = Student.EnrolledByTeacher = Session.CurrentStaff.Email;
                    }
                    else
                    {
                        // With no current staff no email is stored. The NeedRebind flags are set
                        // on both objects instead.
                        existingStudent.NeedRebindUpdatedByTeacher = Student.NeedRebindUpdatedByTeacher = true;

                        if (isEnrol)
                            existingStudent.NeedRebindEnrolledByTeacher = Student.NeedRebindEnrolledByTeacher = true;
                    }

                    // A null sync id on Student never clears one already stored.
                    if (Student.LiveSyncStudentId != null)
                        existingStudent.LiveSyncStudentId = Student.LiveSyncStudentId;

                    if (Student.UpdatedAt.HasValue && Student.UpdatedAt.Value != DateTime.MinValue)
                    {
                        existingStudent.UpdatedAt = Student.UpdatedAt;
                    }

                    // A null value leaves the stored flag unchanged.
                    if (Student.NeedReUploadData != null)
                    {
                        existingStudent.NeedReUploadData = Student.NeedReUploadData;
                    }

                    // Written first so the reload queries in KeepStoredRows see the rows just
                    // added and removed.
                    dbContext.SaveChanges();
                    // The stored course and class rows take the server's ids the upload before this
                    // save answered for them, and a later save in the dialog starts from them.
                    KeepStoredRows(dbContext);
                    // Writes the sync ids KeepStoredRows filled in on the reloaded rows, which
                    // this context tracks.
                    dbContext.SaveChanges();
                    Log.Event("Successfully saved Student " + Student.ToLogString + " information.");
                    // Marks the student for upload and keeps a copy of the saved state in
                    // BeforeSaveStudent.
                    Student.IsUnsyncedBackToAdmissionPlus = true;
                    BeforeSaveStudent = Student.Clone();
                    TimetableUpdated = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the save lands here. If it came after the first SaveChanges,
                // the student's edits are already stored.
                ErrorMessage = "Cannot enroll student " + Student.FullName + ". Please try again.";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// Reads the student's stored course and class rows into the lists a save and an upload start from, giving those
        /// without a server id the one the last upload answered for them. The caller saves the context.
        /// </summary>
        private void KeepStoredRows(DbContext dbContext)
        {
            // Loads rows of every status, so StudentCourses again holds offers, waiting and
            // confirm rows as well as enrolled ones.
            StudentCourses = dbContext.Set<StudentCourse>().Where(sc => sc.StudentId == Student.AppId).ToList();
            foreach (StudentCourse studentCourse in StudentCourses)
            {
                studentCourse.Course = AllCourses.FirstOrDefault(c => c.AdmissionsPlusId == studentCourse.AdmissionsPlusCourseId);
                studentCourse.LiveSyncStudentId ??= Student.LiveSyncStudentId;
                // Only a null id is filled, from the first uploaded row with the same course and
                // status. With no match it stays null.
                studentCourse.LiveSyncStudentCourseId ??= _uploadedStudentCourses.FirstOrDefault(u => u.AdmissionsPlusCourseId == studentCourse.AdmissionsPlusCourseId && u.Status == studentCourse.Status)?.LiveSyncStudentCourseId;
            }
            // The list is cleared and refilled rather than replaced, so it keeps the same
            // instance.
            _enrolledStudentCourses.Clear();
            _enrolledStudentCourses.AddRange(StudentCourses.Where(sc => sc.Status == "enrolled"));
            AllStudentClassOfCurrentStudent = dbContext.Set<StudentClass>().Where(sc => sc.StudentId == Student.AppId).ToList();
            foreach (StudentClass studentClass in AllStudentClassOfCurrentStudent)
            {
                studentClass.LiveSyncStudentId ??= Student.LiveSyncStudentId;
                // Classes take their sync id the same way as courses, matched on class id and
                // status.
                studentClass.LiveSyncStudentClassId ??= _uploadedStudentClasses.FirstOrDefault(u => u.AdmissionsPlusClassId == studentClass.AdmissionsPlusClassId && u.Status == studentClass.Status)?.LiveSyncStudentClassId;
            }
            EnrolledStudentClassOfCurrentStudent = AllStudentClassOfCurrentStudent.Where(sc => sc.Status == "enrolled").ToList();
        }
    }
}
