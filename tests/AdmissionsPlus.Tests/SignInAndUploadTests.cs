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
        private static JObject School() => JObject.Parse(@"{ 'lists': {
            'staffs': [ { 'id': '11', 'email': 'ann@school.example', 'password': 'secret', 'first_name': 'Ann', 'last_name': 'Lee' } ],
            'students': [ { 'id': '501', 'aplus_id': 'A1', 'application_form_id': 'F1', 'legal_forename': 'Ben', 'legal_surname': 'Hall',
                            'enrollment_status': 'Enrolled', 'application_status': 'Completed' } ] } }");

        private static Authentication SignIn(string password)
        {
            return ApiExtensions.Post<Authentication>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_LOGIN,
                queryParams: new { email = "ann@school.example", password, version = "1.0.0.0" }).Response;
        }

        [Fact]
        public void Sign_in_is_accepted_with_the_school_keys_and_refused_with_e401_inside_a_success()
        {
            using var environment = new TestEnvironment(School());

            var authentication = SignIn("secret");

            Assert.True(authentication.IsSuccess);
            Assert.Equal((environment.Server.ApiKey, environment.Server.ApiSecret), (authentication.ApiKey, authentication.ApiSecret));
            Assert.Equal("Ann Lee", authentication.FirstName + " " + authentication.LastName);

            authentication = SignIn("wrong");

            Assert.False(authentication.IsSuccess);
            Assert.Equal("e401", authentication.ErrorCode);
            Assert.Null(authentication.ApiKey);
        }

        [Fact]
        public void Saving_an_enrolled_student_uploads_its_courses_and_classes()
        {
            using var environment = new TestEnvironment(School());
            var form = new ApplicationForm { AdmissionsPlusId = "F1", Name = "Sixth form" };
            var student = new Student { LiveSyncStudentId = "501", AdmissionsPlusId = "A1", AdmissionsPlusApplicationFormId = "F1", LegalForename = "Ben", LegalSurname = "Hall", EnrollmentStatus = "Enrolled", ApplicationStatus = "Completed" };
            using (var dbContext = new DbContext())
            {
                dbContext.Set<ApplicationForm>().Add(form);
                dbContext.Set<Course>().Add(new Course { AdmissionsPlusId = "C1", AdmissionsPlusApplicationFormId = "F1", Title = "Maths" });
                dbContext.Set<Block>().Add(new Block { AdmissionsPlusId = "B1", AdmissionsPlusApplicationFormId = "F1", Name = "A", Position = 1 });
                dbContext.Set<Class>().Add(new Class { AdmissionsPlusId = "K1", AdmissionsPlusCourseId = "C1", Name = "Maths A", Code = "MA" });
                dbContext.Set<ClassBlock>().Add(new ClassBlock { AdmissionsPlusClassId = "K1", AdmissionsPlusBlockId = "B1" });
                dbContext.Set<Student>().Add(student);
                dbContext.Set<StudentCourse>().Add(new StudentCourse { StudentId = student.AppId, AdmissionsPlusStudentId = "A1", AdmissionsPlusCourseId = "C1", Status = "enrolled" });
                dbContext.Set<StudentClass>().Add(new StudentClass { StudentId = student.AppId, AdmissionsPlusStudentId = "A1", AdmissionsPlusClassId = "K1", Status = "enrolled" });
                Assert.True(dbContext.SaveChanges() > 0);
            }
            Session.CurrentApplicationForm = form;

            var viewModel = new EnrolmentProcessViewModel(student);
            viewModel.SaveStudentDataToLiveSync(true);
            Session.CurrentApplicationForm = null;

            Assert.Empty(viewModel.ErrorMessage);
            Assert.Contains(environment.Server.Records(Constants.API_LIVE_SYNC_STUDENT_COURSES), r =>
                ((string)r["student_id"], (string)r["user_id"], (string)r["course_id"], (string)r["status"]) == ("501", "A1", "C1", "enrolled"));
            Assert.Equal("K1", (string)Assert.Single(environment.Server.Records(Constants.API_LIVE_SYNC_STUDENT_CLASSES))["clazz_id"]);
            Assert.False(viewModel.Student.NeedReUploadData);
            Assert.Equal((string)environment.Server.Records(Constants.API_LIVE_SYNC_STUDENTS).Single()["updated_at"], viewModel.Student.UpdatedAt?.ToString(Constants.LOCAL_DATE_TIME_FORMAT));
        }

        [Fact]
        public void A_new_student_reaches_the_server_and_keeps_its_id()
        {
            using var environment = new TestEnvironment(School());
            var viewModel = new AddNewStudentViewModel
            {
                Student = new Student
                {
                    LegalForename = "Ada", LegalSurname = "Byron", Birthday = new DateTime(2008, 12, 10), Gender = "Female",
                    ApplicationStatus = "Incomplete", EnrollmentStatus = "Pending", AdmissionsPlusApplicationFormId = "F1",
                    GradeResults = new ObservableCollection<GradeResult> { new GradeResult { Title = "Maths", Grade = "7" } }
                }
            };

            viewModel.UpdateStudentProperties();
            viewModel.SaveNewStudentToLiveSync();
            viewModel.Save();

            Assert.Empty(viewModel.ErrorMessage);
            var uploaded = environment.Server.Records(Constants.API_LIVE_SYNC_STUDENTS).Single(s => (string)s["legal_forename"] == "Ada");
            Assert.Equal(("Byron", "F1", "2008-12-10"), ((string)uploaded["legal_surname"], (string)uploaded["application_form_id"], ((string)uploaded["birthday"])?.Substring(0, 10)));
            using var dbContext = new DbContext();
            var saved = dbContext.Set<Student>().Single(s => s.AppId == viewModel.Student.AppId);
            Assert.Equal((string)uploaded["id"], saved.LiveSyncStudentId);
            Assert.False(saved.NeedReUploadData);
            Assert.Equal(saved.AppId, dbContext.Set<GradeResult>().Single().AppResultableId);
        }
    }
}
