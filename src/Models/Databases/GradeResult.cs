using AdmissionsPlus.Models.App;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A grade of a student (ResultableType "User"), or a grade a requirement group or form asks for.
    /// </summary>
    public class GradeResult : BaseEntity
    {
        /// <summary>The grade's id on the live-sync server.</summary>
        public string LiveSyncGradeResultId { get; set; }

        /// <summary>The student's id on the live-sync server.</summary>
        public string LiveSyncStudentId { get; set; }

        /// <summary>The A+ id of the owner.</summary>
        public string ResultableId { get; set; }

        /// <summary>The owner's kind, such as "User".</summary>
        public string ResultableType { get; set; }

        /// <summary>The owner's AppId.</summary>
        public string AppResultableId { get; set; }

        private string _type;
        /// <summary>The qualification type, such as "GCSE".</summary>
        public string Type
        {
            get => this._type;
            set => this.SetValue(ref this._type, value);
        }

        private string _title;
        /// <summary>The subject.</summary>
        public string Title
        {
            get => this._title;
            set => this.SetValue(ref this._title, value);
        }

        /// <summary>The level.</summary>
        public string Level { get; set; }

        private string _qualificationLevel;
        /// <summary>The qualification level.</summary>
        public string QualificationLevel
        {
            get => this._qualificationLevel;
            set => this.SetValue(ref this._qualificationLevel, value);
        }

        private string _grade;
        /// <summary>The grade.</summary>
        public string Grade
        {
            get => this._grade;
            set => this.SetValue(ref this._grade, value);
        }

        /// <summary>The grade's points.</summary>
        public double? NewGrade { get; set; }

        /// <summary>The grade the referee gave.</summary>
        public string GradeByReferee { get; set; }

        private string _status;
        /// <summary>The status, "Predicted" or "Achieved".</summary>
        public string Status
        {
            get => this._status;
            set => this.SetValue(ref this._status, value);
        }

        /// <summary>When the grade was received.</summary>
        public DateTime? ReceivedDate { get; set; }

        /// <summary>Whether the exam was taken.</summary>
        public bool? IfTaken { get; set; }

        /// <summary>Whether the grade is compulsory.</summary>
        public bool? IsCompulsory { get; set; }

        /// <summary>The course code.</summary>
        public string CourseCode { get; set; }

        /// <summary>The number of awards.</summary>
        public int AwardCount { get; set; }

        /// <summary>When the grade was created.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the grade last changed.</summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>The grade's points from the conversion table.</summary>
        [NotMapped]
        public double ConvertedGrade { get; set; }

        /// <summary>The grade shown.</summary>
        [NotMapped]
        public string DisplayGrade { get; set; }

        private ObservableCollection<string> _types;
        /// <summary>The types that can be chosen.</summary>
        [NotMapped]
        public ObservableCollection<string> Types
        {
            get => this._types;
            set => this.SetValue(ref this._types, value);
        }

        private ObservableCollection<string> _titles;
        /// <summary>The subjects that can be chosen.</summary>
        [NotMapped]
        public ObservableCollection<string> Titles
        {
            get => this._titles;
            set => this.SetValue(ref this._titles, value);
        }

        private ObservableCollection<string> _grades;
        /// <summary>The grades that can be chosen.</summary>
        [NotMapped]
        public ObservableCollection<string> Grades
        {
            get => this._grades;
            set => this.SetValue(ref this._grades, value);
        }

        private ObservableCollection<string> _statuses;
        /// <summary>The statuses that can be chosen.</summary>
        [NotMapped]
        public ObservableCollection<string> Statuses
        {
            get => this._statuses;
            set => this.SetValue(ref this._statuses, value);
        }

        private ObservableCollection<string> _qualificationLevels;
        /// <summary>The levels that can be chosen.</summary>
        [NotMapped]
        public ObservableCollection<string> QualificationLevels
        {
            get => this._qualificationLevels;
            set => this.SetValue(ref this._qualificationLevels, value);
        }

        private ObservableCollection<ReceivedDate> _receivedDates;
        /// <summary>The received dates that can be chosen.</summary>
        [NotMapped]
        public ObservableCollection<ReceivedDate> ReceivedDates
        {
            get => this._receivedDates;
            set => this.SetValue(ref this._receivedDates, value);
        }

        private ReceivedDate _receivedDateData;
        /// <summary>The chosen received date.</summary>
        [NotMapped]
        public ReceivedDate ReceivedDateData
        {
            get => this._receivedDateData;
            set => this.SetValue(ref this._receivedDateData, value);
        }

        private bool _isQualificationLevelVisible;
        /// <summary>Whether the level can be chosen.</summary>
        [NotMapped]
        public bool IsQualificationLevelVisible
        {
            get => this._isQualificationLevelVisible;
            set => this.SetValue(ref this._isQualificationLevelVisible, value);
        }

        private bool _isEditingEnabled;
        /// <summary>Whether the grade can be edited.</summary>
        [NotMapped]
        public bool IsEditingEnabled
        {
            get => this._isEditingEnabled;
            set => this.SetValue(ref this._isEditingEnabled, value);
        }

        /// <summary>Whether the grade repeats another.</summary>
        [NotMapped]
        public bool IsDuplicated { get; set; }

        /// <summary>Whether the type is valid. A stored grade counts valid until GradeResultViewModel checks it, as do the five below.</summary>
        [NotMapped]
        public bool IsTypeValid { get; set; } = true;

        /// <summary>Whether the subject is valid.</summary>
        [NotMapped]
        public bool IsTitleValid { get; set; } = true;

        /// <summary>Whether the grade is valid.</summary>
        [NotMapped]
        public bool IsGradeValid { get; set; } = true;

        /// <summary>Whether the status is valid.</summary>
        [NotMapped]
        public bool IsStatusValid { get; set; } = true;

        /// <summary>Whether the level is valid.</summary>
        [NotMapped]
        public bool IsQualificationLevelValid { get; set; } = true;

        /// <summary>Whether the received date is valid.</summary>
        [NotMapped]
        public bool IsReceivedDateValid { get; set; } = true;
    }
}
