/*
 * Builds the timetable view for the current application form. It loads that form's courses and
 * blocks plus every class, class-block link and enrolment row, then counts each course's students
 * by status. Under each of the course's blocks it places the classes of that course linked to the
 * block, each with an enrolled count and a capacity label and status. ReloadTimetable runs from
 * the constructor and may be called again. Only at the end are the new courses and blocks swapped
 * into the bound properties, and the two static helpers turn an enrolled count and a per-teacher
 * maximum into the label and status.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using Common.Extensions;
using Common.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace AdmissionsPlus.ViewModels
{
    public class TimetableOverviewViewModel : BaseViewModel
    {
        #region Properties

        private ObservableCollection<Course> _courses = new ObservableCollection<Course>();
        private ObservableCollection<Block> _blocks = new ObservableCollection<Block>();

        /// <summary>
        /// The form's courses with their blocks and classes; replaced on each reload, which the view is told of.
        /// </summary>
        public ObservableCollection<Course> Courses
        {
            get => _courses;
            // SetProperty stores the new collection and notifies the view, unlike the plain
            // auto-properties below.
            set => SetProperty(ref _courses, value);
        }

        /// <summary>
        /// The form's blocks, the timetable's columns; replaced on each reload, which the view is told of.
        /// </summary>
        public ObservableCollection<Block> Blocks
        {
            get => _blocks;
            set => SetProperty(ref _blocks, value);
        }

        /// <summary>
        /// The four collections below hold full table contents for in-memory filtering. They are
        /// replaced without change notification.
        /// </summary>
        public ObservableCollection<ClassBlock> ClassBlocks { get; set; }

        public ObservableCollection<Class> Classes { get; set; }

        public ObservableCollection<StudentClass> StudentClasses { get; set; }

        public ObservableCollection<StudentCourse> StudentCourses { get; set; }

        #endregion

        #region Constructor

        public TimetableOverviewViewModel()
        {
            // Construction therefore queries the database; with no current form it only sets
            // ErrorMessage and logs.
            ReloadTimetable();
        }

        #endregion

        #region Methods

        public void ReloadTimetable()
        {
            // Without a selected form there is nothing to filter by, so nothing is reset or
            // loaded.
            if (Session.CurrentApplicationForm == null)
            {
                ErrorMessage = "Unexpected error: no Application Form is selected. Please try again.";
                Common.Log.Event(ErrorMessage, Common.Shared.SharedEnums.LogLevel.Error);
                return;
            }

            try
            {
                // Reset collections; courses and blocks are built apart and replace the bound ones once complete.
                ObservableCollection<Course> courses;
                ObservableCollection<Block> blocks;
                Classes = new ObservableCollection<Class>();
                ClassBlocks = new ObservableCollection<ClassBlock>();
                StudentClasses = new ObservableCollection<StudentClass>();
                StudentCourses = new ObservableCollection<StudentCourse>();

                // Get courses, blocks, classes and student enrolments from database
                using (var dc = new DbContext())
                {
                    // Courses with a null form id never match, and the list is ordered by trimmed,
                    // lower-cased title.
                    courses = (from c in dc.Set<Course>()
                               where c.AdmissionsPlusApplicationFormId != null &&
                                     Session.CurrentApplicationForm.AdmissionsPlusId != null &&
                                     c.AdmissionsPlusApplicationFormId == Session.CurrentApplicationForm.AdmissionsPlusId
                               orderby c.Title.Trim().ToLower()
                               select c).ToObservableCollection();

                    // Block order by Position gives the column order of the timetable.
                    blocks = (from b in dc.Set<Block>()
                              where b.AdmissionsPlusApplicationFormId != null &&
                                    Session.CurrentApplicationForm.AdmissionsPlusId != null &&
                                    b.AdmissionsPlusApplicationFormId == Session.CurrentApplicationForm.AdmissionsPlusId
                              orderby b.Position
                              select b).ToObservableCollection();

                    // These four tables are read in full, not limited to the current form; the
                    // loops below keep only rows linked to this form's courses and blocks.
                    Classes = (from c in dc.Set<Class>()
                               select c).ToObservableCollection();

                    ClassBlocks = (from cb in dc.Set<ClassBlock>()
                                   select cb).ToObservableCollection();

                    StudentClasses = (from sc in dc.Set<StudentClass>()
                                      select sc).ToObservableCollection();

                    StudentCourses = (from c in dc.Set<StudentCourse>()
                                      select c).ToObservableCollection();
                }

                // Filter information for each course/block/class
                foreach (var course in courses)
                {
                    // Count interested, enrolled, waiting list and offer students for course
                    course.NumberOfInterestedStudents = StudentCourses.Count(sc => course.AdmissionsPlusId == sc.AdmissionsPlusCourseId && sc.AppStatus == Enums.StudentCourseStatus.Interested);
                    course.NumberOfEnrolledStudents = StudentCourses.Count(sc => course.AdmissionsPlusId == sc.AdmissionsPlusCourseId && sc.AppStatus == Enums.StudentCourseStatus.Enrolled);
                    // A waiting-list row is skipped when the same student also has an Enrolled row
                    // for this course. A student with both rows counts once as enrolled and not as
                    // waiting, while interested and offered rows are counted as they are.
                    course.NumberOfWaitingListStudents = StudentCourses.Count(sc => course.AdmissionsPlusId == sc.AdmissionsPlusCourseId && sc.AppStatus == Enums.StudentCourseStatus.WaitingList && !StudentCourses.Any(c => c.StudentId == sc.StudentId && c.AdmissionsPlusCourseId == sc.AdmissionsPlusCourseId && c.AppStatus == Enums.StudentCourseStatus.Enrolled));
                    course.NumberOfOfferedStudents = StudentCourses.Count(sc => course.AdmissionsPlusId == sc.AdmissionsPlusCourseId && sc.AppStatus == Enums.StudentCourseStatus.OfferList);

                    // Use all blocks if course has no block
                    if (course.Blocks.IsEmpty())
                    {
                        // A course with no blocks of its own is laid out across every block of the
                        // form.
                        course.Blocks = blocks.ToObservableCollection().Clone();
                    }

                    // Filter classes based on block
                    foreach (var block in course.Blocks)
                    {
                        // These are the link rows for this block; a null block id on either side
                        // never matches.
                        var classBlocks = ClassBlocks.Where(cb => cb.AdmissionsPlusBlockId != null &&
                                                                  block.AdmissionsPlusId != null &&
                                                                  cb.AdmissionsPlusBlockId == block.AdmissionsPlusId).ToList();

                        // A class is kept only if it is linked to this block and belongs to this
                        // course, so the same block can show different classes under different
                        // courses.
                        var currentClasses = Classes.Where(c => classBlocks.Any(cb => cb.AdmissionsPlusClassId != null && c.AdmissionsPlusId != null && cb.AdmissionsPlusClassId == c.AdmissionsPlusId) &&
                                                                c.AdmissionsPlusCourseId != null && course.AdmissionsPlusId != null && c.AdmissionsPlusCourseId == course.AdmissionsPlusId).ToObservableCollection();

                        // IsEmpty covers a block with no classes yet, and a fresh collection is
                        // assigned before classes are added.
                        if (block.Classes.IsEmpty())
                        {
                            block.Classes = new ObservableCollection<Class>();
                        }

                        foreach (var currentClass in currentClasses)
                        {
                            // Classes are matched by AdmissionsPlusId, so a reload updates a class
                            // already in the block instead of adding it twice.
                            var existingClass = block.Classes.FirstOrDefault(c => c.AdmissionsPlusId != null && currentClass.AdmissionsPlusId != null &&
                                                                                  c.AdmissionsPlusId == currentClass.AdmissionsPlusId);

                            if (existingClass == null)
                            {
                                // The added class is a Clone carrying this course's and block's
                                // ids, so it records which cell of the timetable it sits in.
                                var classToAdd = currentClass.Clone();
                                classToAdd.AdmissionsPlusCourseId = course.AdmissionsPlusId;
                                classToAdd.AdmissionsPlusBlockId = block.AdmissionsPlusId;
                                // Only StudentClass rows with Enrolled status for this class are
                                // counted; rows of other statuses do not add to capacity.
                                classToAdd.NumberOfEnrolledStudents = StudentClasses.Count(sc => sc.AdmissionsPlusClassId != null &&
                                                                                                 currentClass.AdmissionsPlusId != null &&
                                                                                                 sc.AdmissionsPlusClassId == currentClass.AdmissionsPlusId && sc.AppStatus == Enums.StudentCourseStatus.Enrolled);

                                // Class capacity (e.g: 5/20)
                                classToAdd.ClassCapacity = CalculateClassCapacity(classToAdd.NumberOfEnrolledStudents, classToAdd.MaximumEnrollmentsPerTeacher);
                                classToAdd.ClassCapacityStatus = CalculateClassCapacityStatus(classToAdd.NumberOfEnrolledStudents, classToAdd.MaximumEnrollmentsPerTeacher);

                                block.Classes.Add(classToAdd);
                            }
                            else
                            {
                                // An existing class keeps its place and only has its count,
                                // capacity label and status recomputed from the fresh enrolment
                                // rows.
                                existingClass.NumberOfEnrolledStudents = StudentClasses.Count(sc => sc.AdmissionsPlusClassId != null &&
                                                                                                    currentClass.AdmissionsPlusId != null &&
                                                                                                    sc.AdmissionsPlusClassId == currentClass.AdmissionsPlusId && sc.AppStatus == Enums.StudentCourseStatus.Enrolled);

                                // Class capacity (e.g: 5/20)
                                existingClass.ClassCapacity = CalculateClassCapacity(existingClass.NumberOfEnrolledStudents, existingClass.MaximumEnrollmentsPerTeacher);
                                existingClass.ClassCapacityStatus = CalculateClassCapacityStatus(existingClass.NumberOfEnrolledStudents, existingClass.MaximumEnrollmentsPerTeacher);
                            }
                        }
                    }
                }

                // Assigning blocks and then courses only now means the view sees finished data and
                // raises one change notification per property.
                Blocks = blocks;
                Courses = courses;
            }
            catch (Exception ex)
            {
                // On failure the courses and blocks keep their previous values; the other collections keep
                // whatever was assigned before the exception, which may be only partly filled.
                Common.Log.Event("Cannot reload timetable", ex, Common.Shared.SharedEnums.LogLevel.Error);
            }
        }

        /// <summary>
        /// Turns an enrolled count and a per-teacher maximum into a display label. When ToInt gives
        /// zero or less, only the count is shown, e.g. 5 students with no maximum gives "5", and 5
        /// with a maximum of 20 gives "5/20".
        /// </summary>
        internal static string CalculateClassCapacity(int numberOfStudents, int? maximumEnrollmentsPerTeacher)
        {
            // Class capacity (e.g: 5/20)
            if (maximumEnrollmentsPerTeacher.ToInt() <= 0)
            {
                return numberOfStudents.ToString();
            }

            return $"{numberOfStudents}/{maximumEnrollmentsPerTeacher}";
        }

        /// <summary>
        /// Grades how full a class is against its per-teacher maximum. Taking a maximum of 20 as an
        /// example, 21 students gives High, 17 gives Medium because it is over 16, and 16 gives
        /// Low. A maximum for which ToInt gives 0 is always Low.
        /// </summary>
        internal static Enums.ClassCapacityStatus CalculateClassCapacityStatus(int numberOfStudents, int? maximumEnrollmentsPerTeacher)
        {
            // Class capacity status
            if (maximumEnrollmentsPerTeacher.ToInt() == 0)
            {
                return Enums.ClassCapacityStatus.Low;
            }

            // This comparison uses the nullable maximum directly. With a negative maximum, any
            // count of zero or more is greater, so the result is High.
            if (numberOfStudents > maximumEnrollmentsPerTeacher)
            {
                return Enums.ClassCapacityStatus.High;
            }

            // The Medium threshold is 80 percent of the maximum, and the comparison is strictly
            // greater, so exactly 80 percent stays Low.
            if (numberOfStudents > maximumEnrollmentsPerTeacher * 0.8)
            {
                return Enums.ClassCapacityStatus.Medium;
            }

            return Enums.ClassCapacityStatus.Low;
        }

        #endregion
    }
}
