/*
 * Tests EnrolmentViewModel, TimetableOverviewViewModel and TelephoneViewModel with no window
 * shown. Each test gets a TestEnvironment and, where it needs rows, seeds them with
 * EnrolmentProcessTests.Add. The form is only set on Session, never stored, and Dispose clears
 * Session.CurrentApplicationForm and Session.EnrolmentSetting before disposing the environment.
 * One private method is called through reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using Common.Extensions;
using Xunit;

namespace AdmissionsPlus.Tests
{
    /// <summary>
    /// The enrolment page's jobs below the screen: the students counted by enrolment status, a changed status moving a
    /// student between the status lists, the timetable overview and a student's telephone numbers. (Choosing the
    /// application form and filling the status lists run in methods that name App, whose WPF base can't load on Linux.)
    /// </summary>
    public sealed class StudentListTests : IDisposable
    {
        private readonly TestEnvironment _environment = new TestEnvironment();
        /// <summary>
        /// Only ever set on Session; the seeded rows carry the same id, f1.
        /// </summary>
        private readonly ApplicationForm _form = new ApplicationForm { AdmissionsPlusId = "f1", Name = "Sixth Form" };

        public void Dispose()
        {
            Session.CurrentApplicationForm = null;
            Session.EnrolmentSetting = null;
            _environment.Dispose();
        }

        [Fact]
        public void Students_are_counted_by_enrolment_status_whatever_its_case()
        {
            // No application form is stored yet, so loading stops before the lists, and the counts are worked out from
            // the students given.
            var viewModel = new EnrolmentViewModel();
            // The statuses come in mixed case, with Pending spelt two ways.
            viewModel.AllStudents = new[] { "Pending", "pending", "Details To Be Checked", "ready to enrol", "Enrolled", "Enrolment Waiting List", "Enrolment Declined", "Withdrawn" }
                .Select(s => new Student { EnrollmentStatus = s }).ToObservableCollection();

            viewModel.ReloadEnrolmentStatusData(true);

            // The first entry counts all eight students and the second counts both spellings of
            // Pending. The entries after the total add up to 7, so one of the eight students is
            // counted in the total only.
            Assert.Equal(new[] { 8, 2, 1, 1, 1, 1, 1 }, viewModel.EnrolmentStatuses.Select(s => s.NumberOfStudents));
            // After the reload with true, All is the only checked entry.
            Assert.True(viewModel.EnrolmentStatuses.Single(s => s.IsChecked).Type == Enums.EnrolmentStatus.All);
        }

        [Fact]
        public void A_student_whose_status_changed_moves_to_its_new_list_even_when_that_list_is_empty()
        {
            // The sync offers each updated student to every status list on the UI thread (WPF), so the private update
            // it runs per list is called here as it calls it.
            var viewModel = new EnrolmentViewModel();
            Session.CurrentApplicationForm = _form;
            var stored = new Student { AdmissionsPlusId = "s1", AdmissionsPlusApplicationFormId = "f1", EnrollmentStatus = "Pending" };
            // The lists are filled by hand; the stored and updated students share both ids.
            viewModel.PendingStudents = new ObservableCollection<Student> { stored };
            viewModel.EnrolledStudents = new ObservableCollection<Student>();
            var updated = new Student { AdmissionsPlusId = "s1", AdmissionsPlusApplicationFormId = "f1", EnrollmentStatus = "Enrolled" };
            // GetMethod returns null if the method is renamed or is no longer an instance method,
            // and the Invoke calls then throw NullReferenceException.
            var update = typeof(EnrolmentViewModel).GetMethod("UpdateExistingStudent", BindingFlags.NonPublic | BindingFlags.Instance);

            // Offered to the Pending list, the update takes out the stored student, which shares
            // its ids but now has another status.
            update.Invoke(viewModel, new object[] { updated, viewModel.PendingStudents, Enums.EnrolmentStatus.Pending });
            update.Invoke(viewModel, new object[] { updated, viewModel.EnrolledStudents, Enums.EnrolmentStatus.Enrolled });

            Assert.Empty(viewModel.PendingStudents);
            // The list holds the same updated instance that was offered, not a copy.
            Assert.Equal(new[] { updated }, viewModel.EnrolledStudents);
        }

        [Fact]
        public void Timetable_overview_places_each_course_class_in_its_blocks_with_its_head_count()
        {
            EnrolmentProcessTests.Add(
                new Course { AdmissionsPlusId = "maths", AdmissionsPlusApplicationFormId = "f1", Title = "Maths" },
                new Block { AdmissionsPlusId = "A", AdmissionsPlusApplicationFormId = "f1", Name = "A", Position = 1 },
                new Block { AdmissionsPlusId = "B", AdmissionsPlusApplicationFormId = "f1", Name = "B", Position = 2 },
                new Class { AdmissionsPlusId = "M1", AdmissionsPlusCourseId = "maths", MaximumEnrollmentsPerTeacher = 2 },
                new ClassBlock { AdmissionsPlusClassId = "M1", AdmissionsPlusBlockId = "A" },
                new ClassBlock { AdmissionsPlusClassId = "M1", AdmissionsPlusBlockId = "B" },
                new StudentClass { StudentId = "s1", AdmissionsPlusClassId = "M1", Status = "enrolled" },
                new StudentClass { StudentId = "s2", AdmissionsPlusClassId = "M1", Status = "enrolled" },
                new StudentClass { StudentId = "s3", AdmissionsPlusClassId = "M1", Status = "waiting list" },
                new StudentCourse { StudentId = "s1", AdmissionsPlusCourseId = "maths", Status = "enrolled" },
                new StudentCourse { StudentId = "s1", AdmissionsPlusCourseId = "maths", Status = "waiting list" },
                new StudentCourse { StudentId = "s3", AdmissionsPlusCourseId = "maths", Status = "waiting list" },
                new StudentCourse { StudentId = "s4", AdmissionsPlusCourseId = "maths", Status = "interested" });
            Session.CurrentApplicationForm = _form;

            var maths = new TimetableOverviewViewModel().Courses.Single();

            // s1 has both an enrolled and a waiting list row, yet one student is expected in each
            // of interested (s4), enrolled (s1) and waiting list (s3).
            Assert.Equal((1, 1, 1), (maths.NumberOfInterestedStudents, maths.NumberOfEnrolledStudents, maths.NumberOfWaitingListStudents));
            Assert.Equal(new[] { "A", "B" }, maths.Blocks.Select(b => b.Name));
            Assert.All(maths.Blocks, block =>
            {
                var m1 = block.Classes.Single();
                // M1 is linked to both blocks, so it shows once in each with that block's id.
                // "2/2" is its two enrolled class rows against a MaximumEnrollmentsPerTeacher of
                // 2, leaving out s3's waiting list row.
                Assert.Equal((block.AdmissionsPlusId, "2/2", Enums.ClassCapacityStatus.Medium), (m1.AdmissionsPlusBlockId, m1.ClassCapacity, m1.ClassCapacityStatus));
            });
        }

        [Fact]
        public void Timetable_overview_refresh_tells_the_view_of_its_new_courses_and_blocks()
        {
            Session.CurrentApplicationForm = _form;
            // Built before any course or block is stored, so its first load finds none.
            var viewModel = new TimetableOverviewViewModel();
            var changed = new List<string>();
            viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            EnrolmentProcessTests.Add(
                new Course { AdmissionsPlusId = "maths", AdmissionsPlusApplicationFormId = "f1", Title = "Maths" },
                new Block { AdmissionsPlusId = "A", AdmissionsPlusApplicationFormId = "f1", Name = "A", Position = 1 });

            viewModel.ReloadTimetable();

            // The view hears exactly these two names, Blocks before Courses.
            Assert.Equal(new[] { "Blocks", "Courses" }, changed);
            Assert.Equal("A", viewModel.Courses.Single().Blocks.Single().Name);
        }

        [Fact]
        public void Telephone_numbers_are_checked_and_their_type_shown_by_its_label()
        {
            var section = new Section
            {
                PropertyComponents = new List<PropertyComponent>
                {
                    new PropertyComponent
                    {
                        Property = new Property { Code = "phone_type" },
                        PropertyOptions = new List<PropertyOption> { new PropertyOption { Label = "Mobile", Value = "M", IsActive = true } }
                    }
                }
            };
            var good = new Telephone { Type = "M", Number = "07700900123" };
            var bad = new Telephone { Type = "M", Number = "0770 090" };
            var student = new Student { Telephones = new ObservableCollection<Telephone> { good, bad } };

            // Building the view model checks every existing telephone and fills its label from the
            // phone_type options.
            var viewModel = new TelephoneViewModel(student, section);

            Assert.Equal(("M", "Mobile", true, true), (good.Type, good.DisplayType, good.IsTypeValid, good.IsNumberValid));
            // The short number with a space fails the check.
            Assert.False(bad.IsNumberValid);
            var added = viewModel.AddNewTelephone();
            // A new telephone starts with both checks false and offers the active phone_type
            // options as its types.
            Assert.False(added.IsTypeValid || added.IsNumberValid);
            Assert.Equal("Mobile", added.Types.Single().Label);
            viewModel.RemoveTelephone(bad);
            // The new telephone is appended to the student's own collection, and removing one
            // keeps the others in order.
            Assert.Equal(new[] { good, added }, student.Telephones);
        }
    }
}
