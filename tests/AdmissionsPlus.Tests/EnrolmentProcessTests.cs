/*
 * Tests EnrolmentProcessViewModel against rows stored in the local database. The constructor
 * stores form f1 with an enrolment setting, a grade conversion, three courses, two blocks and four
 * one-seat classes, then makes f1 the session's current form. Each test adds students with
 * AddStudent and extra rows with the static Add, then builds a view model on the student. It
 * changes the view model as the screen would, calls Save and reads the stored rows back through
 * Rows. Dispose clears the current form before disposing the TestEnvironment, and the other test
 * classes seed their rows through Add too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using Xunit;

namespace AdmissionsPlus.Tests
{
    /// <summary>
    /// A student's enrolment process (EnrolmentProcessViewModel) on a school seeded in the local database: a form with
    /// Maths (class M1 in block A, M2 in block B), Physics (P1 in block A) and Art (A1 in block B).
    /// </summary>
    public sealed class EnrolmentProcessTests : IDisposable
    {
        /// <summary>
        /// Created in a field initializer, so it exists before the constructor opens its first
        /// DbContext.
        /// </summary>
        private readonly TestEnvironment _environment = new TestEnvironment();
        /// <summary>
        /// With an APS of 7, the restriction by entry requirement puts Physics (minimum 8) on the
        /// waiting list; clash prevention and the per-subject cap, with one seat per class, drive
        /// the allocation test.
        /// </summary>
        private readonly EnrolmentSetting _setting = new EnrolmentSetting
        {
            AdmissionsPlusApplicationFormId = "f1",
            ExternalRestrictApplyByEntryRequirementByTeacher = true,
            CalculateApsBasedOnAllGrade = true,
            CalculatedApsCategories = new List<string> { "GCSE" },
            IsSubjectClashPrevented = true,
            CapOnApplicantsToEnrolPerSubject = true
        };

        public EnrolmentProcessTests()
        {
            var form = new ApplicationForm { AdmissionsPlusId = "f1", Name = "Sixth Form", IsSelected = true };
            // The only conversion row turns "7" into 7, so a student made by AddStudent scores an
            // APS of 7: above Maths's 6 and below Physics's 8, while Art has no minimum.
            Add(form, _setting,
                new ConversionGrade { OriginGrade = "7", ConvertedGradeFirst = 7 },
                new Course { AdmissionsPlusId = "maths", AdmissionsPlusApplicationFormId = "f1", Title = "Maths", MinimumApsRequirement = 6 },
                new Course { AdmissionsPlusId = "physics", AdmissionsPlusApplicationFormId = "f1", Title = "Physics", MinimumApsRequirement = 8 },
                new Course { AdmissionsPlusId = "art", AdmissionsPlusApplicationFormId = "f1", Title = "Art" },
                new Block { AdmissionsPlusId = "A", AdmissionsPlusApplicationFormId = "f1", Name = "A", Position = 1 },
                new Block { AdmissionsPlusId = "B", AdmissionsPlusApplicationFormId = "f1", Name = "B", Position = 2 });
            // Each class sits in one block through a ClassBlock row. M1 and P1 share block A, so
            // taking both clashes, and a capacity of 1 means one enrolled student fills a class.
            foreach (var (classId, courseId, blockId) in new[] { ("M1", "maths", "A"), ("M2", "maths", "B"), ("P1", "physics", "A"), ("A1", "art", "B") })
            {
                Add(new Class { AdmissionsPlusId = classId, AdmissionsPlusCourseId = courseId, Name = classId, Code = classId, MaximumEnrollmentsPerTeacher = 1 },
                    new ClassBlock { AdmissionsPlusClassId = classId, AdmissionsPlusBlockId = blockId });
            }
            Session.CurrentApplicationForm = form;
        }

        public void Dispose()
        {
            Session.CurrentApplicationForm = null;
            _environment.Dispose();
        }

        /// <summary>
        /// Opens a new context per call and uses the untyped Set(row.GetType()), so rows of
        /// different entity types can go in one call and one SaveChanges. The params array is
        /// BaseEntity[], so a LINQ result must first be turned into an array, as AddStudent does.
        /// </summary>
        internal static void Add(params BaseEntity[] rows)
        {
            using (var dbContext = new DbContext())
            {
                foreach (var row in rows)
                {
                    dbContext.Set(row.GetType()).Add(row);
                }
                dbContext.SaveChanges();
            }
        }

        // A student with APS 7 (two GCSE 7s) and a course row per (course, status).
        private static Student AddStudent(string id, params (string Course, string Status)[] courses)
        {
            // id may be null, as for a student made in the app; the grade rows below take AppId
            // before the student is saved, so it is already known here.
            var student = new Student { AdmissionsPlusId = id, AdmissionsPlusApplicationFormId = "f1", LegalForename = "Ada", LegalSurname = id, EnrollmentStatus = "Pending", ApplicationStatus = "Completed" };
            Add(student,
                new GradeResult { ResultableType = "User", AppResultableId = student.AppId, Type = "GCSE", Title = "Maths", Grade = "7", AwardCount = 1 },
                new GradeResult { ResultableType = "User", AppResultableId = student.AppId, Type = "GCSE", Title = "English", Grade = "7", AwardCount = 1 });
            // There is one row per pair, so the same course may appear twice with different
            // statuses; with no pairs the array is empty and the save has nothing to write.
            Add(courses.Select(c => new StudentCourse { StudentId = student.AppId, AdmissionsPlusStudentId = id, AdmissionsPlusCourseId = c.Course, Status = c.Status }).ToArray());
            return student;
        }

        /// <summary>
        /// Loads the whole table and filters in memory, since of and text are delegates and not
        /// expressions; the sort makes comparisons independent of storage order.
        /// </summary>
        private static List<string> Rows<T>(Func<T, bool> of, Func<T, string> text) where T : class
        {
            using (var dbContext = new DbContext())
            {
                return dbContext.Set<T>().ToList().Where(of).Select(text).OrderBy(t => t).ToList();
            }
        }

        [Fact]
        public void Enrolment_process_lists_courses_by_the_rules_and_saves_statuses_courses_and_classes()
        {
            var student = AddStudent("s1", ("maths", "interested"), ("physics", "interested"), ("maths", "selected_to_enrol"));
            Add(new StudentProperty { AdmissionsPlusModelId = "s1", AdmissionsPlusPropertyId = "colour", Value = "Blue" },
                new Telephone { AdmissionsPlusStudentId = "s1", Number = "07700900123", Type = "M", IsPrimary = true });

            var viewModel = new EnrolmentProcessViewModel(student);

            Assert.Equal("Blue", viewModel.Student.Properties.Single().Value);

            Assert.Equal(7, viewModel.Student.AveragePointScore);
            // Each course appears once however many rows the student has for it, and Art, with no
            // row, is left out.
            Assert.Equal(new[] { "Maths", "Physics" }, viewModel.ApplicationFormCourses.Select(c => c.Title));
            // Art, with no minimum, and Maths pass; Physics fails on APS 7 against its 8 and goes
            // to the waiting list with that reason.
            Assert.Equal(new[] { "Art", "Maths" }, viewModel.EligibleCourses.Select(c => c.Title));
            Assert.Contains("minimum APS of 8", viewModel.WaitingListCourses.Single(c => c.Title == "Physics").QualifiedErrors.Single());
            // The selected_to_enrol row makes Maths the one course to confirm and ticks it as
            // confirmed among the eligible ones.
            Assert.Equal("Maths", viewModel.ConfirmCourses.Single().Title);
            Assert.True(viewModel.EligibleCourses.Single(c => c.Title == "Maths").IsConfirmed);
            // Straight after loading, nothing counts as changed.
            Assert.False(viewModel.CheckDataChange());

            var m1 = viewModel.SelectedCourses.Single().Blocks.SelectMany(b => b.Classes).Single(c => c.Name == "M1");
            m1.IsSelected = true;
            // The timetable is updated with the class just ticked, before the status change and
            // the save.
            viewModel.UpdateTimetableData(m1);
            viewModel.Student.EnrollmentStatus = "Enrolled";
            Assert.True(viewModel.CheckDataChange());
            viewModel.Save(true);

            Assert.Empty(viewModel.ErrorMessage);
            Assert.False(viewModel.CheckDataChange());
            Assert.Equal(new[] { "Enrolled" }, Rows<Student>(s => s.AppId == student.AppId, s => s.EnrollmentStatus));
            // The existing rows stay, and Save adds an enrolled row for Maths beside them.
            Assert.Equal(new[] { "interested maths", "interested physics", "selected_to_enrol maths", "enrolled maths" }.OrderBy(t => t),
                         Rows<StudentCourse>(sc => sc.StudentId == student.AppId, sc => sc.Status + " " + sc.AdmissionsPlusCourseId));
            Assert.Equal(new[] { "M1 enrolled" }, Rows<StudentClass>(sc => sc.StudentId == student.AppId, sc => sc.AdmissionsPlusClassId + " " + sc.Status));
            // The telephone, matched by AdmissionsPlusStudentId, is kept as one row with its type.
            Assert.Equal(new[] { "07700900123 M" }, Rows<Telephone>(t => t.AdmissionsPlusStudentId == "s1", t => t.Number + " " + t.Type));

            // Un-enrolling keeps the confirmed course and takes the student out of the class.
            viewModel = new EnrolmentProcessViewModel(student);
            // The new view model finds the stored class row, so Maths shows a class as chosen.
            Assert.True(viewModel.SelectedCourses.Single().IsClassSelected);
            viewModel.HandleUnEnrol();
            viewModel.UpdateTimetableData();
            viewModel.Student.EnrollmentStatus = "Ready To Enrol";
            viewModel.Save(true);

            // Only the enrolled course row and the class row go; interested rows are filtered out
            // of the course check below.
            Assert.Empty(Rows<StudentClass>(sc => sc.StudentId == student.AppId, sc => sc.AdmissionsPlusClassId));
            Assert.Equal(new[] { "selected_to_enrol maths" }, Rows<StudentCourse>(sc => sc.StudentId == student.AppId && sc.Status != "interested", sc => sc.Status + " " + sc.AdmissionsPlusCourseId));
            Assert.Equal(new[] { "Ready To Enrol" }, Rows<Student>(s => s.AppId == student.AppId, s => s.EnrollmentStatus));
        }

        [Fact]
        public void The_profile_shows_each_school_history_by_its_name_and_dates()
        {
            var student = AddStudent("s1");
            Add(new SchoolHistory { AdmissionsPlusStudentId = "s1", Name = "Oak Primary", StartDate = new DateTime(2015, 9, 1), EndDate = new DateTime(2021, 7, 20) },
                new SchoolHistory { AdmissionsPlusStudentId = "s1", SchoolNameNotInList = true, OtherSchoolName = "Elm Academy", StartDate = new DateTime(2021, 9, 1), IsCurrent = true });

            var viewModel = new EnrolmentProcessViewModel(student);

            // A listed school shows Name and one not in the list shows OtherSchoolName. IsCurrent
            // with no end date reads "to now", and dates show day-month-year.
            Assert.Equal(new[] { "Oak Primary (01-09-2015 to 20-07-2021)", "Elm Academy (01-09-2021 to now)" }, viewModel.Student.SchoolHistories.Select(h => h.ToString()));
        }

        [Fact]
        public void Saving_one_students_lists_takes_off_only_its_own_rows_courses_coming_from_its_own_form()
        {
            var rows = new[] { ("art", "offer"), ("physics", "waiting list"), ("maths", "selected_to_enrol") };
            var student = AddStudent("s1", rows);
            var other = AddStudent("s2", rows);
            // The session form changes to f2 after both students are stored, yet the lists still
            // come from the student's own form, f1.
            Session.CurrentApplicationForm = new ApplicationForm { AdmissionsPlusId = "f2", Name = "Another form" };

            var viewModel = new EnrolmentProcessViewModel(student);
            Assert.Equal(new[] { "Art" }, viewModel.OfferListCourses.Select(c => c.Title));
            // Each list is emptied or unticked, so saving should remove all three of s1's rows
            // while s2's identical rows stay.
            viewModel.OfferListCourses.Clear();
            viewModel.WaitingListCourses.Single(c => c.Title == "Physics").IsAddedToWaitingList = false;
            viewModel.ConfirmCourses.Clear();
            viewModel.Save(false);

            Assert.Empty(viewModel.ErrorMessage);
            Assert.Empty(Rows<StudentCourse>(sc => sc.StudentId == student.AppId, sc => sc.Status));
            Assert.Equal(3, Rows<StudentCourse>(sc => sc.StudentId == other.AppId, sc => sc.Status).Count);
        }

        [Fact]
        public void Saving_keeps_a_new_answer_and_the_server_ids_of_the_grades()
        {
            var student = AddStudent("s1");
            // This grade is already linked to the server by both ids and must keep them through
            // the saves.
            Add(new GradeResult { ResultableType = "User", AppResultableId = student.AppId, LiveSyncGradeResultId = "901", AdmissionsPlusId = "g1", Type = "GCSE", Title = "Art", Grade = "6" });
            var viewModel = new EnrolmentProcessViewModel(student);
            viewModel.Student.Properties.Add(new StudentProperty { AdmissionsPlusPropertyId = "colour", Property = new Property { IsSelectable = true }, Value = "Green" });

            // Saving twice checks that the second save duplicates neither the answer nor the
            // grade.
            viewModel.Save(false);
            viewModel.Save(false);

            Assert.Empty(viewModel.ErrorMessage);
            // A fresh view model reads the answer back through ValueData, and Single shows that
            // only one answer was stored.
            Assert.Equal("Green", new EnrolmentProcessViewModel(student).Student.Properties.Single().ValueData);
            Assert.Equal(new[] { "901 g1" }, Rows<GradeResult>(g => g.Title == "Art", g => g.LiveSyncGradeResultId + " " + g.AdmissionsPlusId));
        }

        [Fact]
        public void Students_made_in_the_app_keep_their_own_answer_and_phone_and_a_second_save_adds_no_phone()
        {
            // Made in the app: no Admissions+ id yet.
            var students = new[] { (Student: AddStudent(null), Colour: "Blue", Number: "07700900001"), (Student: AddStudent(null), Colour: "Red", Number: "07700900002") };
            // Another student's document and school, stored before that student has an Admissions+ id.
            Add(new Document { LiveSyncStudentId = "1001", Name = "Passport" }, new SchoolHistory { StudentId = "other", Name = "Hill School" });
            foreach (var (student, colour, number) in students)
            {
                var viewModel = new EnrolmentProcessViewModel(student);
                Assert.Empty(viewModel.Student.Properties);
                viewModel.Student.Properties.Add(new StudentProperty { AdmissionsPlusPropertyId = "colour", Property = new Property { IsSelectable = true }, Value = colour });
                viewModel.Student.Telephones.Add(new Telephone { Number = number, Type = "M" });
                viewModel.Save(false);
                viewModel.Save(false);
                Assert.Empty(viewModel.ErrorMessage);
            }

            // Each reloaded student must see only its own answer and phone, and neither the
            // Document linked by LiveSyncStudentId nor the SchoolHistory linked by StudentId
            // "other".
            foreach (var (student, colour, number) in students)
            {
                var viewModel = new EnrolmentProcessViewModel(student);
                Assert.Equal(colour, viewModel.Student.Properties.Single().ValueData);
                Assert.Equal(number, viewModel.Student.Telephones.Single().Number);
                Assert.Empty(viewModel.Student.Documents);
                Assert.Empty(viewModel.Student.SchoolHistories);
            }
            // Two students with one phone each: the second saves added no telephone rows.
            Assert.Equal(2, Rows<Telephone>(t => true, t => t.Number).Count);
        }

        [Fact]
        public void A_ticked_waiting_to_enrol_course_saved_twice_stays_one_row_and_un_ticking_removes_it()
        {
            var student = AddStudent("s1", ("physics", "waiting_to_enrol"));
            var viewModel = new EnrolmentProcessViewModel(student);
            // A waiting_to_enrol row shows Physics as ticked on the waiting list.
            Assert.True(viewModel.WaitingListCourses.Single(c => c.Title == "Physics").IsAddedToWaitingList);

            viewModel.Save(false);
            viewModel.Save(false);

            Assert.Equal(new[] { "waiting_to_enrol physics" }, Rows<StudentCourse>(sc => sc.StudentId == student.AppId, sc => sc.Status + " " + sc.AdmissionsPlusCourseId));

            viewModel = new EnrolmentProcessViewModel(student);
            // Unticking and saving deletes the row, and a fresh view model then shows Physics
            // unticked.
            viewModel.WaitingListCourses.Single(c => c.Title == "Physics").IsAddedToWaitingList = false;
            viewModel.Save(false);

            Assert.Empty(viewModel.ErrorMessage);
            Assert.Empty(Rows<StudentCourse>(sc => sc.StudentId == student.AppId, sc => sc.Status));
            Assert.False(new EnrolmentProcessViewModel(student).WaitingListCourses.Single(c => c.Title == "Physics").IsAddedToWaitingList);
        }

        [Fact]
        public void Auto_allocation_takes_a_clash_free_combination_within_capacity_and_tells_when_none_fits()
        {
            var student = AddStudent("s1", ("maths", "selected_to_enrol"), ("physics", "selected_to_enrol"));
            Add(new Class { AdmissionsPlusId = "X1", Name = "X1", Code = "X1" });
            var viewModel = new EnrolmentProcessViewModel(student);

            // A class of no course is left out. Physics has only P1 in block A, so Maths must take M2 in block B.
            viewModel.HandleAutoAllocateClasses();
            // UpdateTimetableData is called with no class after an automatic allocation, as after
            // un-enrolling.
            viewModel.UpdateTimetableData();
            viewModel.Save(true);

            Assert.Empty(viewModel.ErrorMessage);
            Assert.Equal(new[] { "M2", "P1" }, Rows<StudentClass>(sc => sc.StudentId == student.AppId, sc => sc.AdmissionsPlusClassId));

            // Another student fills M2: no clash-free combination is left, and nothing changes.
            var other = AddStudent("s2");
            // One enrolled row in M2 fills its single seat.
            Add(new StudentClass { StudentId = other.AppId, AdmissionsPlusClassId = "M2", Status = "enrolled" });
            viewModel = new EnrolmentProcessViewModel(student);
            // Un-enrolling first clears the classes loaded from the earlier save, so the
            // allocation starts from none.
            viewModel.HandleUnEnrol();
            viewModel.HandleAutoAllocateClasses();

            Assert.StartsWith("No combination of classes fits", viewModel.ErrorMessage);
            Assert.Empty(viewModel.StudentClasses);

            // Where clashes are allowed, the fallback takes the clashing M1 and P1; full M2 still stays out.
            viewModel.EnrolmentSetting.IsSubjectClashPrevented = false;
            viewModel.HandleAutoAllocateClasses();

            // The earlier error message is gone after this successful run.
            Assert.Empty(viewModel.ErrorMessage);
            Assert.Equal(new[] { "M1", "P1" }, viewModel.StudentClasses.Select(sc => sc.AdmissionsPlusClassId).OrderBy(id => id));
        }
    }
}
