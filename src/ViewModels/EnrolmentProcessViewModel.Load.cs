/*
 * Loads everything the enrolment screen needs for one student, all through one database context.
 * It reads the stored student and attaches guardians, siblings, answers, grades, references,
 * documents, school history and phones. It then reads the student's application form with its
 * courses, form groups, blocks, visible steps and sections, plus every class, class block and
 * student class row. The student's course rows are sorted into private lists by app status, and
 * each form group gets a capacity label. Once the context is closed, it builds a StudentProcess
 * over this view model, refreshes course and phone data, and takes a snapshot of the student; a
 * failed check or an exception ends with ErrorMessage set.
 */
using Common;
using Common.Extensions;
using Common.Shared;
using Common.ViewModels;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Processes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using StudentCourseStatus = AdmissionsPlus.Helpers.Enums.StudentCourseStatus;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentProcessViewModel : BaseViewModel
    {

        /// <summary>
        /// These lists hold this student's StudentCourse rows, one list per AppStatus; a full load
        /// replaces each of them with a freshly filtered list.
        /// </summary>
        readonly List<StudentCourse> _applicationFormStudentCourses = new List<StudentCourse>();
        readonly List<StudentCourse> _enrolmentFormStudentCourses = new List<StudentCourse>();
        readonly List<StudentCourse> _addedToOfferListStudentCourses = new List<StudentCourse>();
        readonly List<StudentCourse> _reserveStudentCourses = new List<StudentCourse>();
        readonly List<StudentCourse> _selectedToEnrolStudentCourses = new List<StudentCourse>();
        readonly List<StudentCourse> _enrolledStudentCourses = new List<StudentCourse>();
        readonly List<StudentCourse> _waitingListStudentCourses = new List<StudentCourse>();
        readonly List<StudentCourse> _waitingToEnrolStudentCourses = new List<StudentCourse>();
        readonly List<StudentCourse> _declinedStudentCourses = new List<StudentCourse>();

        public EnrolmentProcessViewModel(Student student)
        {
            try
            {
                #region Check Input Paramater

                // A blank or "0" form id, or no current form in Session, ends construction before
                // any collection below is created.
                if (student.AdmissionsPlusApplicationFormId.IsNullOrWhiteSpace() || student.AdmissionsPlusApplicationFormId == "0" || Session.CurrentApplicationForm == null)
                {
                    ErrorMessage = "Unexpected error. Please try again!";
                    return;
                }

                #endregion

                #region Initialize

                // These are created before the database read, so a later early return or a caught
                // exception still leaves them as empty collections.
                AllCourses = new List<Course>();
                EnrolmentFormCourses = new ObservableCollection<Course>();
                ApplicationFormCourses = new ObservableCollection<Course>();
                ReserveCourses = new ObservableCollection<Course>();
                AllOfferListCourses = new ObservableCollection<Course>();
                OfferListCourses = new ObservableCollection<Course>();
                ConfirmCourses = new ObservableCollection<Course>();
                EligibleCourses = new ObservableCollection<Course>();
                WaitingListCourses = new ObservableCollection<Course>();
                CompulsoryCourses = new ObservableCollection<Course>();
                MinimumSelectionCourses = new ObservableCollection<Course>();
                SelectedCourses = new ObservableCollection<Course>();

                #endregion

                using (DbContext db = new DbContext())
                {
                    // The student is read again by AppId and the stored row is used from here on;
                    // the course and enrolment-setting queries still use the passed student's
                    // AppId and form id.
                    Student existingStudent = db.Set<Student>().FirstOrDefault(s => s.AppId == student.AppId);
                    if (existingStudent == null)
                    {
                        ErrorMessage = "Cannot load Student data. Please try again!";
                        return;
                    }
                    Student = existingStudent;

                    // The sibling query runs before the form is checked for null, so it still runs
                    // when the form turns out to be missing.
                    ApplicationForm applicationForm = db.Set<ApplicationForm>().FirstOrDefault(af => af.AdmissionsPlusId == student.AdmissionsPlusApplicationFormId);
                    List<Sibling> siblings = db.Set<Sibling>().Where(s => s.AdmissionsPlusStudentId != null && s.AdmissionsPlusStudentId != String.Empty && s.AdmissionsPlusStudentId == existingStudent.AdmissionsPlusId).ToList();
                    if (applicationForm == null)
                    {
                        ErrorMessage = "Cannot load application form data. Please try again!";
                        return;
                    }
                    Student.Guardians = db.Set<Guardian>().Where(g => Student.AdmissionsPlusId != null && g.AdmissionsPlusStudentId == Student.AdmissionsPlusId).ToList();
                    // This applies the same condition the query above used, so it keeps every
                    // loaded sibling.
                    Student.Siblings = siblings.Where(s => s.AdmissionsPlusStudentId != null && s.AdmissionsPlusStudentId != String.Empty && s.AdmissionsPlusStudentId == existingStudent.AdmissionsPlusId).ToList();
                    Student.Sections = db.Set<StudentSection>().Where(ss => ss.StudentId == Student.AppId).ToList();
                    // A student made in the app owns its answers by its AppId until it has an Admissions+ id.
                    Student.Properties = db.Set<StudentProperty>().Where(p => p.AdmissionsPlusModelId == (Student.AdmissionsPlusId ?? Student.AppId)).ToList();
                    // Only grade rows of type "User" whose app resultable id matches this
                    // student's AppId are kept; empty ids never match.
                    Student.GradeResults = db.Set<GradeResult>().Where(g => g.ResultableType == "User" && g.AppResultableId != null && g.AppResultableId != String.Empty && g.AppResultableId == Student.AppId).ToObservableCollection();
                    Student.Reference = db.Set<StudentReference>().FirstOrDefault(sr => sr.StudentId == Student.AppId);
                    Student.ReferenceRecord = db.Set<StudentReferenceRecord>().FirstOrDefault(srr => srr.StudentId == Student.AppId);
                    Student.Documents = db.Set<Document>().Where(d => Student.AdmissionsPlusId != null && d.AdmissionsPlusStudentId == Student.AdmissionsPlusId).ToList();
                    Student.SchoolHistories = db.Set<SchoolHistory>().Where(d => Student.AdmissionsPlusId != null && d.AdmissionsPlusStudentId == Student.AdmissionsPlusId).ToList();
                    // A phone matches on either student id or on the student's AppId; each server id side checks that the
                    // student's id is not null, so a missing id never pairs with phones that also lack it.
                    Student.Telephones = db.Set<Telephone>().Where(t => (t.LiveSyncStudentId == existingStudent.LiveSyncStudentId && existingStudent.LiveSyncStudentId != null)
                        || (t.AdmissionsPlusStudentId == existingStudent.AdmissionsPlusId && existingStudent.AdmissionsPlusId != null) || t.StudentId == existingStudent.AppId).ToObservableCollection();
                    // Courses, like groups, blocks and steps below, are those of the student's own form.
                    AllCourses = db.Set<Course>().Where(c => c.AdmissionsPlusApplicationFormId != null && applicationForm.AdmissionsPlusId != null && c.AdmissionsPlusApplicationFormId == applicationForm.AdmissionsPlusId).ToList();
                    // Form groups and blocks are limited to the student's form, and blocks are
                    // ordered by Position.
                    FormGroups = db.Set<FormGroup>().Where(fg => fg.AdmissionsPlusApplicationFormId != null && applicationForm.AdmissionsPlusId != null && fg.AdmissionsPlusApplicationFormId == applicationForm.AdmissionsPlusId).ToList();
                    Blocks = db.Set<Block>().Where(b => b.AdmissionsPlusApplicationFormId != null && applicationForm.AdmissionsPlusId != null && b.AdmissionsPlusApplicationFormId == applicationForm.AdmissionsPlusId).OrderBy(b => b.Position).ToList();
                    // Class blocks, classes and student classes are loaded for the whole table,
                    // with no filter by form or student.
                    ClassBlocks = db.Set<ClassBlock>().ToList();
                    AllClasses = db.Set<Class>().ToList();
                    List<StudentClass> studentClasses = db.Set<StudentClass>().ToList();
                    // Example: rows A (this student, enrolled), B (this student, other status) and
                    // C (another student, enrolled) give EnrolledOfAll A,C; EnrolledOfCurrent A;
                    // AllOfCurrent A,B; EnrolledOfOthers C.
                    EnrolledStudentClassOfAllStudents = studentClasses.Clone().Where(sc => sc.Status == "enrolled").ToList();
                    EnrolledStudentClassOfCurrentStudent = EnrolledStudentClassOfAllStudents.Clone().Where(sc => _student != null && sc.StudentId == _student.AppId).ToList();
                    AllStudentClassOfCurrentStudent = studentClasses.Clone().Where(sc => _student != null && sc.StudentId == _student.AppId).ToList();
                    EnrolledStudentClassOfOtherStudents = EnrolledStudentClassOfAllStudents.Clone().Where(sc => _student != null && sc.StudentId != _student.AppId).ToList();
                    // StudentClasses and PreviousStudentClasses each come from their own Clone of
                    // this student's enrolled classes, so they are separate lists.
                    StudentClasses = EnrolledStudentClassOfCurrentStudent.Clone();
                    PreviousStudentClasses = EnrolledStudentClassOfCurrentStudent.Clone();
                    // Sorting descending on a bool puts the "education" step first, then the rest
                    // follow by Position; steps personal(1), education(3), documents(2) become
                    // education, personal, documents.
                    Steps = db.Set<Step>().Where(s => s.AdmissionsPlusApplicationFormId == applicationForm.AdmissionsPlusId && s.IsVisible).OrderByDescending(s => s.Code == "education").ThenBy(s => s.Position).ToList();
                    // Ids are gathered into a list so that the sections query can test membership
                    // with Contains.
                    List<string> stepIds = Steps.Select(s => s.AdmissionsPlusId).ToList();
                    AllSections = db.Set<Section>().Where(s => stepIds.Contains(s.AdmissionsPlusStepId)).OrderBy(s => s.Position).ToList();
                    Properties = db.Set<Property>().ToList();
                    SectionProperties = db.Set<SectionProperty>().ToList();
                    // Rows are matched on the passed student's AppId, which equals the stored
                    // student's AppId because that was the lookup key.
                    StudentCourses = db.Set<StudentCourse>().Where(sc => sc.StudentId == student.AppId).ToList();
                    // Each bucket takes exactly one status, so a row whose status is none of these
                    // nine lands in no bucket.
                    _applicationFormStudentCourses = StudentCourses.Where(sc => sc.AppStatus == StudentCourseStatus.Interested).ToList();
                    _enrolmentFormStudentCourses = StudentCourses.Where(sc => sc.AppStatus == StudentCourseStatus.Enrolable).ToList();
                    _addedToOfferListStudentCourses = StudentCourses.Where(sc => sc.AppStatus == StudentCourseStatus.OfferList).ToList();
                    _reserveStudentCourses = StudentCourses.Where(sc => sc.AppStatus == StudentCourseStatus.Reserve).ToList();
                    _selectedToEnrolStudentCourses = StudentCourses.Where(sc => sc.AppStatus == StudentCourseStatus.SelectedToEnrol).ToList();
                    _enrolledStudentCourses = StudentCourses.Where(sc => sc.AppStatus == StudentCourseStatus.Enrolled).ToList();
                    _waitingListStudentCourses = StudentCourses.Where(sc => sc.AppStatus == StudentCourseStatus.WaitingList).ToList();
                    _waitingToEnrolStudentCourses = StudentCourses.Where(sc => sc.AppStatus == StudentCourseStatus.WaitingToEnrol).ToList();
                    _declinedStudentCourses = StudentCourses.Where(sc => sc.AppStatus == StudentCourseStatus.Declined).ToList();
                    // EnrolmentSetting stays null when the form has no setting row.
                    EnrolmentSetting = db.Set<EnrolmentSetting>().FirstOrDefault(e => student.AdmissionsPlusApplicationFormId != null && e.AdmissionsPlusApplicationFormId == student.AdmissionsPlusApplicationFormId);
                    // Every student row is grouped by form group id in memory, so counts cover
                    // students of all forms that share a group id.
                    var students = db.Set<Student>().GroupBy(s => s.AdmissionsPlusFormGroupId).ToList();
                    foreach (var formGroup in FormGroups)
                    {
                        var group = students.FirstOrDefault(g => g.Key == formGroup.AdmissionsPlusId);
                        // No students with capacity 30 gives "(0/30)"; no students and no capacity
                        // leaves both the label and NumberOfStudents untouched.
                        if (group == null)
                        {
                            if(formGroup.Capacity != null)
                            {
                                formGroup.FormGroupCapacity = $"(0/{formGroup.Capacity})";
                            }
                        }
                        else
                        {
                            // 12 students give "(12/30)" with capacity 30, or "(12)" with no
                            // capacity.
                            formGroup.NumberOfStudents = group.Count();
                            if (formGroup.Capacity == null)
                            {
                                formGroup.FormGroupCapacity = $"({formGroup.NumberOfStudents})";
                            }
                            else
                            {
                                formGroup.FormGroupCapacity = $"({formGroup.NumberOfStudents}/{formGroup.Capacity})";
                            }
                        }
                    }
                }

                // StudentProcess is built only after a complete load, and before the course and
                // phone refreshes that follow it.
                StudentProcess = new StudentProcess(this);

                UpdateCourseData();
                CalculateDisplayTelephone();

                // The snapshot is taken after course data and the display phone have been
                // computed, so it reflects the loaded state.
                BeforeSaveStudent = Student.Clone();
                TimetableUpdated = false;
            }
            catch (Exception ex)
            {
                // Failures from any query or from the later steps are caught here; the message is
                // shown through ErrorMessage and logged with the exception.
                ErrorMessage = $"Exception occurs with message: {ex.Message}, please try again!";
                Log.Event(message: ErrorMessage, exception: ex);
            }
        }
    }
}
