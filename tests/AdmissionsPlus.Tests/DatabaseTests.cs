/*
 * Tests the local SQLite database as the program opens it through DbContext, with each test in its
 * own temporary folder. The constructor points both Session.DatabaseDirectory and
 * WindowHelpers.AppDataFolder at that folder. Dispose clears the first, restores the saved second
 * and deletes the folder with everything in it. One test opens a context on a new folder, checks
 * the tables it made and reads a student and three child rows back through a second context; the
 * other deletes local.db under a live context and expects SaveChanges to fail without recreating
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using Common.Helpers;
using Xunit;

namespace AdmissionsPlus.Tests
{
    /// <summary>
    /// The local database through DbContext as the program opens it, on local.db in a temporary Session.DatabaseDirectory
    /// (the app-data folder, where the log goes, moves there too).
    /// </summary>
    public sealed class DatabaseTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder; the "N" format
        /// gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "db-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read in the field initializer, before the constructor replaces it, so Dispose can put
        /// the real folder back.
        /// </summary>
        private readonly string _appDataFolder = WindowHelpers.AppDataFolder;

        public DatabaseTests()
        {
            Directory.CreateDirectory(this._directory);
            WindowHelpers.AppDataFolder = this._directory;
            Session.DatabaseDirectory = this._directory;
        }

        public void Dispose()
        {
            Session.DatabaseDirectory = null;
            WindowHelpers.AppDataFolder = this._appDataFolder;
            Directory.Delete(this._directory, true);
        }

        [Fact]
        public void New_local_db_gets_every_table_and_a_student_with_children_reads_back()
        {
            var student = new Student { LegalForename = "Ada", LegalSurname = "Lovelace", Groups = new List<string> { "Maths", "Art" } };
            using (var dbContext = new DbContext())
            {
                // SQLite makes sqlite_sequence itself once a table uses AUTOINCREMENT, so the
                // count below leaves it out and expects 38 others.
                var tables = dbContext.Database.SqlQuery<string>("SELECT name FROM sqlite_master WHERE type = 'table'").ToList();
                Assert.True(File.Exists(Path.Combine(this._directory, "local.db")));
                Assert.Equal(38, tables.Count(t => t != "sqlite_sequence"));
                Assert.Contains("__MigrationHistory", tables);
                Assert.Contains("StudentDetail", tables);
                Assert.DoesNotContain("ServerFile", tables);

                // The child rows use student.AppId before anything is saved, so the test relies on
                // AppId being set when the Student is created.
                dbContext.Set<Student>().Add(student);
                dbContext.Set<StudentCourse>().Add(new StudentCourse { StudentId = student.AppId, AdmissionsPlusCourseId = "c1", Status = "waiting list" });
                dbContext.Set<GradeResult>().Add(new GradeResult { AppResultableId = student.AppId, ResultableType = "User", Title = "Maths", Grade = "7" });
                dbContext.Set<Telephone>().Add(new Telephone { StudentId = student.AppId, Number = "01234567890", IsPrimary = true });
                Assert.Equal(4, dbContext.SaveChanges());
                Assert.False(dbContext.HasError);
            }

            // A second context makes the values come from the file and not from the first
            // context's tracked objects.
            using (var dbContext = new DbContext())
            {
                var saved = dbContext.Set<Student>().Single(s => s.AppId == student.AppId);
                Assert.Equal("Ada Lovelace", saved.FullName);
                Assert.Equal(new[] { "Maths", "Art" }, saved.Groups);
                Assert.Null(saved.IsRedFlag);
                var studentCourse = dbContext.Set<StudentCourse>().Single(sc => sc.StudentId == student.AppId);
                // The stored text "waiting list" reads back through AppStatus as the WaitingList
                // enum value.
                Assert.Equal(Enums.StudentCourseStatus.WaitingList, studentCourse.AppStatus);
                Assert.Equal("7", dbContext.Set<GradeResult>().Single(gr => gr.AppResultableId == student.AppId).Grade);
                Assert.True(dbContext.Set<Telephone>().Single(t => t.StudentId == student.AppId).IsPrimary);
            }
        }

        [Fact]
        public void SaveChanges_reports_an_error_and_writes_nothing_when_local_db_is_missing()
        {
            using (var dbContext = new DbContext())
            {
                // The file goes while the context is still open, so the failure has to show at
                // save time.
                File.Delete(Path.Combine(this._directory, "local.db"));
                dbContext.Set<AppSetting>().Add(new AppSetting { Key = "School Name", Value = "Test" });

                Assert.Equal(-1, dbContext.SaveChanges());
                Assert.True(dbContext.HasError);
                Assert.Equal("The local database file is not available. Please restart the application and try again.", dbContext.ErrorMessage);
            }

            // The failed save must not have created the file again.
            Assert.False(File.Exists(Path.Combine(this._directory, "local.db")));
        }
    }
}
