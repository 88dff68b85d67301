/*
 * Runs the school download and staff download paths of the view models and helpers against a local
 * test server loaded from school.json, then inspects the resulting SQLite tables. Most tests start
 * with StartInitialSync, which creates the environment and makes the first status check on an
 * empty database; they then call SyncData with isInitialSync true. Later steps follow a fixed
 * order: clear Session.IsSyncing, set Session.CurrentApplicationForm from the downloaded form,
 * change data locally or on the server, then run CheckSyncStatus before SyncData. Session fields
 * are static and shared between tests, so Dispose puts them back to null or false after each test.
 */
using System;
using System.IO;
using System.Linq;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AdmissionsPlus.Tests
{
    /// <summary>
    /// Downloading the school's data into the local database (EnrolmentViewModel.CheckSyncStatus and SyncData, as
    /// MainViewModel.DownloadData and the background sync run them; the WPF window around them can't run here),
    /// and the staff download, against the server stand-in holding the school of its school.json.
    /// </summary>
    public sealed class SyncTests : IDisposable
    {
        /// <summary>
        /// Created by StartInitialSync or directly by a test; null when a test never made one,
        /// which the null-conditional in Dispose allows for.
        /// </summary>
        private TestEnvironment _environment;

        public void Dispose()
        {
            _environment?.Dispose();
            // Tests set these Session statics directly, and the next test starts from them unless
            // they are reset here.
            Session.IsSyncing = false;
            Session.CurrentApplicationForm = null;
            Session.EnrolmentSetting = null;
            Session.ServerLastResetAt = null;
            Session.ServerLastResetSettingsAt = null;
        }

        [Fact]
        public void Download_all_data_fills_an_empty_database_with_what_the_server_holds()
        {
            var school = School();
            var lists = (JObject)school["lists"];
            // Reference 3101 points at user 2003 and numeric user 1003, which is why the reference
            // record below is expected on the student with live-sync id 1003.
            lists["references"] = JArray.Parse("[{ id: '3101', user_id: '2003', numeric_references_user_id: '1003', first_name: 'Ann', last_name: 'Lee', email: 'ann.lee@school.example' }]");
            lists["reference_records"] = JArray.Parse("[{ id: '3201', reference_id: '3101', name: 'Ann Lee', strength: 'Curious', completed: true }]");
            lists["qualifications"] = JArray.Parse("[{ id: '3301', title: 'Mathematics', category: 'GCSE', level: 'GCSE', grade_options: ['9', '8', '7'] }]");
            lists["specific_requirements"] = JArray.Parse("[{ id: '3501', name: 'Grade 6 in Mathematics', category: 'grade' }]");
            lists["specific_requirement_groups"] = JArray.Parse("[{ id: '3601', specific_requirement_id: '3501' }]");
            // The requirement 3501 is linked to course 61 and grouped under 3601; course 62
            // depends on 61.
            lists["course_requirement_links"] = JArray.Parse("[{ id: '3701', course_id: '61', specific_requirement_id: '3501' }]");
            lists["dependent_courses"] = JArray.Parse("[{ id: '3401', course_id: '62', dependent_course_ids: ['61'] }]");
            lists["conversion_grades"] = JArray.Parse("[{ id: '3801', origin_grade: 'A*', converted_grade: 9, converted_grade_2: 8.5 }]");
            // StartInitialSync has already made the first status check and set IsSyncing, so
            // SyncData can run directly.
            var viewModel = StartInitialSync(school);

            Assert.True(viewModel.SyncData(isInitialSync: true));

            using (var dbContext = new DbContext())
            {
                // Pairs each server list name with a count of its local table, so every downloaded
                // list is compared with what it filled.
                foreach (var (path, count) in new (string, Func<int>)[]
                {
                    ("application_forms", () => dbContext.Set<ApplicationForm>().Count()), ("enrolment_settings", () => dbContext.Set<EnrolmentSetting>().Count()),
                    ("form_groups", () => dbContext.Set<FormGroup>().Count()), ("application_steps", () => dbContext.Set<Step>().Count()), ("custom_forms", () => dbContext.Set<Section>().Count()),
                    ("properties", () => dbContext.Set<Property>().Count()), ("custom_fields", () => dbContext.Set<SectionProperty>().Count()), ("options", () => dbContext.Set<PropertyOption>().Count()),
                    ("courses", () => dbContext.Set<Course>().Count()), ("clazzs", () => dbContext.Set<Class>().Count()), ("blocks", () => dbContext.Set<Block>().Count()),
                    ("clazzs_blocks_registers", () => dbContext.Set<ClassBlock>().Count()), ("students", () => dbContext.Set<Student>().Count()), ("custom_attributes", () => dbContext.Set<StudentProperty>().Count()),
                    ("exam_results", () => dbContext.Set<GradeResult>().Count()), ("student_course_registers", () => dbContext.Set<StudentCourse>().Count()),
                    ("student_clazz_registers", () => dbContext.Set<StudentClass>().Count()), ("telephones", () => dbContext.Set<Telephone>().Count()), ("references", () => dbContext.Set<StudentReference>().Count()),
                    ("reference_records", () => dbContext.Set<StudentReferenceRecord>().Count()), ("qualifications", () => dbContext.Set<Qualification>().Count()),
                    ("specific_requirements", () => dbContext.Set<SpecificRequirement>().Count()), ("specific_requirement_groups", () => dbContext.Set<SpecificRequirementGroup>().Count()),
                    ("course_requirement_links", () => dbContext.Set<CourseSpecificRequirement>().Count()), ("dependent_courses", () => dbContext.Set<DependentCourse>().Count()),
                    ("conversion_grades", () => dbContext.Set<ConversionGrade>().Count()),
                })
                {
                    // The message carries both counts, so a failure names the list and how far the
                    // two differ.
                    Assert.True(_environment.Server.Records(path).Count == count(), $"{path}: the server holds {_environment.Server.Records(path).Count}, the table {count()}");
                }

                var alex = dbContext.Set<Student>().Single(s => s.LiveSyncStudentId == "1001");
                var casey = dbContext.Set<Student>().Single(s => s.LiveSyncStudentId == "1003");
                // Student 1003 keeps its server-side ids, 2003 and form 501, after the download.
                Assert.Equal(("2003", "501"), (casey.AdmissionsPlusId, casey.AdmissionsPlusApplicationFormId));
                // Course, class, reference and phone rows refer to students by local AppId, so
                // these checks show that server student ids were resolved to the local key.
                Assert.Equal(casey.AppId, dbContext.Set<StudentCourse>().Single(sc => sc.LiveSyncStudentCourseId == "1102").StudentId);
                Assert.Equal(casey.AppId, dbContext.Set<StudentClass>().Single().StudentId);
                Assert.Equal(casey.AppId, dbContext.Set<StudentReferenceRecord>().Single().StudentId);
                Assert.Equal(alex.AppId, dbContext.Set<Telephone>().Single().StudentId);
                Assert.Equal(alex.AppId, dbContext.Set<GradeResult>().Single().AppResultableId);
                // Only class 71 sits in block 81, and class 71 belongs to course 61.
                Assert.Equal(new[] { "71" }, dbContext.Set<ClassBlock>().Where(cb => cb.AdmissionsPlusBlockId == "81").Select(cb => cb.AdmissionsPlusClassId).ToArray());
                Assert.Equal("61", dbContext.Set<Class>().Single(c => c.AdmissionsPlusId == "71").AdmissionsPlusCourseId);
                // Grade options come back as the same three-value list, in server order.
                Assert.Equal(new[] { "9", "8", "7" }, dbContext.Set<Qualification>().Single().GradeOptions);
                Assert.Equal(3, dbContext.Set<EnrolmentSetting>().Single(es => es.AdmissionsPlusApplicationFormId == "501").MaximumRequiredCourses);
            }
        }

        [Fact]
        public void A_second_sync_applies_a_changed_and_a_deleted_student_and_downloads_only_what_changed()
        {
            var viewModel = StartInitialSync(School());
            Assert.True(viewModel.SyncData(isInitialSync: true));
            // Cleared before the next status check, as after a finished sync.
            Session.IsSyncing = false;
            using (var dbContext = new DbContext())
            {
                // The later steps run with a current application form set, here the single form
                // that was downloaded.
                Session.CurrentApplicationForm = dbContext.Set<ApplicationForm>().Single();
                // A local edit of a record the server did not change: an incremental download leaves it alone.
                dbContext.Set<Student>().Single(s => s.LiveSyncStudentId == "1001").LegalSurname = "Local";
                dbContext.SaveChanges();
            }

            // On the server, 1002 gets a new surname and 1003 is deleted; the sync below must
            // apply both.
            _environment.Server.Put("students", new JObject { ["id"] = "1002", ["legal_surname"] = "Pryce" });
            Assert.True(_environment.Server.Delete("students", "1003"));
            // The status check comes before SyncData, as in every non-initial run here.
            Assert.True(viewModel.CheckSyncStatus());
            Assert.True(viewModel.SyncData());

            using (var dbContext = new DbContext())
            {
                var students = dbContext.Set<Student>().OrderBy(s => s.LiveSyncStudentId).ToList();
                // Student 1003 has gone from the table and 1002 remains.
                Assert.Equal(new[] { "1001", "1002" }, students.Select(s => s.LiveSyncStudentId));
                Assert.Equal(new[] { "Local", "Pryce" }, students.Select(s => s.LegalSurname));
            }
        }

        [Fact]
        public void A_save_then_a_sync_leaves_the_students_other_courses_in_place()
        {
            var viewModel = StartInitialSync(School());
            Assert.True(viewModel.SyncData(isInitialSync: true));
            Session.IsSyncing = false;
            Student alex;
            using (var dbContext = new DbContext())
            {
                Session.CurrentApplicationForm = dbContext.Set<ApplicationForm>().Single();
                alex = dbContext.Set<Student>().Single(s => s.LiveSyncStudentId == "1001");
            }

            // Biology goes on Alex's offer list; the interested Mathematics row is not part of the upload.
            var enrolmentProcess = new EnrolmentProcessViewModel(alex);
            // Biology is course 62, which the final assertion expects as "62 offer".
            enrolmentProcess.OfferListCourses.Add(enrolmentProcess.AllOfferListCourses.Single(c => c.Title == "Biology"));
            // The upload runs before the local save, in the order used wherever these calls appear
            // in this file.
            enrolmentProcess.SaveStudentDataToLiveSync(false);
            enrolmentProcess.Save(false);
            Assert.True(viewModel.CheckSyncStatus());
            Assert.True(viewModel.SyncData());

            using (var dbContext = new DbContext())
            {
                // Alex keeps the course 61 "interested" row that wasn't part of the upload, next
                // to the new 62 offer, so the sync didn't replace the student's whole course list.
                Assert.Equal(new[] { "61 interested", "62 offer" }, dbContext.Set<StudentCourse>().Where(sc => sc.StudentId == alex.AppId)
                    .OrderBy(sc => sc.AdmissionsPlusCourseId).ToList().Select(sc => sc.AdmissionsPlusCourseId + " " + sc.Status));
            }
        }

        [Fact]
        public void A_student_made_while_the_server_is_down_re_uploaded_in_the_background_then_synced_has_one_row_per_course()
        {
            var viewModel = StartInitialSync(School());
            Assert.True(viewModel.SyncData(isInitialSync: true));
            Session.IsSyncing = false;
            using (var dbContext = new DbContext())
            {
                Session.CurrentApplicationForm = dbContext.Set<ApplicationForm>().Single();
            }

            // The server is down: the new student and its offer are stored here only.
            _environment.Server.Stop();
            // The new student is tied to the current form through its application form id.
            var addNewStudent = new AddNewStudentViewModel { Student = new Student { LegalForename = "Ada", LegalSurname = "Byron", EnrollmentStatus = "Pending", AdmissionsPlusApplicationFormId = Session.CurrentApplicationForm.AdmissionsPlusId } };
            addNewStudent.UpdateStudentProperties();
            // With the server stopped this upload fails, and the student is saved locally only.
            addNewStudent.SaveNewStudentToLiveSync();
            addNewStudent.Save();
            var enrolmentProcess = new EnrolmentProcessViewModel(addNewStudent.Student);
            enrolmentProcess.OfferListCourses.Add(enrolmentProcess.AllOfferListCourses.Single(c => c.Title == "Biology"));
            enrolmentProcess.SaveStudentDataToLiveSync(false);
            enrolmentProcess.Save(false);
            // The failed upload leaves the student marked for a later re-upload.
            Assert.True(enrolmentProcess.Student.NeedReUploadData);

            // The server restarts on the port of the stored session URL, so that URL reaches it
            // again.
            _environment.Server.Start(new Uri(Session.SchoolLiveSyncApiUrl).Port);
            // The re-upload runs with this flag set, and it is cleared before the sync that
            // follows.
            Session.IsReUploadStudentData = true;
            Assert.True(viewModel.ReUploadStudentData());
            Session.IsReUploadStudentData = false;
            Assert.True(viewModel.CheckSyncStatus());
            Assert.True(viewModel.SyncData());

            using (var dbContext = new DbContext())
            {
                // After the re-upload and a download, the new student has exactly one 62 offer
                // row, with no second copy coming back from the server.
                Assert.Equal(new[] { "62 offer" }, dbContext.Set<StudentCourse>().Where(sc => sc.StudentId == addNewStudent.Student.AppId).ToList().Select(sc => sc.AdmissionsPlusCourseId + " " + sc.Status));
            }
        }

        [Fact]
        public void Staff_download_updates_the_known_staff_member_and_adds_the_new_one()
        {
            _environment = new TestEnvironment(School());
            // Staff 2 is new on the server; the school data already holds the staff member with
            // aplus id 3001 under live-sync id 1.
            _environment.Server.Put("staffs", new JObject { ["id"] = "2", ["aplus_id"] = "3002", ["email"] = "head@school.example", ["first_name"] = "Lee", ["last_name"] = "Hart", ["role"] = "admin" });
            using (var dbContext = new DbContext())
            {
                // This local row matches server staff 3001 by AdmissionsPlusId, and its old name
                // and email should be replaced.
                dbContext.Set<Staff>().Add(new Staff { AdmissionsPlusId = "3001", Email = "old@school.example", FirstName = "Old", LastName = "Name" });
                dbContext.SaveChanges();
            }

            // The staff helper is run with the syncing flag set.
            Session.IsSyncing = true;
            // Downloads the staff list and applies it to the table in one call.
            StaffSyncHelper.SyncStaffData(StaffSyncHelper.DownloadStaffData());

            using (var dbContext = new DbContext())
            {
                var staffs = dbContext.Set<Staff>().OrderBy(s => s.AdmissionsPlusId).ToList();
                Assert.Equal(new[] { "3001", "3002" }, staffs.Select(s => s.AdmissionsPlusId));
                // The matched row gains live-sync id 1 and the new one has 2, so a match updates
                // the existing row rather than adding a duplicate.
                Assert.Equal(new[] { "1", "2" }, staffs.Select(s => s.LiveSyncStaffId));
                Assert.Equal(new[] { "Sam Reed", "Lee Hart" }, staffs.Select(s => s.FullName));
                Assert.Equal("teacher@school.example", staffs[0].Email);
            }
        }

        [Fact]
        public void A_page_that_fails_once_in_a_later_download_leaves_the_whole_table_in_place()
        {
            var school = School();
            var sections = (JArray)school["lists"]["custom_forms"];
            // Adds sections until there are 1001, one more than a page holds, so the download
            // needs page 2 with a single row.
            while (sections.Count <= 1000)
            {
                // Ids start at 9000 plus the current count, so they stay unique, and each new
                // section sits under application step 11.
                sections.Add(new JObject { ["id"] = (9000 + sections.Count).ToString(), ["application_step_id"] = "11", ["name"] = "More", ["model"] = "Student", ["position"] = sections.Count });
            }
            var viewModel = StartInitialSync(school);
            Assert.True(viewModel.SyncData(isInitialSync: true));
            Session.IsSyncing = false;
            using (var dbContext = new DbContext())
            {
                Session.CurrentApplicationForm = dbContext.Set<ApplicationForm>().Single();
            }

            // Sections come 1000 a page: page 2 fails once while the cold data is downloaded again.
            _environment.Server.FailOnce = "custom_forms?page=2";
            // needDownloadColdData makes this sync fetch the sections again even though nothing
            // changed.
            Assert.True(viewModel.CheckSyncStatus(needDownloadColdData: true));
            Assert.True(viewModel.SyncData());

            using (var dbContext = new DbContext())
            {
                // All 1001 sections are still in the table after page 2 failed once.
                Assert.Equal(1001, dbContext.Set<Section>().Count());
            }
        }

        [Fact]
        public void A_server_reset_newer_than_the_local_one_asks_for_a_database_reset_once()
        {
            _environment = new TestEnvironment(School());
            using (var dbContext = new DbContext())
            {
                // The local reset time is set earlier than the one the server reports for this
                // school.
                dbContext.Set<AppSetting>().Add(new AppSetting { Key = "Server Last Reset At", Value = "2025-05-01 08:00:00.000Z" });
                dbContext.SaveChanges();
            }

            var viewModel = new EnrolmentViewModel();
            Assert.True(viewModel.CheckSyncStatus());
            // The first check sees the newer server reset and asks for a database reset.
            Assert.True(viewModel.NeedResetDatabase);

            Session.IsSyncing = false;
            // A second check on the same view model, with IsSyncing cleared, no longer asks, so
            // the request is made only once.
            Assert.True(viewModel.CheckSyncStatus());
            Assert.False(viewModel.NeedResetDatabase);
        }

        // The school of the stand-in's data file (copied beside the tests).
        private static JObject School()
        {
            // school.json is read from the test output folder on each call, so every test gets its
            // own JObject to change.
            return JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "school.json")));
        }

        // An empty database and the first sync-status check, as MainViewModel.DownloadData starts a download.
        private EnrolmentViewModel StartInitialSync(JObject school)
        {
            _environment = new TestEnvironment(school);
            var viewModel = new EnrolmentViewModel();
            // Both flags are false for this first check against the empty database.
            Assert.True(viewModel.CheckSyncStatus(false, false));
            // Set after the check, because SyncData is expected to run with IsSyncing on.
            Session.IsSyncing = true;
            return viewModel;
        }
    }
}
