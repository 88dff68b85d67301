using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Common.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentProcessViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once the course lists were built from the student's stored choices; later builds keep the choices
        /// made in the dialog since.
        /// </summary>
        private bool _isCourseDataLoaded;

        #region Courses

        /// <summary>
        /// Works out the student's point score and the courses the student qualifies for, then rebuilds every course
        /// list, the timetable and the course flags. The first call takes the confirmed, offer list and waiting list
        /// courses (and the form group) stored for the student; later calls keep those chosen since.
        /// </summary>
        public void UpdateCourseData()
        {
            StudentProcess.UpdateProperties();

            List<string> confirmIds;
            List<string> offerListIds;
            List<string> waitingListIds;
            if (_isCourseDataLoaded)
            {
                confirmIds = ConfirmCourses.Select(c => c.AdmissionsPlusId).ToList();
                offerListIds = OfferListCourses.Select(c => c.AdmissionsPlusId).ToList();
                waitingListIds = WaitingListCourses.Where(c => c.IsAddedToWaitingList).Select(c => c.AdmissionsPlusId).ToList();
            }
            else
            {
                confirmIds = _selectedToEnrolStudentCourses.Concat(_enrolledStudentCourses).Select(sc => sc.AdmissionsPlusCourseId).ToList();
                offerListIds = _addedToOfferListStudentCourses.Select(sc => sc.AdmissionsPlusCourseId).ToList();
                waitingListIds = _waitingListStudentCourses.Concat(_waitingToEnrolStudentCourses).Select(sc => sc.AdmissionsPlusCourseId).ToList();
                // Save matches the stored offers through their course.
                foreach (var studentCourse in StudentCourses)
                {
                    studentCourse.Course = AllCourses.FirstOrDefault(c => c.AdmissionsPlusId == studentCourse.AdmissionsPlusCourseId);
                }
                foreach (var formGroup in FormGroups)
                {
                    formGroup.IsSelected = formGroup.AdmissionsPlusId != null && formGroup.AdmissionsPlusId == Student.AdmissionsPlusFormGroupId;
                }
                _isCourseDataLoaded = true;
            }

            ApplicationFormCourses = CoursesWhere(c => _applicationFormStudentCourses.Any(sc => sc.AdmissionsPlusCourseId == c.AdmissionsPlusId));
            EnrolmentFormCourses = CoursesWhere(c => _enrolmentFormStudentCourses.Any(sc => sc.AdmissionsPlusCourseId == c.AdmissionsPlusId));
            ReserveCourses = CoursesWhere(c => _reserveStudentCourses.Any(sc => sc.AdmissionsPlusCourseId == c.AdmissionsPlusId));
            OfferListCourses = CoursesWhere(c => offerListIds.Contains(c.AdmissionsPlusId));
            AllOfferListCourses = CoursesWhere(c => true);
            ConfirmCourses = CoursesWhere(c => confirmIds.Contains(c.AdmissionsPlusId));
            SelectedCourses = CoursesWhere(c => confirmIds.Contains(c.AdmissionsPlusId));
            EligibleCourses = CoursesWhere(c => c.IsQualified);
            WaitingListCourses = CoursesWhere(c => true);
            CompulsoryCourses = CoursesWhere(c => c.IsCompulsory == true);
            MinimumSelectionCourses = CoursesWhere(c => EnrolmentSetting != null && EnrolmentSetting.MinimumSelectionCourseIds.Contains(c.AdmissionsPlusId));
            RequiredNumberOfCourses = EnrolmentSetting?.RequiredNumberOfCourses ?? 0;

            foreach (var course in OfferListCourses.Concat(AllOfferListCourses).Where(c => offerListIds.Contains(c.AdmissionsPlusId)))
            {
                course.IsAddedToOfferList = true;
            }
            foreach (var course in WaitingListCourses.Where(c => waitingListIds.Contains(c.AdmissionsPlusId)))
            {
                course.IsAddedToWaitingList = true;
            }

            UpdateTimetableData();
            UpdateCoursesValidation();
        }

        /// <summary>
        /// Marks, in every course list, the courses that are confirmed and those that have a class chosen.
        /// </summary>
        public void UpdateCoursesValidation()
        {
            var confirmIds = ConfirmCourses.Select(c => c.AdmissionsPlusId).ToList();
            var assignedIds = SelectedCourses.Where(c => c.IsClassSelected).Select(c => c.AdmissionsPlusId).ToList();
            var lists = new[] { ApplicationFormCourses, EnrolmentFormCourses, ReserveCourses, OfferListCourses, AllOfferListCourses, ConfirmCourses, SelectedCourses, EligibleCourses, WaitingListCourses, CompulsoryCourses, MinimumSelectionCourses };
            foreach (var course in lists.SelectMany(l => l))
            {
                course.IsConfirmed = confirmIds.Contains(course.AdmissionsPlusId);
                course.IsClassSelected = assignedIds.Contains(course.AdmissionsPlusId);
            }
        }

        // Copies, sorted by title, of the form's courses that match; each list holds its own copies.
        private ObservableCollection<Course> CoursesWhere(Func<Course, bool> predicate)
        {
            return AllCourses.Where(predicate).OrderBy(c => c.Title).Select(c => c.Clone()).ToObservableCollection();
        }

        #endregion

        #region Timetable

        /// <summary>
        /// Lays out each selected course over the form's blocks with the course's classes in each block, and drops the
        /// student's classes of courses no longer selected.
        /// </summary>
        public void UpdateTimetableData()
        {
            var selectedCourseIds = SelectedCourses.Select(c => c.AdmissionsPlusId).ToList();
            StudentClasses.RemoveAll(sc => !AllClasses.Any(c => c.AdmissionsPlusId == sc.AdmissionsPlusClassId && selectedCourseIds.Contains(c.AdmissionsPlusCourseId)));
            // Removing a confirmed course finds its student classes by class code.
            foreach (var studentClass in StudentClasses)
            {
                studentClass.ClassCode = AllClasses.First(c => c.AdmissionsPlusId == studentClass.AdmissionsPlusClassId).Code;
            }

            foreach (var course in SelectedCourses)
            {
                course.Blocks = Blocks.Select(block => new Block
                {
                    AdmissionsPlusId = block.AdmissionsPlusId,
                    Name = block.Name,
                    Position = block.Position,
                    Classes = AllClasses.Where(c => c.AdmissionsPlusCourseId == course.AdmissionsPlusId &&
                                                    ClassBlocks.Any(cb => cb.AdmissionsPlusBlockId == block.AdmissionsPlusId && cb.AdmissionsPlusClassId == c.AdmissionsPlusId))
                                        .OrderBy(c => c.Name)
                                        .Select(c =>
                                        {
                                            var blockClass = c.Clone();
                                            blockClass.AdmissionsPlusBlockId = block.AdmissionsPlusId;
                                            return blockClass;
                                        })
                                        .ToObservableCollection()
                }).ToObservableCollection();
            }

            UpdateClasses();
            TimetableUpdated = true;
        }

        /// <summary>
        /// Takes a class chosen or unchosen on the timetable into the student's classes; a course takes one class, so
        /// choosing one drops the course's other class.
        /// </summary>
        public void UpdateTimetableData(Class changedClass)
        {
            var courseClassIds = AllClasses.Where(c => c.AdmissionsPlusCourseId == changedClass.AdmissionsPlusCourseId).Select(c => c.AdmissionsPlusId).ToList();
            StudentClasses.RemoveAll(sc => changedClass.IsSelected ? courseClassIds.Contains(sc.AdmissionsPlusClassId) : sc.AdmissionsPlusClassId == changedClass.AdmissionsPlusId);
            if (changedClass.IsSelected)
            {
                StudentClasses.Add(new StudentClass
                {
                    StudentId = Student.AppId,
                    AdmissionsPlusStudentId = Student.AdmissionsPlusId,
                    AdmissionsPlusClassId = changedClass.AdmissionsPlusId,
                    ClassCode = changedClass.Code,
                    Status = "enrolled"
                });
            }

            UpdateClasses();
            TimetableUpdated = true;
        }

        /// <summary>
        /// Marks the classes on the timetable: chosen, their head count and capacity, and whether they can't be chosen
        /// (full when places are capped, or in a block another course's class holds when clashes are prevented).
        /// </summary>
        private void UpdateClasses()
        {
            var selectedClassIds = StudentClasses.Select(sc => sc.AdmissionsPlusClassId).ToList();
            var heldBlocks = ClassBlocks.Where(cb => selectedClassIds.Contains(cb.AdmissionsPlusClassId))
                                        .Select(cb => new { cb.AdmissionsPlusBlockId, AllClasses.FirstOrDefault(c => c.AdmissionsPlusId == cb.AdmissionsPlusClassId)?.AdmissionsPlusCourseId })
                                        .ToList();

            foreach (var course in SelectedCourses)
            {
                foreach (var blockClass in course.Blocks.SelectMany(b => b.Classes))
                {
                    var otherStudents = EnrolledStudentClassOfOtherStudents.Count(sc => sc.AdmissionsPlusClassId == blockClass.AdmissionsPlusId);
                    blockClass.IsSelected = selectedClassIds.Contains(blockClass.AdmissionsPlusId);
                    blockClass.NumberOfEnrolledStudents = otherStudents + (blockClass.IsSelected ? 1 : 0);
                    blockClass.ClassCapacity = TimetableOverviewViewModel.CalculateClassCapacity(blockClass.NumberOfEnrolledStudents, blockClass.MaximumEnrollmentsPerTeacher);
                    blockClass.ClassCapacityStatus = TimetableOverviewViewModel.CalculateClassCapacityStatus(blockClass.NumberOfEnrolledStudents, blockClass.MaximumEnrollmentsPerTeacher);

                    var isFull = EnrolmentSetting?.CapOnApplicantsToEnrolPerSubject == true && blockClass.MaximumEnrollmentsPerTeacher.HasValue && otherStudents >= blockClass.MaximumEnrollmentsPerTeacher.Value;
                    var isClashing = EnrolmentSetting?.IsSubjectClashPrevented == true &&
                                     ClassBlocks.Any(cb => cb.AdmissionsPlusClassId == blockClass.AdmissionsPlusId &&
                                                           heldBlocks.Any(h => h.AdmissionsPlusBlockId == cb.AdmissionsPlusBlockId && h.AdmissionsPlusCourseId != course.AdmissionsPlusId));
                    blockClass.IsInvalid = !blockClass.IsSelected && (isFull || isClashing);
                }

                course.IsClassSelected = course.Blocks.SelectMany(b => b.Classes).Any(c => c.IsSelected);
            }
        }

        /// <summary>
        /// Gives the student a clash-free class for each confirmed course (StudentProcess.AutoAllocateClasses); the
        /// error message tells when no combination fits. Nothing is saved.
        /// </summary>
        public void HandleAutoAllocateClasses()
        {
            ErrorMessage = string.Empty;
            try
            {
                UpdateCoursesValidation();
                if (!ConfirmCourses.Any(c => c.IsConfirmed))
                {
                    ErrorMessage = "Please confirm the courses to allocate classes for.";
                    return;
                }

                if (!StudentProcess.AutoAllocateClasses(this, Student))
                {
                    ErrorMessage = "No combination of classes fits the confirmed courses. Please choose the classes on the timetable.";
                    Log.Event(ErrorMessage, LogLevel.Warning);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Cannot allocate classes. Please try again.";
                Log.Event(ErrorMessage, ex);
            }
        }

        /// <summary>
        /// Takes the student out of every class; the confirmed courses stay. Nothing is saved.
        /// </summary>
        public void HandleUnEnrol()
        {
            ErrorMessage = string.Empty;
            EnrolledStudentClassOfAllStudents.RemoveAll(sc => sc.StudentId == Student.AppId);
            StudentClasses = new List<StudentClass>();
        }

        #endregion

        #region Student

        /// <summary>
        /// The student's sections of a step, in order and numbered, each with its fields: the field, the student's
        /// answer (editable unless the section shows it read-only), the options, the answer's files and the answers
        /// of the student's guardians, siblings and reference.
        /// </summary>
        public void LoadSections(Step step)
        {
            try
            {
                var sections = AllSections.Where(s => s.AdmissionsPlusStepId == step.AdmissionsPlusId).OrderBy(s => s.Position).ToList();
                var sectionIds = sections.Select(s => s.AdmissionsPlusId).ToList();
                var sectionProperties = SectionProperties.Where(sp => sectionIds.Contains(sp.AdmissionsPlusSectionId)).ToList();
                var propertyIds = sectionProperties.Select(sp => sp.AdmissionsPlusPropertyId).Distinct().ToList();
                var studentPropertyIds = Student.Properties.Where(p => p.AdmissionsPlusId != null && propertyIds.Contains(p.AdmissionsPlusPropertyId)).Select(p => p.AdmissionsPlusId).ToList();
                var relatedModelIds = Student.Guardians.Select(g => g.AdmissionsPlusId)
                                             .Concat(Student.Siblings.Select(s => s.AdmissionsPlusId))
                                             .Concat(new[] { Student.Reference?.AdmissionsPlusId, Student.ReferenceRecord?.AdmissionsPlusId })
                                             .Where(id => id != null)
                                             .ToList();

                List<PropertyOption> options;
                List<PropertyFile> files;
                List<StudentProperty> relatedProperties;
                using (var dbContext = new DbContext())
                {
                    options = dbContext.Set<PropertyOption>().Where(o => propertyIds.Contains(o.AdmissionsPlusPropertyId)).ToList();
                    files = dbContext.Set<PropertyFile>().Where(f => studentPropertyIds.Contains(f.AdmissionsPlusStudentPropertyId)).ToList();
                    relatedProperties = dbContext.Set<StudentProperty>().Where(p => propertyIds.Contains(p.AdmissionsPlusPropertyId) && relatedModelIds.Contains(p.AdmissionsPlusModelId)).ToList();
                }

                var sequence = 0;
                foreach (var section in sections)
                {
                    section.Sequence = ++sequence;
                    section.PropertyComponents = new List<PropertyComponent>();
                    foreach (var sectionProperty in sectionProperties.Where(sp => sp.AdmissionsPlusSectionId == section.AdmissionsPlusId))
                    {
                        var property = Properties.FirstOrDefault(p => p.AdmissionsPlusId == sectionProperty.AdmissionsPlusPropertyId);
                        if (property == null)
                        {
                            continue;
                        }

                        var studentProperty = Student.Properties.FirstOrDefault(p => p.AdmissionsPlusPropertyId == property.AdmissionsPlusId);
                        property.IsSelectable = !sectionProperty.IsReadOnly;
                        if (studentProperty != null)
                        {
                            studentProperty.Property = property;
                        }

                        section.PropertyComponents.Add(new PropertyComponent
                        {
                            Property = property,
                            SectionProperty = sectionProperty,
                            StudentProperty = studentProperty,
                            PropertyOptions = options.Where(o => o.AdmissionsPlusPropertyId == property.AdmissionsPlusId).ToList(),
                            PropertyFiles = files.Where(f => studentProperty != null && f.AdmissionsPlusStudentPropertyId == studentProperty.AdmissionsPlusId).ToList(),
                            RelatedStudentProperties = relatedProperties.Where(p => p.AdmissionsPlusPropertyId == property.AdmissionsPlusId).ToList(),
                            Position = sectionProperty.Position ?? 0
                        });
                    }
                }

                Sections = sections;
            }
            catch (Exception ex)
            {
                Sections = new List<Section>();
                Log.Event($"Cannot load the sections of step {step.Name}", ex);
            }

            // Sections is a plain property the sections box is bound to.
            OnPropertyChanged(nameof(Sections));
        }

        /// <summary>
        /// The number shown for the student: the primary one, else the main one, else the first.
        /// </summary>
        public void CalculateDisplayTelephone()
        {
            Student.DisplayTelephone = Student.Telephones?.FirstOrDefault(t => t.IsPrimary == true) ??
                                       Student.Telephones?.FirstOrDefault(t => t.IsMain == true) ??
                                       Student.Telephones?.FirstOrDefault();
        }

        /// <summary>
        /// Takes the names, birthday and gender edited in the student info dialog.
        /// </summary>
        public void UpdateStudentInfo(Student studentInfo)
        {
            Student.LegalForename = studentInfo.LegalForename;
            Student.LegalSurname = studentInfo.LegalSurname;
            Student.PreferredForename = studentInfo.PreferredForename;
            Student.PreferredSurname = studentInfo.PreferredSurname;
            Student.Birthday = studentInfo.Birthday;
            Student.Gender = studentInfo.Gender;
        }

        /// <summary>
        /// True when something Save writes changed since the student was loaded or last saved: the student's details,
        /// statuses, notes, numbers and grades, an answer being edited, the form group, or the courses and classes.
        /// </summary>
        public bool CheckDataChange()
        {
            return TimetableUpdated ||
                   Student.Properties.Any(p => p.IsUpdated) ||
                   Snapshot(Student) != Snapshot(BeforeSaveStudent) ||
                   FormGroups.FirstOrDefault(fg => fg.IsSelected)?.AdmissionsPlusId != BeforeSaveStudent.AdmissionsPlusFormGroupId;
        }

        private static string Snapshot(Student student)
        {
            return JsonConvert.SerializeObject(new
            {
                student.LegalForename,
                student.LegalSurname,
                student.PreferredForename,
                student.PreferredSurname,
                student.Birthday,
                student.Gender,
                student.GeneralNotes,
                EnrollmentStatus = student.EnrollmentStatus.ToLowerTrim(),
                ApplicationStatus = student.ApplicationStatus.ToLowerTrim(),
                Telephones = student.Telephones?.Select(t => new { t.Number, t.Type, t.IsPrimary, t.IsMain }),
                GradeResults = student.GradeResults?.Select(g => new { g.Type, g.Title, g.Grade, g.Status, g.QualificationLevel, g.ReceivedDate, g.AwardCount })
            });
        }

        #endregion
    }
}
