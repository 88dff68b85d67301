/*
 * Tests the rules StudentProcess applies, on one in-memory student and one setting held in fields,
 * so a test can change either and run Process again on the same objects. The constructor stores
 * the conversion grades and the form's required English GCSE, and each test stores its own
 * requirement rows with EnrolmentProcessTests.Add. Process builds a StudentProcess from the
 * student, the setting, the courses and (course, status) pairs and calls UpdateProperties. The
 * tests then read the point scores and red flags set on the student and the results set on each
 * course.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Processes;
using AdmissionsPlus.ViewModels;
using Xunit;

namespace AdmissionsPlus.Tests
{
    /// <summary>
    /// The rules the enrolment jobs rest on (StudentProcess): point score and grade conversion, general and specific
    /// entry requirements, dependent courses.
    /// </summary>
    public sealed class StudentProcessRulesTests : IDisposable
    {
        private readonly TestEnvironment _environment = new TestEnvironment();
        /// <summary>
        /// With NumberOfCalculatedGrades at 3, only the top three converted GCSE grades count
        /// unless all grades are asked for.
        /// </summary>
        private readonly EnrolmentSetting _setting = new EnrolmentSetting
        {
            AdmissionsPlusApplicationFormId = "f1",
            CalculatedApsCategories = new List<string> { "GCSE" },
            NumberOfCalculatedGrades = 3,
            ExternalRestrictApplyByEntryRequirementByTeacher = true
        };

        // GCSE results converting to 9; 9 and 8; 7 twice; 4 (English, the form's required qualification); 0; and two
        // that don't count: a short course and a BTEC.
        private readonly Student _student = new Student
        {
            AdmissionsPlusId = "s1",
            GradeResults = new ObservableCollection<GradeResult>
            {
                Gcse("Maths", "9"), Gcse("Combined Science", "9-8"), Gcse("History", "7", 2), Gcse("English", "4"), Gcse("Art", "U"),
                new GradeResult { Type = "GCSE", Title = "Statistics", Grade = "9", QualificationLevel = "Short Course", AwardCount = 1 },
                new GradeResult { Type = "BTEC", Title = "Business", Grade = "9", AwardCount = 1 }
            }
        };

        public StudentProcessRulesTests()
        {
            // "9-8" converts to two values, and "U" has no row and counts as 0. The GradeResult on
            // ApplicationForm f1 makes English the required qualification, counted first.
            EnrolmentProcessTests.Add(
                new ConversionGrade { OriginGrade = "9", ConvertedGradeFirst = 9 }, new ConversionGrade { OriginGrade = "8", ConvertedGradeFirst = 8 },
                new ConversionGrade { OriginGrade = "7", ConvertedGradeFirst = 7 }, new ConversionGrade { OriginGrade = "6", ConvertedGradeFirst = 6 },
                new ConversionGrade { OriginGrade = "4", ConvertedGradeFirst = 4 }, new ConversionGrade { OriginGrade = "9-8", ConvertedGradeFirst = 9, ConvertedGradeSecond = 8 },
                new GradeResult { ResultableType = "ApplicationForm", ResultableId = "f1", Type = "GCSE", Title = "English" });
        }

        public void Dispose() => _environment.Dispose();

        private static GradeResult Gcse(string title, string grade, int awardCount = 1, bool? ifTaken = null) =>
            new GradeResult { Type = "GCSE", Title = title, Grade = grade, AwardCount = awardCount, IfTaken = ifTaken };

        /// <summary>
        /// The title equals the id, so messages list ids, as in "a, b OR c".
        /// </summary>
        private static Course Course(string id) => new Course { AdmissionsPlusId = id, Title = id };

        private StudentProcess Process(List<Course> courses, params (string Course, string Status)[] studentCourses)
        {
            // The StudentCourse rows need no student id; they are handed to the process directly.
            var process = new StudentProcess(_student, _setting, courses, studentCourses.Select(sc => new StudentCourse { AdmissionsPlusCourseId = sc.Course, Status = sc.Status }).ToList());
            // The scores, red flags and course results that the tests read come from this call.
            process.UpdateProperties();
            return process;
        }

        [Fact]
        public void Point_score_counts_converted_grades_of_the_counted_types_required_qualifications_first()
        {
            Process(new List<Course>());
            // Top three with English first: 4 + 9 + 9.
            Assert.Equal(22, _student.TotalPointScore);
            // 22 over three grades is 7.333, shown rounded to 7.33.
            Assert.Equal(7.33, _student.AveragePointScore);

            // A completed reference with unconfirmed grades overwrites predicted grades, not achieved ones.
            _setting.OverwriteStudentGradesWithTheRefereesGrades = true;
            _student.Reference = new StudentReference();
            _student.ReferenceRecord = new StudentReferenceRecord { IsCompleted = true, IsGradesConfirmed = false };
            var english = _student.GradeResults.Single(g => g.Title == "English");
            var maths = _student.GradeResults.Single(g => g.Title == "Maths");
            // English is predicted and Maths achieved, so only English takes the referee's grade.
            english.Status = "Predicted";
            english.GradeByReferee = "6";
            maths.Status = "Achieved";
            maths.GradeByReferee = "4";
            Process(new List<Course>());
            // 6 + 9 + 9: English's 6 replaces its 4, and Maths keeps 9 beside Combined Science's
            // 9.
            Assert.Equal(24, _student.TotalPointScore);
            Assert.Equal(("6", "9"), (english.DisplayGrade, maths.DisplayGrade));

            // Counting every grade: 6 + 9 + 9 + 8 + 7 + 7 + 0 over seven results.
            _setting.CalculateApsBasedOnAllGrade = true;
            Process(new List<Course>());
            Assert.Equal(46, _student.TotalPointScore);
            // 46 over 7 is 6.571, shown as 6.57. Combined Science gives two grades and History
            // gives two by its AwardCount of 2, while the short course and the BTEC are left out.
            Assert.Equal(6.57, _student.AveragePointScore);
        }

        [Fact]
        public void A_stored_grade_counts_valid_until_its_control_checks_it()
        {
            var maths = _student.GradeResults.Single(g => g.Title == "Maths");
            // Each test has a new instance, so Maths has no Status here, yet a stored grade
            // reports every check as passed.
            Assert.True(maths.IsTypeValid && maths.IsTitleValid && maths.IsGradeValid && maths.IsStatusValid && maths.IsQualificationLevelValid && maths.IsReceivedDateValid);

            // Its control checks it: the status is missing.
            new GradeResultViewModel(_student.GradeResults);
            Assert.Equal((true, true, true, false), (maths.IsTypeValid, maths.IsTitleValid, maths.IsGradeValid, maths.IsStatusValid));
        }

        [Fact]
        public void General_requirements_pass_when_every_requirement_of_one_group_passes()
        {
            // Course further has two groups: three GCSE 9s, or two GCSE 7s together with a
            // top-three average of 8.5. The last row has a form id and no course, so it applies to
            // the student as a whole.
            EnrolmentProcessTests.Add(
                new GeneralRequirement { AdmissionsPlusCourseId = "further", GroupKey = 1, Criteria = "All Grades", Number = 3, Grade = "9", Types = new List<string> { "GCSE" } },
                new GeneralRequirement { AdmissionsPlusCourseId = "further", GroupKey = 2, Criteria = "All Grades", Number = 2, Grade = "7", Types = new List<string> { "GCSE" } },
                new GeneralRequirement { AdmissionsPlusCourseId = "further", GroupKey = 2, Criteria = "Average Of Top Grades", Number = 3, NewGrade = 8.5, Types = new List<string> { "GCSE" } },
                new GeneralRequirement { AdmissionsPlusCourseId = "economics", GroupKey = 1, Criteria = "Average Of Top Grades", Number = 2, Grade = "9", Types = new List<string> { "BTEC" } },
                new GeneralRequirement { AdmissionsPlusApplicationFormId = "f1", Criteria = "All Grades", Number = 4, Grade = "9", Types = new List<string> { "GCSE" } });
            var further = Course("further");
            var economics = Course("economics");
            var chemistry = new Course { AdmissionsPlusId = "chemistry", MinimumApsRequirement = 7, MinimumTotalPointScoreRequirement = 30 };

            Process(new List<Course> { further, economics, chemistry });

            // further qualifies, so every requirement of at least one of its groups passes.
            Assert.True(further.IsQualified);
            // The student has a single BTEC result, so a top two of BTEC can't be met.
            Assert.Equal("Student does not pass General Requirements: top 2 BTEC qualifications with average grade 9.", economics.QualifiedErrors.Single());
            // Chemistry's APS minimum of 7 passes against 7.33, so only its total of 22 against 30
            // is reported.
            Assert.Equal("Total point score must be greater than 30. Student's Total Point Score is 22.", chemistry.QualifiedErrors.Single());
            Assert.True(_student.IsRedFlag);
            // The form-level requirement fails on the student's results and raises a red flag
            // instead of a course error.
            Assert.Equal("Student does not pass General Requirements: 4 GCSE qualifications with minimum grade 9.", _student.RedFlagErrors.Single());

            // Requirements apply to internal students only when the internal restriction is on.
            _student.Internal = true;
            Process(new List<Course> { further, economics, chemistry });
            Assert.True(economics.IsQualified && chemistry.IsQualified);
        }

        [Fact]
        public void Specific_requirements_pass_when_one_group_passes_with_combined_science_averaged()
        {
            EnrolmentProcessTests.Add(
                new SpecificRequirement { AdmissionsPlusId = "sr1" },
                new SpecificRequirementGroup { AdmissionsPlusId = "g1", AdmissionsPlusSpecificRequirementId = "sr1" },
                new SpecificRequirement { AdmissionsPlusId = "sr2" },
                new SpecificRequirementGroup { AdmissionsPlusId = "g2", AdmissionsPlusSpecificRequirementId = "sr2" },
                new SpecificRequirementGroup { AdmissionsPlusId = "g3", AdmissionsPlusSpecificRequirementId = "sr2" },
                new CourseSpecificRequirement { AdmissionsPlusCourseId = "physics", AdmissionsPlusSpecificRequirementId = "sr1" },
                new CourseSpecificRequirement { AdmissionsPlusCourseId = "biology", AdmissionsPlusSpecificRequirementId = "sr2" });
            // Maths 9, and Physics 6 unless not taken; Combined Science 9 (its 9 and 8 average 8.5); or English 9-8 (8.5).
            foreach (var (group, result) in new[] { ("g1", Gcse("Maths", "9")), ("g1", Gcse("Physics", "6", ifTaken: true)), ("g2", Gcse("Combined Science", "9")), ("g3", Gcse("English", "9-8")) })
            {
                // The result belongs to a requirement group through ResultableType and
                // ResultableId, not to the student.
                result.ResultableType = "SpecificRequirementGroup";
                result.ResultableId = group;
                EnrolmentProcessTests.Add(result);
            }
            // Only sr2 is flagged, so biology's failure also marks the student, while physics's
            // sr1 adds no flag.
            _setting.FlaggedSpecificRequirementIds = new List<string> { "sr2" };
            var physics = Course("physics");
            var biology = Course("biology");

            Process(new List<Course> { physics, biology });

            // The student has no Physics result and that row is marked IfTaken, so Maths 9 alone
            // passes g1.
            Assert.True(physics.IsQualified);
            // Combined Science averages 8.5, below 9, and English is 4, so neither group of sr2
            // passes, and both are listed with OR.
            Assert.Equal("Student does not pass Specific Requirements: GCSE Combined Science: 9 OR GCSE English: 9-8", biology.QualifiedErrors.Single());
            Assert.True(_student.IsRedFlag);
            // No general requirement is stored in this test, so the flagged failure is the only
            // red flag.
            Assert.Single(_student.RedFlagErrors);
        }

        [Fact]
        public void A_dependent_course_needs_every_course_of_one_alternative_chosen_even_without_restrictions()
        {
            // Course x depends on a and b together, or on c.
            EnrolmentProcessTests.Add(
                new DependentCourse { AdmissionsPlusCourseId = "x", DependentCourseIds = new List<string> { "a", "b" } },
                new DependentCourse { AdmissionsPlusCourseId = "x", DependentCourseIds = new List<string> { "c" } });
            _setting.ExternalRestrictApplyByEntryRequirementByTeacher = false;
            // The same list is passed to each Process call, and each call sets the result of
            // courses[3] afresh.
            var courses = new List<Course> { Course("a"), Course("b"), Course("c"), Course("x") };

            // Only a is chosen, so neither alternative is complete, and both are listed.
            Process(courses, ("a", "interested"));
            Assert.Equal("You must first select these courses: a, b OR c.", courses[3].QualifiedErrors.Single());

            // Both interested and enrolable count as chosen.
            Process(courses, ("a", "interested"), ("b", "enrolable"));
            Assert.True(courses[3].IsQualified);

            Process(courses, ("c", "enrolable"));
            Assert.True(courses[3].IsQualified);
        }
    }
}
