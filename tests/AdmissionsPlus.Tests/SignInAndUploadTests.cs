/*
 * Drives sign-in and the student uploads through a TestEnvironment built from a JSON school whose
 * lists seed the server's records, then checks both sides: the server through
 * environment.Server.Records and the local store through a fresh DbContext. Each test owns its
 * environment through a using declaration, so it is disposed when the test ends. The upload tests
 * set the static Session.CurrentApplicationForm (and Session.IsReUploadStudentData) before calling
 * the view models and set them back afterwards, so a later test does not start with a form still
 * selected. Each save step calls the upload first and the local Save second.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using Common.Extensions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AdmissionsPlus.Tests
{
    /// <summary>
    /// Sign-in and the uploads against the live-sync server stand-in. The sign-in view models read App.AppSettings and
    /// App.MainWindow (WPF, which can't load on Linux), so sign-in is run one level below them: the staffs/login exchange
    /// through Common's client into Authentication, which both view models read.
    /// </summary>
    public sealed class SignInAndUploadTests
    {
        /// <summary>
        /// A new JObject is parsed on each call, so a test can add lists to its copy without
        /// touching other tests. It seeds one staff, id 11, and one student, id 501, with aplus_id
        /// A1 and form F1. These are the keys the local rows in the upload tests point to.
        /// </summary>
        private static JObject School() => JObject.Parse(@"{ 'lists': {
            'staffs': [ { 'id': '11', 'email': 'ann@school.example', 'password': 'secret', 'first_name': 'Ann', 'last_name': 'Lee' } ],
            'students': [ { 'id': '501', 'aplus_id': 'A1', 'application_form_id': 'F1', 'legal_forename': 'Ben', 'legal_surname': 'Hall',
                            'enrollment_status': 'Enrolled', 'application_status': 'Completed' } ] } }");

        private static Authentication SignIn(string password)
        {
            // Posts email, password and version to the login path at the school's live-sync URL
            // and returns the parsed Response. Only the password changes between calls.
            return ApiExtensions.Post<Authentication>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_LOGIN,
                new { email = "ann@school.example", password, version = "1.0.0.0" }).Response;
        }

        [Fact]
        public void Sign_in_is_accepted_with_the_school_keys_and_refused_with_e401_inside_a_success()
        {
            using var environment = new TestEnvironment(School());

            var authentication = SignIn("secret");

            Assert.True(authentication.IsSuccess);
            // The keys handed back must be the server's own pair, compared as one tuple so that a
            // swapped key and secret also fail.
            Assert.Equal((environment.Server.ApiKey, environment.Server.ApiSecret), (authentication.ApiKey, authentication.ApiSecret));
            Assert.Equal("Ann Lee", authentication.FirstName + " " + authentication.LastName);

            // The same account with a bad password still gets a parsed answer. The refusal shows
            // only as IsSuccess false, code e401 and no ApiKey.
            authentication = SignIn("wrong");

            Assert.False(authentication.IsSuccess);
            Assert.Equal("e401", authentication.ErrorCode);
            Assert.Null(authentication.ApiKey);
        }

        [Fact]
        public void Saving_a_student_uploads_its_courses_classes_grades_telephones_and_removals_and_a_second_save_adds_nothing()
        {
            var school = School();
            // Server grade 801 belongs to student 501 and matches the local GradeResult carrying
            // LiveSyncGradeResultId 801 below. Changing the grade later must therefore update this
            // record, and the single-record check at the end proves no second one is made.
            school["lists"]["exam_results"] = JArray.Parse("[{ id: '801', student_id: '501', resultable_id: 'A1', resultable_type: 'User', title: 'Maths', grade: '6' }]");
            using var environment = new TestEnvironment(school);
            var form = new ApplicationForm { AdmissionsPlusId = "F1", Name = "Sixth form" };
            var student = new Student { LiveSyncStudentId = "501", AdmissionsPlusId = "A1", AdmissionsPlusApplicationFormId = "F1", LegalForename = "Ben", LegalSurname = "Hall", EnrollmentStatus = "Enrolled", ApplicationStatus = "Completed" };
            // Local school: form F1, course C1, block B1 holding class K1 through ClassBlock, and
            // the student with one selected_to_enrol course, grade 801 and one telephone. The
            // server starts with none of the courses, classes or telephones.
            using (var dbContext = new DbContext())
            {
                dbContext.Set<ApplicationForm>().Add(form);
                dbContext.Set<Course>().Add(new Course { AdmissionsPlusId = "C1", AdmissionsPlusApplicationFormId = "F1", Title = "Maths" });
                dbContext.Set<Block>().Add(new Block { AdmissionsPlusId = "B1", AdmissionsPlusApplicationFormId = "F1", Name = "A", Position = 1 });
                dbContext.Set<Class>().Add(new Class { AdmissionsPlusId = "K1", AdmissionsPlusCourseId = "C1", Name = "Maths A", Code = "MA" });
                dbContext.Set<ClassBlock>().Add(new ClassBlock { AdmissionsPlusClassId = "K1", AdmissionsPlusBlockId = "B1" });
                dbContext.Set<Student>().Add(student);
                dbContext.Set<StudentCourse>().Add(new StudentCourse { StudentId = student.AppId, AdmissionsPlusStudentId = "A1", AdmissionsPlusCourseId = "C1", Status = "selected_to_enrol" });
                dbContext.Set<GradeResult>().Add(new GradeResult { LiveSyncGradeResultId = "801", ResultableType = "User", AppResultableId = student.AppId, Title = "Maths", Grade = "6" });
                dbContext.Set<Telephone>().Add(new Telephone { AdmissionsPlusStudentId = "A1", Number = "07700900123", Type = "M" });
                Assert.True(dbContext.SaveChanges() > 0);
            }
            // Set before the view model is built and cleared again after the second round of
            // saves.
            Session.CurrentApplicationForm = form;

            // The teacher enrols the student in K1 and saves twice (Save, then Enrol), as the dialog saves: upload, then store.
            var viewModel = new EnrolmentProcessViewModel(student);
            // F1 has one course with one block holding one class, so Single finds K1.
            var k1 = viewModel.SelectedCourses.Single().Blocks.SelectMany(b => b.Classes).Single();
            k1.IsSelected = true;
            viewModel.UpdateTimetableData(k1);
            // The second pass must upload and store nothing new. The record and row counts checked
            // below would grow if it did.
            for (var i = 0; i < 2; i++)
            {
                viewModel.SaveStudentDataToLiveSync(true);
                viewModel.Save(true);
            }

            Assert.Empty(viewModel.ErrorMessage);
            // Enrolling adds an enrolled C1 row beside the original selected_to_enrol one, so the
            // server holds exactly two C1 records. OrderBy on the status puts enrolled before
            // selected_to_enrol to match the expected order.
            Assert.Equal(new[] { ("501", "A1", "C1", "enrolled"), ("501", "A1", "C1", "selected_to_enrol") }, environment.Server.Records(Constants.API_LIVE_SYNC_STUDENT_COURSES)
                .Select(r => ((string)r["student_id"], (string)r["user_id"], (string)r["course_id"], (string)r["status"])).OrderBy(r => r.Item4));
            Assert.Equal("K1", (string)Assert.Single(environment.Server.Records(Constants.API_LIVE_SYNC_STUDENT_CLASSES))["clazz_id"]);
            var telephone = Assert.Single(environment.Server.Records(Constants.API_LIVE_SYNC_TELEPHONES));
            Assert.Equal(("501", "07700900123"), ((string)telephone["student_id"], (string)telephone["number"]));
            Assert.False(viewModel.Student.NeedReUploadData);
            // The local UpdatedAt, written with LOCAL_DATE_TIME_FORMAT, must equal the updated_at
            // string the server holds for the student.
            Assert.Equal((string)environment.Server.Records(Constants.API_LIVE_SYNC_STUDENTS).Single()["updated_at"], viewModel.Student.UpdatedAt?.ToString(Constants.LOCAL_DATE_TIME_FORMAT));

            using (var dbContext = new DbContext())
            {
                // Two courses, one class and one telephone locally, the same counts as the server
                // after two saves.
                Assert.Equal((2, 1, 1), (dbContext.Set<StudentCourse>().Count(), dbContext.Set<StudentClass>().Count(), dbContext.Set<Telephone>().Count()));
            }

            // The teacher changes the grade and un-enrols.
            viewModel.Student.GradeResults.Single().Grade = "7";
            // Un-enrol, rebuild the timetable with no class, then upload and store in the same
            // order as the loop.
            viewModel.HandleUnEnrol();
            viewModel.UpdateTimetableData();
            viewModel.SaveStudentDataToLiveSync(true);
            viewModel.Save(true);
            Session.CurrentApplicationForm = null;

            Assert.Empty(viewModel.ErrorMessage);
            var grade = Assert.Single(environment.Server.Records(Constants.API_LIVE_SYNC_GRADE_RESULTS));
            Assert.Equal(("801", "7"), ((string)grade["id"], (string)grade["grade"]));
            // Un-enrolling removes the enrolled course record and the K1 class record on the
            // server. Only the selected_to_enrol course and the telephone remain.
            var course = Assert.Single(environment.Server.Records(Constants.API_LIVE_SYNC_STUDENT_COURSES));
            Assert.Equal("selected_to_enrol", (string)course["status"]);
            Assert.Empty(environment.Server.Records(Constants.API_LIVE_SYNC_STUDENT_CLASSES));
            Assert.Single(environment.Server.Records(Constants.API_LIVE_SYNC_TELEPHONES));
            using var database = new DbContext();
            // The surviving local course row holds the id the server gave its record.
            Assert.Equal((string)course["id"], database.Set<StudentCourse>().Single().LiveSyncStudentCourseId);
            Assert.Single(database.Set<Telephone>());
        }

        [Fact]
        public void The_background_re_upload_stores_the_ids_the_server_answers()
        {
            using var environment = new TestEnvironment(School());
            // Made while the database is empty: loading students into its lists needs WPF.
            var enrolment = new EnrolmentViewModel();
            var form = new ApplicationForm { AdmissionsPlusId = "F1", Name = "Sixth form" };
            // Flagged for re-upload. Its course and grade carry no live-sync ids yet, so the
            // re-upload has to create them and write the answered ids back.
            var student = new Student { LiveSyncStudentId = "501", AdmissionsPlusId = "A1", AdmissionsPlusApplicationFormId = "F1", LegalForename = "Ben", LegalSurname = "Hall", EnrollmentStatus = "Pending", NeedReUploadData = true };
            using (var dbContext = new DbContext())
            {
                dbContext.Set<ApplicationForm>().Add(form);
                dbContext.Set<Course>().Add(new Course { AdmissionsPlusId = "C1", AdmissionsPlusApplicationFormId = "F1", Title = "Maths" });
                dbContext.Set<Student>().Add(student);
                dbContext.Set<StudentCourse>().Add(new StudentCourse { StudentId = student.AppId, AdmissionsPlusStudentId = "A1", AdmissionsPlusCourseId = "C1", Status = "offer" });
                dbContext.Set<GradeResult>().Add(new GradeResult { ResultableType = "User", AppResultableId = student.AppId, Title = "Maths", Grade = "6" });
                dbContext.SaveChanges();
            }
            Session.CurrentApplicationForm = form;
            // Both Session values are set before the call and cleared right after it.
            Session.IsReUploadStudentData = true;

            // Returns true, and the flag on the stored student is then cleared.
            Assert.True(enrolment.ReUploadStudentData());
            Session.CurrentApplicationForm = null;
            Session.IsReUploadStudentData = false;

            using var database = new DbContext();
            Assert.False(database.Set<Student>().Single().NeedReUploadData);
            Assert.Equal((string)environment.Server.Records(Constants.API_LIVE_SYNC_STUDENT_COURSES).Single()["id"], database.Set<StudentCourse>().Single().LiveSyncStudentCourseId);
            Assert.Equal((string)environment.Server.Records(Constants.API_LIVE_SYNC_GRADE_RESULTS).Single()["id"], database.Set<GradeResult>().Single().LiveSyncGradeResultId);
        }

        [Fact]
        public void A_new_student_reaches_the_server_and_keeps_its_id()
        {
            using var environment = new TestEnvironment(School());
            // A student with no live-sync id and one grade. The upload must create both records on
            // the server.
            var viewModel = new AddNewStudentViewModel
            {
                Student = new Student
                {
                    LegalForename = "Ada", LegalSurname = "Byron", Birthday = new DateTime(2008, 12, 10), Gender = "Female",
                    ApplicationStatus = "Incomplete", EnrollmentStatus = "Pending", AdmissionsPlusApplicationFormId = "F1",
                    GradeResults = new ObservableCollection<GradeResult> { new GradeResult { Title = "Maths", Grade = "7" } }
                }
            };

            // The properties are filled first, then the student is uploaded, then stored locally,
            // so the stored row can keep the server's id.
            viewModel.UpdateStudentProperties();
            viewModel.SaveNewStudentToLiveSync();
            viewModel.Save();

            Assert.Empty(viewModel.ErrorMessage);
            var uploaded = environment.Server.Records(Constants.API_LIVE_SYNC_STUDENTS).Single(s => (string)s["legal_forename"] == "Ada");
            // Substring(0, 10) keeps only the date part, so "2008-12-10" matches whether or not
            // the server adds a time. A missing birthday stays null and fails the assert rather
            // than throwing.
            Assert.Equal(("Byron", "F1", "2008-12-10"), ((string)uploaded["legal_surname"], (string)uploaded["application_form_id"], ((string)uploaded["birthday"])?.Substring(0, 10)));
            using var dbContext = new DbContext();
            var saved = dbContext.Set<Student>().Single(s => s.AppId == viewModel.Student.AppId);
            Assert.Equal((string)uploaded["id"], saved.LiveSyncStudentId);
            Assert.False(saved.NeedReUploadData);
            var grade = dbContext.Set<GradeResult>().Single();
            var uploadedGrade = environment.Server.Records(Constants.API_LIVE_SYNC_GRADE_RESULTS).Single();
            // Locally the grade points to the student's AppId. On the server it points to the
            // student's server id, and it carries grade 7.
            Assert.Equal((saved.AppId, (string)uploaded["id"], "7"), (grade.AppResultableId, (string)uploadedGrade["student_id"], (string)uploadedGrade["grade"]));
            Assert.Equal((string)uploadedGrade["id"], grade.LiveSyncGradeResultId);
        }
    }
}
