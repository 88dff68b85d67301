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
    /// <summary>
    /// The grade results editor of a student: the choices of each row (from the qualifications and the
    /// results-received dates in the local database) and the check of its required fields.
    /// </summary>
    public class GradeResultViewModel : BaseViewModel
    {
        private readonly List<Qualification> _qualifications = new List<Qualification>();
        private readonly ObservableCollection<ReceivedDate> _receivedDates = new ObservableCollection<ReceivedDate>();
        private ObservableCollection<GradeResult> _gradeResults;

        /// <summary>
        /// The student's results; the same collection the student holds, so edits reach the student.
        /// </summary>
        public ObservableCollection<GradeResult> GradeResults
        {
            get => _gradeResults;
            set => SetProperty(ref _gradeResults, value);
        }

        /// <summary>
        /// Fills the choices of every result and checks it.
        /// </summary>
        public GradeResultViewModel(ObservableCollection<GradeResult> gradeResults)
        {
            GradeResults = gradeResults ?? new ObservableCollection<GradeResult>();
            try
            {
                using (var dbContext = new DbContext())
                {
                    _qualifications = dbContext.Set<Qualification>().ToList();
                    var receivedDates = dbContext.Set<AppSetting>().FirstOrDefault(s => s.Key == "Received Dates")?.Value;
                    if (receivedDates.IsNotNullOrWhiteSpace())
                    {
                        _receivedDates = JsonConvert.DeserializeObject<List<DateTime>>(receivedDates)
                            .OrderByDescending(d => d)
                            .Select(d => new ReceivedDate { Text = d.ToString("yyyy MMM"), Value = d })
                            .ToObservableCollection();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Cannot load qualification data";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
            }

            foreach (var gradeResult in GradeResults)
            {
                gradeResult.Types = Types();
                gradeResult.Titles = _qualifications.Where(q => q.Type.ToLowerTrim() == gradeResult.Type.ToLowerTrim()).Select(q => q.Title).Distinct().OrderBy(t => t).ToObservableCollection();
                gradeResult.Grades = _qualifications.FirstOrDefault(q => q.Type.ToLowerTrim() == gradeResult.Type.ToLowerTrim() && q.Title.ToLowerTrim() == gradeResult.Title.ToLowerTrim())?.GradeOptions.Distinct().ToObservableCollection();
                gradeResult.Statuses = Statuses();
                gradeResult.QualificationLevels = _qualifications.Where(q => q.Type.ToLowerTrim() == gradeResult.Type.ToLowerTrim() && q.Title.ToLowerTrim() == gradeResult.Title.ToLowerTrim() && q.QualificationLevel.IsNotNullOrWhiteSpace())
                    .Select(q => q.QualificationLevel).Distinct().ToObservableCollection();
                gradeResult.IsQualificationLevelVisible = gradeResult.QualificationLevels.IsNotEmpty();
                gradeResult.ReceivedDates = _receivedDates;
                gradeResult.ReceivedDateData = _receivedDates.FirstOrDefault(d => d.Value == gradeResult.ReceivedDate);
                ValidateGradeResult(gradeResult);
            }
        }

        /// <summary>
        /// Adds an empty, editable result counted once, and returns it.
        /// </summary>
        public GradeResult AddNewGrade()
        {
            var gradeResult = new GradeResult
            {
                ResultableType = "User",
                AwardCount = 1,
                Types = Types(),
                Statuses = Statuses(),
                ReceivedDates = _receivedDates,
                IsEditingEnabled = true
            };
            GradeResults.Add(gradeResult);
            ValidateGradeResult(gradeResult);
            return gradeResult;
        }

        /// <summary>
        /// Removes a result; the others are checked again, as one may no longer repeat it.
        /// </summary>
        public void RemoveGrade(GradeResult gradeResult)
        {
            GradeResults.Remove(gradeResult);
            foreach (var other in GradeResults)
            {
                ValidateGradeResult(other);
            }
        }

        /// <summary>
        /// Type, title, grade and status are required; the level when the qualification has levels; the received date
        /// when the result is achieved and dates can be chosen. Results of the same type and title repeat each other.
        /// </summary>
        public void ValidateGradeResult(GradeResult gradeResult)
        {
            gradeResult.IsTypeValid = gradeResult.Type.IsNotNullOrWhiteSpace();
            gradeResult.IsTitleValid = gradeResult.Title.IsNotNullOrWhiteSpace();
            gradeResult.IsGradeValid = gradeResult.Grade.IsNotNullOrWhiteSpace();
            gradeResult.IsStatusValid = gradeResult.Status.IsNotNullOrWhiteSpace();
            gradeResult.IsQualificationLevelValid = !gradeResult.IsQualificationLevelVisible || gradeResult.QualificationLevel.IsNotNullOrWhiteSpace();
            gradeResult.IsReceivedDateValid = gradeResult.Status.ToLowerTrim() != "achieved" || gradeResult.ReceivedDate != null || gradeResult.ReceivedDates.IsEmpty();

            foreach (var result in GradeResults)
            {
                result.IsDuplicated = result.Title.IsNotNullOrWhiteSpace() &&
                                      GradeResults.Count(g => g.Type.ToLowerTrim() == result.Type.ToLowerTrim() && g.Title.ToLowerTrim() == result.Title.ToLowerTrim()) > 1;
            }
        }

        private ObservableCollection<string> Types() => _qualifications.Select(q => q.Type).Where(t => t.IsNotNullOrWhiteSpace()).Distinct().OrderBy(t => t).ToObservableCollection();

        private static ObservableCollection<string> Statuses() => new ObservableCollection<string> { "Predicted", "Achieved" };
    }
}
