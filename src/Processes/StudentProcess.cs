/*
 * Scores one student's grades and decides which courses they qualify for. It also allocates the
 * student to one class per confirmed course. A constructor loads requirement, conversion and
 * dependency data from the database and attaches it to each course, then builds the
 * application-form and enrolment-form course lists from the student's course records.
 * UpdateProperties then runs in a fixed order: the point scores first, then course eligibility,
 * then the colour code, then the red flag. Each step reads what the step before it wrote onto the
 * Student and the courses. AutoAllocateClasses works on its own: a backtracking search over the
 * classes of the confirmed courses, which writes the chosen classes into the view model.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.ViewModels;
using Common;
using Common.Extensions;
using Common.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AdmissionsPlus.Processes
{
    public class StudentProcess
    {
        #region Properties
        /// <summary>
        /// The student being evaluated; every score, colour, display grade and red-flag result is
        /// written back onto this object.
        /// </summary>
        private Student Student { get; set; }
        private EnrolmentSetting EnrolmentSetting { get; set; }
        /// <summary>
        /// Lookup table that GetGrade uses to turn grade text into numeric converted grades; it is
        /// replaced when UpdatePointScore receives a non-null list.
        /// </summary>
        private List<ConversionGrade> ConversionGrades { get; set; }
        private List<GeneralRequirement> CourseGeneralRequirements { get; set; }
        /// <summary>
        /// Courses whose matching student-course record has AppStatus Interested, ordered by title;
        /// ReUpdateFormCourses rebuilds it from AllCourses.
        /// </summary>
        private ObservableCollection<Course> ApplicationFormCourses { get; set; }
        /// <summary>
        /// Courses whose matching student-course record has AppStatus Enrolable; UpdateColor
        /// prefers this list whenever it is non-empty.
        /// </summary>
        private ObservableCollection<Course> EnrolmentFormCourses { get; set; }
        private List<Course> AllCourses { get; set; }
        private List<StudentCourse> StudentCourses { get; set; }
        /// <summary>
        /// Specific requirements flagged on the enrolment setting; they feed the red flag, not
        /// per-course eligibility.
        /// </summary>
        private List<SpecificRequirement> ApplicationFormSpecificRequirements { get; set; }
        /// <summary>
        /// Stays null when EnrolmentSetting was null at load time, and
        /// QualifiedForFormGeneralRequirements then treats the form requirements as met.
        /// </summary>
        private List<GeneralRequirement> ApplicationFormGeneralRequirements { get; set; }
        #endregion

        /// <summary>
        /// Leaves every list unset, so only UpdatePointScore can run, and only when its arguments
        /// supply the student, setting and conversion grades it needs.
        /// </summary>
        public StudentProcess()
        {

        }

        public StudentProcess(EnrolmentProcessViewModel viewModel)
        {
            Student = viewModel.Student;
            EnrolmentSetting = viewModel.EnrolmentSetting;
            StudentCourses = viewModel.StudentCourses;
            AllCourses = viewModel.AllCourses;

            // InitializeData runs before ReUpdateFormCourses, so the form lists are built from
            // courses that already carry dependency and requirement data.
            InitializeData();
            ReUpdateFormCourses();
        }
        public StudentProcess(Student student, EnrolmentSetting enrolmentSetting, List<Course> allCourses, List<StudentCourse> studentCourses)
        {
            Student = student;
            EnrolmentSetting = enrolmentSetting;
            StudentCourses = studentCourses;
            AllCourses = allCourses;
            InitializeData();
            ReUpdateFormCourses();
        }

        /// <summary>
        /// A course is matched to a student-course record by AdmissionsPlusId, and a null id on
        /// either side never matches. A course with several Interested records still appears once,
        /// because the filter runs over AllCourses.
        /// </summary>
        private void ReUpdateFormCourses()
        {
            // AllCourses is cloned before filtering. Ordering by title fixes the order in which
            // the lists are presented.
            ApplicationFormCourses =
                  AllCourses.Clone().Where(c => StudentCourses.Where(sc => sc.AppStatus == Enums.StudentCourseStatus.Interested).Any(ac => ac.AdmissionsPlusCourseId != null && c.AdmissionsPlusId != null &&
                                                                                                                                   ac.AdmissionsPlusCourseId == c.AdmissionsPlusId))
                                .OrderBy(c => c.Title)
                                .ToObservableCollection();

            EnrolmentFormCourses =
                AllCourses.Clone().Where(c => StudentCourses.Where(sc => sc.AppStatus == Enums.StudentCourseStatus.Enrolable).Any(sc => sc.AdmissionsPlusCourseId != null && c.AdmissionsPlusId != null &&
                                                                                                                                   sc.AdmissionsPlusCourseId == c.AdmissionsPlusId))
                          .OrderBy(c => c.Title)
                          .ToObservableCollection();
        }

        /// <summary>
        /// Reads each needed table once into memory and then joins the rows in code by their
        /// AdmissionsPlus ids. Everything the eligibility and red-flag checks read comes from here,
        /// so these checks see only data loaded at construction.
        /// </summary>
        private void InitializeData()
        {
            using (var dbContext = new DbContext(null))
            {
                // Grade results serve two roles here: they are told apart by ResultableType,
                // either rows attached to the application form or rows attached to a specific
                // requirement group.
                var gradeResults = dbContext.Set<GradeResult>().ToObservableCollection();
                var specificRequirementGroups = dbContext.Set<SpecificRequirementGroup>().ToObservableCollection();
                // All application-form data depends on the enrolment setting; without it the form
                // requirement lists stay null.
                if (EnrolmentSetting != null)
                {
                    ApplicationFormGeneralRequirements = dbContext.Set<GeneralRequirement>().Where(gr => gr.AdmissionsPlusApplicationFormId != null && gr.AdmissionsPlusApplicationFormId == EnrolmentSetting.AdmissionsPlusApplicationFormId).ToList();
                    // The titles of these required qualifications are later sorted first in
                    // CalculatedGradeResults, so they always count towards the point score before
                    // higher-graded subjects.
                    EnrolmentSetting.RequiredQualifications = gradeResults.Where(g => g.ResultableType == "ApplicationForm" && g.ResultableId != null && g.ResultableId == EnrolmentSetting.AdmissionsPlusApplicationFormId).ToList();
                    // Only specific requirements whose ids are listed in the setting's flagged ids
                    // are loaded; a null id is skipped before Contains.
                    ApplicationFormSpecificRequirements = dbContext.Set<SpecificRequirement>().Where(sr => sr.AdmissionsPlusId != null && EnrolmentSetting.FlaggedSpecificRequirementIds.Contains(sr.AdmissionsPlusId)).ToList();
                    foreach (var singleSpecificRequirement in ApplicationFormSpecificRequirements)
                    {
                        if (singleSpecificRequirement.AdmissionsPlusId != null)
                        {
                            // Each requirement gets its groups, and each group gets the grade
                            // results it demands. PassSpecificRequirement reads the groups as
                            // alternatives, and PassSpecificRequirementGroup reads the grades in a
                            // group as all required.
                            var specificRequirementGroup = specificRequirementGroups.Where(asr => asr.AdmissionsPlusSpecificRequirementId != null && asr.AdmissionsPlusSpecificRequirementId == singleSpecificRequirement.AdmissionsPlusId).ToList();
                            singleSpecificRequirement.SpecificRequirementGroups = specificRequirementGroup;
                            foreach (var singleSpecificRequirementGroup in specificRequirementGroup)
                            {
                                if (singleSpecificRequirementGroup.AdmissionsPlusId != null)
                                {
                                    singleSpecificRequirementGroup.GradeResults = gradeResults.Where(g => g.ResultableType == "SpecificRequirementGroup" && g.ResultableId != null && singleSpecificRequirementGroup.AdmissionsPlusId != null && g.ResultableId == singleSpecificRequirementGroup.AdmissionsPlusId).ToList();
                                }
                            }
                        }
                    }
                }
                // Course general requirements are limited to the loaded courses by id, so
                // requirements of other courses are never attached.
                var allCoursesIds = AllCourses.Where(ac => ac.AdmissionsPlusId != null).Select(ac => ac.AdmissionsPlusId).ToList();
                CourseGeneralRequirements = dbContext.Set<GeneralRequirement>().Where(cgr => cgr.AdmissionsPlusCourseId != null && allCoursesIds.Contains(cgr.AdmissionsPlusCourseId)).ToList();
                ConversionGrades = dbContext.Set<ConversionGrade>().ToList();
                var dependentCourses = dbContext.Set<DependentCourse>().ToList();
                var specificRequirements = dbContext.Set<SpecificRequirement>().ToObservableCollection();
                var courseSpecificRequirements = dbContext.Set<CourseSpecificRequirement>().ToList();

                // Each course receives three things: its dependency alternatives, its general
                // requirements and its specific requirements. The specific requirements have their
                // groups and grade results filled in the same way as the application-form ones.
                foreach (var singleCourse in AllCourses)
                {
                    // Each DependentCourse row contributes one list of course ids.
                    // AreDependentCoursesSatisfied reads every list as one alternative that must
                    // be fully selected.
                    singleCourse.DependentCourseListIds = dependentCourses.Where(dc => dc.AdmissionsPlusCourseId != null && singleCourse.AdmissionsPlusId != null && dc.AdmissionsPlusCourseId == singleCourse.AdmissionsPlusId).Select(dc => dc.DependentCourseIds).ToList();
                    singleCourse.CourseGeneralRequirements = CourseGeneralRequirements.Where(cgr => cgr.AdmissionsPlusCourseId != null && singleCourse.AdmissionsPlusId != null && cgr.AdmissionsPlusCourseId == singleCourse.AdmissionsPlusId).ToList();
                    // This join has no null guard, so a course with a null id matches
                    // course-specific-requirement rows whose course id is also null.
                    var singleCourseSpecificRequirements = courseSpecificRequirements.Where(csr => csr.AdmissionsPlusCourseId == singleCourse.AdmissionsPlusId).ToList();

                    var specificRequirementIds = singleCourseSpecificRequirements.Where(csr => csr.AdmissionsPlusSpecificRequirementId != null).Select(csr => csr.AdmissionsPlusSpecificRequirementId).ToList();
                    // The ids collected from the link rows select the matching requirement rows
                    // from the full specific requirement table.
                    var single = specificRequirements.Where(asr => asr.AdmissionsPlusId != null && specificRequirementIds.Contains(asr.AdmissionsPlusId)).ToList();
                    foreach (var singleSpecificRequirement in single)
                    {
                        if (singleSpecificRequirement.AdmissionsPlusId != null)
                        {
                            var specificRequirementGroup = specificRequirementGroups.Where(asr => asr.AdmissionsPlusSpecificRequirementId != null && asr.AdmissionsPlusSpecificRequirementId == singleSpecificRequirement.AdmissionsPlusId).ToList();
                            singleSpecificRequirement.SpecificRequirementGroups = specificRequirementGroup;
                            foreach (var singleSpecificRequirementGroup in specificRequirementGroup)
                            {
                                if (singleSpecificRequirementGroup.AdmissionsPlusId != null)
                                {
                                    singleSpecificRequirementGroup.GradeResults = gradeResults.Where(g => g.ResultableType == "SpecificRequirementGroup" && g.ResultableId != null && singleSpecificRequirementGroup.AdmissionsPlusId != null && g.ResultableId == singleSpecificRequirementGroup.AdmissionsPlusId).ToList();
                                }
                            }
                        }
                    }
                    // The course always ends up with a list, empty when it has no linked
                    // requirements, which CheckSpecificRequirements treats as nothing to check.
                    singleCourse.SpecificRequirements = single;
                }
            }
        }

        /// <summary>
        /// Runs the evaluation steps in the order they depend on each other. The eligibility checks
        /// compare the point scores against course minimums, and UpdateColor reads the IsQualified
        /// flags that DetermineEligibleCourses sets.
        /// </summary>
        public void UpdateProperties()
        {
            UpdatePointScore();
            DetermineEligibleCourses();

            UpdateColor();
            UpdateRedFlag();
        }

        /// <summary>
        /// Any non-null argument replaces the stored state before scoring, so a later
        /// UpdateProperties call also uses the replaced values. The method returns the grade
        /// results that counted towards the score, an empty list when nothing was awarded, or null
        /// after an exception has been logged.
        /// </summary>
        public List<GradeResult> UpdatePointScore(Student student = null, EnrolmentSetting enrolmentSetting = null, List<ConversionGrade> conversionGrades = null)
        {
            try
            {
                if (student != null)
                {
                    Student = student;
                }
                if (enrolmentSetting != null)
                {
                    EnrolmentSetting = enrolmentSetting;
                }
                if (conversionGrades != null)
                {
                    ConversionGrades = conversionGrades;
                }
                // When the awards add up to zero, both scores are set to 0 and display grades are
                // left untouched.
                if (Student.GradeResults.Sum(gr => gr.AwardCount) == 0)
                {
                    Student.TotalPointScore = 0;
                    Student.AveragePointScore = 0;
                    return new List<GradeResult>();
                }
                // Only the selected results count. For example, converted grades 7, 6 and 5 give a
                // total of 18 and an average of 6.
                var calculatedResults = CalculatedGradeResults();

                var gradeCount = calculatedResults.Count;
                var sum = calculatedResults.Sum(e => e.ConvertedGrade);
                Student.TotalPointScore = gradeCount == 0 ? 0 : sum;
                // The average is rounded to two places, so 20 over 3 results stores 6.67. An empty
                // selection, for example NumberOfCalculatedGrades unset, gives 0 for both scores.
                Student.AveragePointScore = gradeCount == 0 ? 0 : Math.Round(sum / gradeCount, 2);

                // Display grades are refreshed only on this successful path, after the scores.
                UpdateStudentDisplayGrade();

                return calculatedResults;
            }
            catch (Exception ex)
            {
                // The failure is logged with the student's name and the method falls through to
                // return null, leaving whatever scores were already written.
                Log.All($"Cannot update point score for Student {Student.FullName}", ex);
            }

            return null;
        }

        /// <summary>
        /// Each grade shows the referee's grade only when ShouldOverrideGrade allows it and the
        /// referee actually gave one; otherwise it shows the student's own grade.
        /// </summary>
        private void UpdateStudentDisplayGrade()
        {
            if (Student.GradeResults.IsEmpty())
            {
                return;
            }
            foreach (var gradeResult in Student.GradeResults)
            {
                gradeResult.DisplayGrade = ShouldOverrideGrade(gradeResult) && !string.IsNullOrEmpty(gradeResult.GradeByReferee) ? gradeResult.GradeByReferee : gradeResult.Grade;
            }
        }

        /// <summary>
        /// Picks the adjusted results that make up the point score. Required qualifications come
        /// first, and then the highest converted grades.
        /// </summary>
        private List<GradeResult> CalculatedGradeResults()
        {
            if (EnrolmentSetting == null)
            {
                return new List<GradeResult>();
            }
            var gradeResults = AdjustedGradeResults();

            var requiredTitles = EnrolmentSetting.RequiredQualifications.Select(rq => rq.Title).ToList();
            // Sorting the text "1" before "0" in descending order puts required titles at the top.
            // Within each part the results run from the highest converted grade to the lowest.
            var sortedResults = gradeResults.OrderByDescending(g => requiredTitles.Contains(g.Title) ? "1" : "0")
                        .ThenByDescending(g => g.ConvertedGrade)
                        .ToList();

            // A missing flag means "take a limited number", and a missing count means zero
            // results.
            var calculatedApsBasedOnAllGrade = EnrolmentSetting.CalculateApsBasedOnAllGrade ?? false;
            var numberOfCalculatedGrades = EnrolmentSetting.NumberOfCalculatedGrades ?? 0;

            if (calculatedApsBasedOnAllGrade)
            {
                return sortedResults;
            }
            // For example, required title Maths converted to 5, plus English 8 and Art 7, with a
            // count of 2, selects Maths 5 and English 8.
            return sortedResults.Take(numberOfCalculatedGrades).ToList();
        }

        /// <summary>
        /// Check if Referee should overwrite grade.
        /// </summary>
        private bool ShouldOverrideGrade(GradeResult gradeResult)
        {
            // Each check below can only refuse the override. An override needs the setting, the
            // overwrite option, a completed reference record and unconfirmed grades, all at the
            // same time.
            if (EnrolmentSetting == null)
            {
                return false;
            }

            // A grade marked Achieved always keeps the student's value.
            if (gradeResult.Status == "Achieved")
            {
                return false;
            }

            if (EnrolmentSetting.OverwriteStudentGradesWithTheRefereesGrades != true)
            {
                return false;
            }

            // Both the reference and its record must exist, and the record must be completed; a
            // null IsCompleted counts as not completed.
            if (Student.Reference == null || Student.ReferenceRecord?.IsCompleted != true)
            {
                return false;
            }

            // Only an explicit false allows an override; both true and null keep the student's
            // grade.
            if (Student.ReferenceRecord.IsGradesConfirmed != false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts grade text through ConversionGrades. A ranged origin grade yields two values
        /// and any other grade yields one. Empty or unmatched text yields a single 0, so callers
        /// can always read index 0.
        /// </summary>
        private double[] GetGrade(string gradeText)
        {
            if (string.IsNullOrEmpty(gradeText))
            {
                return new double[1];
            }

            // The map is rebuilt from ConversionGrades on every call, so a replaced conversion
            // list takes effect at once. A duplicate origin grade keeps its last entry.
            var gradeMap = new Dictionary<string, double[]>();

            foreach (var conversionGrade in ConversionGrades)
            {
                var key = conversionGrade.OriginGrade;
                double[] value;
                // An origin grade containing a dash is a range. Its fallback value is the number
                // before the first dash, or 0 when that part does not parse.
                if (conversionGrade.OriginGrade.Contains("-"))
                {
                    if (!double.TryParse(conversionGrade.OriginGrade.Split('-').First(), out var score))
                    {
                        score = 0;
                    }
                    value = new double[2];
                    // Each half falls back to the other half and then to the parsed number. For
                    // example, a range with only ConvertedGradeFirst 6 gives [6, 6], and a range
                    // "7-8" with neither value gives [7, 7].
                    value[0] = conversionGrade.ConvertedGradeFirst ?? conversionGrade.ConvertedGradeSecond ?? score;
                    value[1] = conversionGrade.ConvertedGradeSecond ?? conversionGrade.ConvertedGradeFirst ?? score;
                }
                else
                {
                    // A single grade with no converted value counts as 0.
                    value = new double[] { conversionGrade.ConvertedGradeFirst ?? 0 };
                }
                gradeMap[key] = value;
            }

            // The lookup is exact and case-sensitive on the grade text.
            if (!gradeMap.TryGetValue(gradeText, out var result))
            {
                return new double[1];
            }
            return result;
        }

        /// <summary>
        /// Turns the student's grades into one result per award, with converted grades. Both
        /// scoring and every requirement check use these results, and it is recomputed from the
        /// current student state on each call.
        /// </summary>
        private List<GradeResult> AdjustedGradeResults()
        {
            if (EnrolmentSetting == null)
            {
                return new List<GradeResult>();
            }

            // Keeps grades that are not Short Course level and whose type is one of the setting's
            // categories for the point score.
            var excludedGrades = Student.GradeResults.Where(gr => (gr.QualificationLevel != "Short Course" || string.IsNullOrEmpty(gr.QualificationLevel)))
                                                     .Where(gr => EnrolmentSetting.CalculatedApsCategories.Contains(gr.Type));
            // The converted value uses the referee's grade under the same rule as
            // UpdateStudentDisplayGrade.
            var studentGradesList = excludedGrades.Select(gr => new { gr.Type, gr.Title, gr.Grade, ConvertedGradeArray = GetGrade(ShouldOverrideGrade(gr) && !string.IsNullOrEmpty(gr.GradeByReferee) ? gr.GradeByReferee : gr.Grade), gr.AwardCount }).ToList();

            var results = new List<GradeResult>();
            foreach (var studentGrade in studentGradesList)
            {
                if (studentGrade.ConvertedGradeArray != null)
                {
                    // Combined Science always yields exactly two GCSE entries, whatever its
                    // AwardCount or type: a ranged conversion [6, 5] gives entries 6 and 5, and a
                    // single value 4 gives two entries of 4.
                    if (studentGrade.Title == "Combined Science")
                    {
                        double convertedGradeFirst;
                        double convertedGradeSecond;
                        if (studentGrade.ConvertedGradeArray.Length > 1)
                        {
                            convertedGradeFirst = studentGrade.ConvertedGradeArray[0];
                            convertedGradeSecond = studentGrade.ConvertedGradeArray[1];
                        }
                        else
                        {
                            convertedGradeFirst = convertedGradeSecond = studentGrade.ConvertedGradeArray[0];
                        }
                        results.Add(new GradeResult { Type = "GCSE", Title = "Combined Science", Grade = studentGrade.Grade, ConvertedGrade = convertedGradeFirst });
                        results.Add(new GradeResult { Type = "GCSE", Title = "Combined Science", Grade = studentGrade.Grade, ConvertedGrade = convertedGradeSecond });
                    }
                    else
                    {
                        // Other grades repeat once per award, so AwardCount 2 with converted 7
                        // adds two entries of 7, and AwardCount 0 adds none.
                        for (var i = 1; i <= studentGrade.AwardCount; i++)
                        {
                            results.Add(new GradeResult { Type = studentGrade.Type, Title = studentGrade.Title, Grade = studentGrade.Grade, ConvertedGrade = studentGrade.ConvertedGradeArray[0] });
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Stores on every course whether it qualifies and why not. The form lists are then rebuilt
        /// from the updated courses, so UpdateColor reads lists built after this pass.
        /// </summary>
        private void DetermineEligibleCourses()
        {
            foreach (var course in AllCourses)
            {
                var errors = CourseQualifiedFor(course);
                course.IsQualified = errors.IsEmpty();
                course.QualifiedErrors = errors;
            }

            ReUpdateFormCourses();
        }

        /// <summary>
        /// Gathers the error messages for one course, and an empty result means the course is
        /// qualified.
        /// </summary>
        private List<string> CourseQualifiedFor(Course course)
        {
            var errors = new List<string>();

            // Dependent courses are checked for every student, whether or not entry requirements
            // are restricted.
            if (!AreDependentCoursesSatisfied(course))
            {
                errors.Add($"You must first select these courses: {GetDependentCoursesText(course)}.");
            }

            // The entry test, scores and requirement checks apply only when the setting restricts
            // applications for this kind of student.
            if (RestrictApplyByEntryRequirementByTeacher())
            {
                CheckEntryTestRequirement(course, errors);
                CheckMinimumApsRequirement(course, errors);
                CheckMinimumTotalPointScoreRequirement(course, errors);
                CheckGeneralRequirements(course, errors);
                CheckSpecificRequirements(course, errors);
            }

            // Blank messages are dropped. A general-requirement summary can contain nothing for an
            // unknown criteria, but the wrapping text around it is not blank.
            return errors.Where(error => !string.IsNullOrEmpty(error)).ToList();
        }

        private bool RestrictApplyByEntryRequirementByTeacher()
        {
            // Internal students use the internal flag and everyone else, including a null
            // Internal, uses the external one; a missing setting means no restriction.
            if (Student.Internal == true)
            {
                return EnrolmentSetting?.InternalRestrictApplyByEntryRequirementByTeacher ?? false;
            }

            return EnrolmentSetting?.ExternalRestrictApplyByEntryRequirementByTeacher ?? false;
        }

        /// <summary>
        /// Each dependency list is one alternative, and the course is allowed when all non-blank
        /// ids of any one list are among the student's form courses. For example, [[A, B], [C]]
        /// passes when only C is selected.
        /// </summary>
        private bool AreDependentCoursesSatisfied(Course course)
        {
            if (course.DependentCourseListIds.IsEmpty())
            {
                return true;
            }

            // Course ids from both form lists count as selected.
            var applicationFormCourseIds = ApplicationFormCourses.Where(af => af.AdmissionsPlusId != null).Select(af => af.AdmissionsPlusId).ToList();
            var enrolmentFormCourseIds = EnrolmentFormCourses.Where(ef => ef.AdmissionsPlusId != null).Select(ef => ef.AdmissionsPlusId).ToList();

            var combinedCourseIds = applicationFormCourseIds.Concat(enrolmentFormCourseIds).ToList();

            // An alternative whose ids are all blank has nothing left after Except, so it counts
            // as satisfied.
            return course.DependentCourseListIds.Any(dependentCourses => !dependentCourses.Where(id => !string.IsNullOrWhiteSpace(id)).Except(combinedCourseIds).Any());
        }

        /// <summary>
        /// Builds the text of the dependency error: titles within an alternative are joined with
        /// commas and alternatives with "OR", for example "Maths, Physics OR Chemistry".
        /// </summary>
        private string GetDependentCoursesText(Course course)
        {
            if (course.DependentCourseListIds.IsEmpty())
            {
                return string.Empty;
            }

            var descriptions = new List<string>();

            foreach (var dependentCourseIds in course.DependentCourseListIds)
            {
                // Only ids that match a loaded course produce a title; unmatched ids are silently
                // left out of the text.
                var courseTitles = AllCourses.Where(c => dependentCourseIds.Contains(c.AdmissionsPlusId)).Select(c => c.Title).ToList();
                string description = string.Join(", ", courseTitles);
                descriptions.Add(description);
            }

            return string.Join(" OR ", descriptions);
        }

        /// <summary>
        /// A requirement that is missing or not positive, or a student score that is missing, skips
        /// the check; for example a minimum of 6 against an APS of 5.5 adds an error.
        /// </summary>
        private void CheckMinimumApsRequirement(Course course, List<string> errors)
        {
            if (course.MinimumApsRequirement.HasValue && course.MinimumApsRequirement.Value > 0 && Student.AveragePointScore.HasValue && Student.AveragePointScore.Value < course.MinimumApsRequirement.Value)
            {
                errors.Add($"This course requires a minimum APS of {course.MinimumApsRequirement}. Student's APS is {Student.AveragePointScore}.");
            }
        }

        /// <summary>
        /// Same rule as the APS check, applied to the total point score: equal scores pass, only a
        /// lower total fails.
        /// </summary>
        private void CheckMinimumTotalPointScoreRequirement(Course course, List<string> errors)
        {
            if (course.MinimumTotalPointScoreRequirement.HasValue && course.MinimumTotalPointScoreRequirement.Value > 0 && Student.TotalPointScore.HasValue && Student.TotalPointScore.Value < course.MinimumTotalPointScoreRequirement.Value)
            {
                errors.Add($"Total point score must be greater than {course.MinimumTotalPointScoreRequirement}. Student's Total Point Score is {Student.TotalPointScore}.");
            }
        }

        /// <summary>
        /// Courses without an id are never tested, so they cannot fail the entry test.
        /// </summary>
        private void CheckEntryTestRequirement(Course course, List<string> errors)
        {
            if (course.AdmissionsPlusId == null)
            {
                return;
            }
            // The test blocks a course only when IsEntryTestRequired is explicitly true.
            if (course.IsEntryTestRequired.HasValue && course.IsEntryTestRequired.GetValueOrDefault() && !PassCourse(course.AdmissionsPlusId))
            {
                errors.Add($"Student does not pass the Entry Test.");
            }
        }

        /// <summary>
        /// Passes only when a student-course record links this student and course with status
        /// "interested" and test status "passed"; a student without an id never passes.
        /// </summary>
        private bool PassCourse(string courseId)
        {
            return StudentCourses.Any(scr =>
                   Student.AdmissionsPlusId != null &&
                   scr.AdmissionsPlusStudentId == Student.AdmissionsPlusId &&
                   scr.AdmissionsPlusCourseId == courseId &&
                   scr.Status == "interested" &&
                   scr.TestStatus == "passed"
            );
        }

        /// <summary>
        /// Requirements sharing a GroupKey must all pass together, and any one passing group is
        /// enough.
        /// </summary>
        private void CheckGeneralRequirements(Course course, List<string> errors)
        {
            if (course.CourseGeneralRequirements.IsEmpty())
            {
                return;
            }

            // For example, groups {A & B} and {C} pass when C alone passes, or when A and B both
            // pass.
            var satisfied = course.CourseGeneralRequirements
                                  .GroupBy(cgr => cgr.GroupKey)
                                  .Any(group => group.All(PassGeneralRequirement));

            if (!satisfied)
            {
                errors.Add($"Student does not pass General Requirements: {GetGeneralRequirementsSummary(course)}.");
            }
        }

        /// <summary>
        /// Checks one general requirement against all adjusted results of the listed types, not
        /// only those selected for the point score. A requirement without a Number always fails.
        /// </summary>
        private bool PassGeneralRequirement(GeneralRequirement requirement)
        {
            if (requirement.Number == null)
            {
                return false;
            }

            var gradeResults = AdjustedGradeResults();
            // NewGrade, when set, is used as the threshold directly; otherwise the required grade
            // text is converted, taking the lower half of a range's first value.
            var gradeToCompare = requirement.NewGrade ?? GetGrade(requirement.Grade)[0];
            switch (requirement.Criteria)
            {
                case "All Grades":
                    // For example, Number 5 and threshold 4 need at least five matching entries
                    // converted to 4 or more. Multi-award grades count once per award.
                    return gradeResults.Where(r => requirement.Types.Contains(r.Type)).Count(r => r.ConvertedGrade >= gradeToCompare) >= requirement.Number.Value;
                case "Average Of Top Grades":
                    var numberOfGrades = gradeResults.Where(r => requirement.Types.Contains(r.Type)).Select(r => r.ConvertedGrade).OrderByDescending(score => score);
                    // Compares the sum of the top N grades against N times the threshold, which
                    // equals comparing their average. Having fewer than N grades lowers the sum:
                    // threshold 5 with N 3 and grades 7 and 6 gives 13, short of 15.
                    return numberOfGrades.Take(requirement.Number.Value).Sum() >= requirement.Number.Value * gradeToCompare;
                // An unrecognised criteria always fails the requirement.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Mirrors CheckGeneralRequirements: "&amp;" joins the requirements within a group and "OR"
        /// joins the groups.
        /// </summary>
        private string GetGeneralRequirementsSummary(Course course)
        {
            var summaries = new List<string>();
            var grouped = course.CourseGeneralRequirements.GroupBy(gr => gr.GroupKey).Select(grp => grp.ToList()).ToList();
            foreach (var requirements in grouped)
            {
                string summary = string.Join(" & ", requirements.Select(GetSingleGeneralRequirementSummary));
                summaries.Add(summary);
            }
            return string.Join(" OR ", summaries);
        }

        /// <summary>
        /// Describes one requirement with its count, its slash-joined exam types and its numeric
        /// threshold.
        /// </summary>
        private string GetSingleGeneralRequirementSummary(GeneralRequirement courseGeneralRequirement)
        {
            var summary = string.Empty;
            var exams = string.Join("/", courseGeneralRequirement.Types.Where(t => !string.IsNullOrEmpty(t)));
            var gradeToCompare = courseGeneralRequirement.NewGrade ?? GetGrade(courseGeneralRequirement.Grade)[0];
            switch (courseGeneralRequirement.Criteria)
            {
                case "All Grades":
                    summary = $"{courseGeneralRequirement.Number} {exams} qualifications with minimum grade {gradeToCompare}";
                    break;
                case "Average Of Top Grades":
                    summary = $"top {courseGeneralRequirement.Number} {exams} qualifications with average grade {gradeToCompare}";
                    break;
            }

            // An unrecognised criteria produces an empty summary.
            return summary;
        }

        /// <summary>
        /// Unlike general requirements, every specific requirement of the course must pass, and
        /// each one that fails adds its own error.
        /// </summary>
        private void CheckSpecificRequirements(Course course, List<string> errors)
        {
            if (course.SpecificRequirements.IsEmpty())
            {
                return;
            }
            foreach (var specificRequirement in course.SpecificRequirements)
            {
                if (!PassSpecificRequirement(specificRequirement))
                {
                    var errorString = GetSpecificRequirementSummary(specificRequirement);
                    errors.Add($"Student does not pass Specific Requirements: {errorString}");
                }
            }
        }

        /// <summary>
        /// Groups are alternatives joined with "OR", and the grades within a group are joined with
        /// "and".
        /// </summary>
        private string GetSpecificRequirementSummary(SpecificRequirement specificRequirement)
        {
            var summaries = new List<string>();
            foreach (var specificRequirementGroup in specificRequirement.SpecificRequirementGroups)
            {
                var summaryItems = specificRequirementGroup.GradeResults.Select(GetGradeResultSummary);
                var summary = string.Join(" and ", summaryItems);
                summaries.Add(summary);
            }
            return string.Join(" OR ", summaries);
        }

        /// <summary>
        /// Formats a required grade as type, title and grade text, for example "GCSE Maths: 5".
        /// </summary>
        private string GetGradeResultSummary(GradeResult gradeResult)
        {
            return gradeResult.Type + " " + gradeResult.Title + ": " + gradeResult.Grade;
        }

        /// <summary>
        /// A requirement with no groups passes; otherwise it passes as soon as one group passes.
        /// </summary>
        private bool PassSpecificRequirement(SpecificRequirement specificRequirement)
        {
            if (specificRequirement.SpecificRequirementGroups == null || specificRequirement.SpecificRequirementGroups.Count == 0)
            {
                return true;
            }
            foreach (var specificRequirementGroup in specificRequirement.SpecificRequirementGroups)
            {
                if (PassSpecificRequirementGroup(specificRequirementGroup))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A group passes only when every grade it lists is met by the student's adjusted results
        /// of the same title and type.
        /// </summary>
        private bool PassSpecificRequirementGroup(SpecificRequirementGroup group)
        {
            var gradeResults = AdjustedGradeResults();
            // Combined Science entries are averaged before comparison, so [6, 5] becomes two
            // entries of 5.5 each.
            var combinedScienceResults = gradeResults.Where(a => a.Title == "Combined Science").ToList();
            List<GradeResult> toBeUsedGradeResults;
            if (combinedScienceResults.Any())
            {
                var avgGrade = combinedScienceResults.Average(a => a.ConvertedGrade);
                // The replacement entries carry only title, type and the average, which is enough
                // for the title and type match and PassExam below.
                toBeUsedGradeResults = gradeResults.Select(a => a.Title == "Combined Science" ? new GradeResult { Title = a.Title, ConvertedGrade = avgGrade, Type = a.Type } : a).ToList();
            }
            else
            {
                toBeUsedGradeResults = gradeResults;
            }
            // An empty list of grade results in a group passes, because All over nothing is true.
            return group.GradeResults.All(gradeResult =>
            {
                var studentAdjustedGradeResults = toBeUsedGradeResults.Where(ag => ag.Title == gradeResult.Title && ag.Type == gradeResult.Type).ToList();
                if (studentAdjustedGradeResults.Any())
                {
                    return studentAdjustedGradeResults.Any(adjustedEx => PassExam(adjustedEx, gradeResult));
                }
                // When the student has no such grade at all, the requirement is met only if the
                // required grade explicitly sets IfTaken to true.
                return gradeResult.IfTaken != null && gradeResult.IfTaken.Value;
            });
        }

        /// <summary>
        /// The student's converted grade must reach the required grade. A ranged required grade
        /// uses the midpoint of its two values, so [6, 5] needs 5.5.
        /// </summary>
        private bool PassExam(GradeResult adjustedEx, GradeResult gradeResult)
        {
            if (adjustedEx.Title != gradeResult.Title)
            {
                return false;
            }
            var grade = GetGrade(gradeResult.Grade);
            var score = grade.Length == 2 ? ((grade[0] + grade[1]) / 2.0) : grade[0];
            return adjustedEx.ConvertedGrade >= score;
        }

        /// <summary>
        /// Colours the student by the eligibility of the enrolment-form courses, or of the
        /// application-form courses when there are no enrolment-form courses.
        /// </summary>
        private void UpdateColor()
        {
            var courses = EnrolmentFormCourses.Count == 0 ? ApplicationFormCourses : EnrolmentFormCourses;
            // Four codes, in order: no courses, every course qualified, some qualified, none
            // qualified.
            Student.ColorCoding =
                courses.IsEmpty() ? "#FFFFFF" :
                courses.All(course => course.IsQualified) ? "#93c47d5e" :
                courses.Any(course => course.IsQualified) ? "#ffd9665e" :
                "#ff00005b";
            // The code string is kept and also converted to a colour value.
            Student.Color = Student.ColorCoding.ToColor();
        }

        /// <summary>
        /// Clears the previous errors so each run lists only its own failures; both checks run and
        /// add their errors before the flag is set.
        /// </summary>
        private void UpdateRedFlag()
        {
            Student.RedFlagErrors = new ObservableCollection<string>();
            var qualifiedForFormGeneralRequirements = QualifiedForFormGeneralRequirements();
            var qualifiedForFlaggedSpecificRequirements = QualifiedForFlaggedSpecificRequirements();
            // The student is red-flagged when either the form's general requirements or the
            // flagged specific requirements fail.
            var qualifiedTotalResult = qualifiedForFormGeneralRequirements && qualifiedForFlaggedSpecificRequirements;
            Student.IsRedFlag = !qualifiedTotalResult;
        }

        /// <summary>
        /// Every application-form general requirement must pass on its own, because there is no
        /// grouping here. The setting's average and total score minimums are checked too, and the
        /// errors are added to the red-flag list.
        /// </summary>
        private bool QualifiedForFormGeneralRequirements()
        {
            var errors = new List<string>();
            // Null means no enrolment setting was present at load time, so the score minimums are
            // skipped along with the requirements.
            if (ApplicationFormGeneralRequirements == null)
            {
                return true;
            }
            foreach (var generalRequirement in ApplicationFormGeneralRequirements)
            {
                if (!PassGeneralRequirement(generalRequirement))
                {
                    errors.Add($"Student does not pass General Requirements: {GetSingleGeneralRequirementSummary(generalRequirement)}.");
                }
            }
            // A missing minimum or a missing student score skips the comparison; an equal score
            // passes.
            if (EnrolmentSetting.MinimumAverageApsScoreRequired != null && Student.AveragePointScore != null && Student.AveragePointScore < EnrolmentSetting.MinimumAverageApsScoreRequired)
            {
                errors.Add($"The student's average APS score {Student.AveragePointScore} does not meet the minimum requirement {EnrolmentSetting.MinimumAverageApsScoreRequired}");
            }
            if (EnrolmentSetting.MinimumTotalApsScoreRequired != null && Student.TotalPointScore != null && Student.TotalPointScore < EnrolmentSetting.MinimumTotalApsScoreRequired)
            {
                errors.Add($"The student's total APS score {Student.TotalPointScore} does not meet the minimum requirement {EnrolmentSetting.MinimumTotalApsScoreRequired}");
            }

            if (!errors.IsEmpty())
            {
                foreach (string error in errors)
                {
                    Student.RedFlagErrors.Add(error);
                }
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Each flagged specific requirement must pass; failures are added to the red-flag errors
        /// with the same wording as course errors.
        /// </summary>
        private bool QualifiedForFlaggedSpecificRequirements()
        {
            // No flagged requirements, or none loaded, counts as qualified.
            if (ApplicationFormSpecificRequirements.IsEmpty())
            {
                return true;
            }
            var errors = new List<string>();
            foreach (var specificRequirement in ApplicationFormSpecificRequirements)
            {
                if (!PassSpecificRequirement(specificRequirement))
                {
                    var errorString = GetSpecificRequirementSummary(specificRequirement);
                    errors.Add($"Student does not pass Specific Requirements: {errorString}");
                }
            }
            if (!errors.IsEmpty())
            {
                foreach (string error in errors)
                {
                    Student.RedFlagErrors.Add(error);
                }
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Returns true if the auto allocate is successful.
        /// </summary>
        public bool AutoAllocateClasses(EnrolmentProcessViewModel viewModel, Student student)
        {
            // The first search prevents block clashes and enforces class capacity.
            var result = FindBestClassCombination(viewModel);

            //Since the default process is preventing clashing, if a student cannot be set, then we do fallback.
            //If still cannot be set, just leave it.
            if (result == null || result.IsEmpty())
            {
                // The retry runs only when the setting does not require clash prevention. It drops
                // the clash check but keeps the capacity limit, because the skip-capacity list
                // passed to it is empty.
                if (!(EnrolmentSetting.IsSubjectClashPrevented == true))
                {
                    result = FindBestClassCombination(viewModel, new List<string>(), new List<string>(), false);
                }
            }
            // When no combination is found, the student's existing classes are left unchanged.
            if (result == null || result.IsEmpty())
            {
                return false;
            }
            SetEnrolledClassByCombination(viewModel, result, student);
            return true;
        }

        /// <summary>
        /// Replaces the student's enrolments in the shared list of all students with one "enrolled"
        /// class record per chosen class, matching the student by AppId.
        /// </summary>
        private void SetEnrolledClassByCombination(EnrolmentProcessViewModel viewModel, List<Class> combination, Student student)
        {
            //Before setting the new classes for the student, we need to delete all existing ones.
            viewModel.EnrolledStudentClassOfAllStudents.RemoveAll(sc => sc.StudentId == student.AppId);

            // StudentClasses is replaced rather than added to, so it holds only this student's new
            // classes.
            viewModel.StudentClasses = new List<StudentClass>();
            foreach (var combinationClass in combination)
            {
                var newStudentClass = new StudentClass
                {
                    StudentId = student.AppId,
                    AdmissionsPlusStudentId = student.AdmissionsPlusId,
                    AdmissionsPlusClassId = combinationClass.AdmissionsPlusId,
                    Status = "enrolled"
                };
                viewModel.StudentClasses.Add(newStudentClass);
            }
            // The same new records are added to the shared list, so later allocations for other
            // students can see them.
            viewModel.EnrolledStudentClassOfAllStudents.AddRange(viewModel.StudentClasses);
        }

        /// <summary>
        /// Picks one class for every confirmed course. It enumerates every valid combination and
        /// returns the one whose classes are least full relative to capacity, or null when no
        /// complete combination exists.
        /// </summary>
        private List<Class> FindBestClassCombination(EnrolmentProcessViewModel viewModel, List<string> excludeClassIds = null, List<string> skipCapacityClassIds = null, bool preventClashing = true)
        {
            // Null lists are replaced with empty ones so the membership checks below never see
            // null.
            excludeClassIds ??= new List<string>();
            skipCapacityClassIds ??= new List<string>();
            // Only confirmed courses take part. Their order sets the depth of the search and the
            // order of classes in the result.
            var confirmCourses = viewModel.ConfirmCourses.Where(c => c.IsConfirmed).ToList();

            var classesByCourse = viewModel.AllClasses.Where(c => c.AdmissionsPlusCourseId != null)
                                                      .GroupBy(c => c.AdmissionsPlusCourseId)
                                                      .ToDictionary(g => g.Key, g => g.ToList());

            var blocksByClass = viewModel.ClassBlocks.Where(cb => cb.AdmissionsPlusClassId != null)
                                                     .GroupBy(cb => cb.AdmissionsPlusClassId)
                                                     .ToDictionary(g => g.Key, g => g.ToList());

            // Occupancy counts only other students' enrolments, so the student's own current
            // classes do not count against capacity.
            var studentsByClass = viewModel.EnrolledStudentClassOfOtherStudents.Where(esc => esc.AdmissionsPlusClassId != null)
                                                                               .GroupBy(esc => esc.AdmissionsPlusClassId)
                                                                               .ToDictionary(g => g.Key, g => g.ToList());

            var combinations = new List<List<Class>>();

            // One slot per course is overwritten while the search moves through the tree; complete
            // paths are copied out.
            var combination = new Class[confirmCourses.Count];
            // Tracks which timetable blocks the classes chosen so far occupy; an entry set back to
            // false means the block is free again.
            var taken = new Dictionary<string, bool>();

            // Depth-first search: at each course it tries every usable class and marks its blocks.
            // It then either records the full path or goes on to the next course, and unmarks the
            // blocks afterwards.
            void Backtrack(int courseIndex)
            {
                var course = confirmCourses[courseIndex];
                // A course without an id or without classes ends this branch with nothing
                // recorded, so no combination can include it and the search may return null.
                if (course.AdmissionsPlusId == null)
                {
                    return;
                }

                if (!classesByCourse.TryGetValue(course.AdmissionsPlusId, out var classesForCourse))
                {
                    return;
                }

                foreach (var cls in classesForCourse)
                {
                    if (cls.AdmissionsPlusId == null)
                    {
                        continue;
                    }
                    var classId = cls.AdmissionsPlusId;
                    if (excludeClassIds.Contains(classId))
                    {
                        continue;
                    }

                    // The current count is the number of other students' enrolments in this class.
                    var currentStudents = studentsByClass.TryGetValue(classId, out var students) ? students.Count : 0;

                    // Capacity applies only when the setting caps enrolments and the class has a
                    // maximum. A full class, with its count at or above the maximum, is skipped
                    // unless it is listed in skipCapacityClassIds.
                    if (EnrolmentSetting.CapOnApplicantsToEnrolPerSubject == true && !skipCapacityClassIds.Contains(classId) && cls.MaximumEnrollmentsPerTeacher.HasValue)
                    {
                        if (currentStudents >= cls.MaximumEnrollmentsPerTeacher.Value)
                        {
                            continue;
                        }
                    }

                    var blocks = blocksByClass.TryGetValue(classId, out var blockList) ? blockList : new List<ClassBlock>();

                    // With clash prevention on, a class is rejected if any of its blocks is held
                    // by a class chosen for an earlier course.
                    if (preventClashing && blocks.Any(block => block.AdmissionsPlusBlockId != null && taken.ContainsKey(block.AdmissionsPlusBlockId) && taken[block.AdmissionsPlusBlockId]))
                    {
                        continue;
                    }

                    combination[courseIndex] = cls;

                    //Mark the blocks as taken.
                    foreach (var block in blocks)
                    {
                        if (block.AdmissionsPlusBlockId != null)
                        {
                            taken[block.AdmissionsPlusBlockId] = true;
                        }
                    }

                    // At the last course the path is complete. It is copied into a new list,
                    // because the array is overwritten as the search continues.
                    if (courseIndex == confirmCourses.Count - 1)
                    {
                        combinations.Add(new List<Class>(combination));
                    }
                    else
                    {
                        Backtrack(courseIndex + 1);
                    }

                    // Freeing the blocks after the branch returns lets sibling classes use them.
                    foreach (var block in blocks)
                    {
                        if (block.AdmissionsPlusBlockId != null)
                        {
                            taken[block.AdmissionsPlusBlockId] = false;
                        }
                    }
                }
            }

            // No confirmed courses means no search, no combinations and a null result.
            if (confirmCourses.Count > 0)
            {
                Backtrack(0);
            }

            if(!combinations.Any())
            {
                return null;
            }

            //Calculate the score for each class.
            var classScores = new Dictionary<string, double>();
            // Scores every class of every confirmed course as its fill ratio. For example, 12
            // students with a maximum of 24 scores 0.5.
            foreach (var course in confirmCourses)
            {
                if (course.AdmissionsPlusId != null && classesByCourse.TryGetValue(course.AdmissionsPlusId, out var classesForCourse))
                {
                    foreach (var cls in classesForCourse)
                    {
                        if (cls.AdmissionsPlusId != null)
                        {
                            var classId = cls.AdmissionsPlusId;
                            var currentStudents = studentsByClass.TryGetValue(classId, out var students) ? students.Count : 0;
                            // A missing or non-positive maximum counts as 1, so such a class
                            // scores its raw student count, for example 3 students score 3.
                            var capacity = cls.MaximumEnrollmentsPerTeacher.GetValueOrDefault(1);
                            if (capacity <= 0) capacity = 1;

                            classScores[classId] = (double)currentStudents / (double)capacity;
                        }
                    }
                }
            }

            // Find the combination with the minimum total score
            double minTotalScore = double.MaxValue;
            // Ties keep the combination found first, because only a strictly lower total replaces
            // the best.
            int bestCombinationIndex = 0;

            for (int i = 0; i < combinations.Count; i++)
            {
                // The total is the sum of the chosen classes' fill ratios, so emptier classes are
                // preferred across all courses together.
                double totalScore = combinations[i].Where(c => c.AdmissionsPlusId != null).Sum(c => classScores[c.AdmissionsPlusId]);

                if (totalScore < minTotalScore)
                {
                    minTotalScore = totalScore;
                    bestCombinationIndex = i;
                }
            }

            // The best combination is copied into a fresh list for the caller.
            return combinations[bestCombinationIndex].ToList();
        }
    }
}
