using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A course offered by an application form.
    /// </summary>
    public class Course : BaseEntity
    {
        /// <summary>The A+ id of the form.</summary>
        public string AdmissionsPlusApplicationFormId { get; set; }

        /// <summary>The colour code.</summary>
        public string ColorCode { get; set; }

        /// <summary>The course name.</summary>
        public string Title { get; set; }

        /// <summary>The learning hours.</summary>
        public int? LearningHours { get; set; }

        /// <summary>Whether the course is compulsory.</summary>
        public bool? IsCompulsory { get; set; }

        /// <summary>Whether an entry test is required.</summary>
        public bool? IsEntryTestRequired { get; set; }

        /// <summary>The minimum average point score.</summary>
        public double? MinimumApsRequirement { get; set; }

        /// <summary>The minimum total point score.</summary>
        public double? MinimumTotalPointScoreRequirement { get; set; }

        private List<string> _rejectCourseIds = new List<string>();
        /// <summary>The A+ ids of the courses that can't be taken with this one.</summary>
        [NotMapped]
        public List<string> RejectCourseIds
        {
            get => this._rejectCourseIds;
            set => this._rejectCourseIds = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of RejectCourseIds.</summary>
        public string RejectCourseIdsData
        {
            get => JsonConvert.SerializeObject(this._rejectCourseIds);
            set => this._rejectCourseIds = ToList(value);
        }

        /// <summary>When the course was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the course last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }

        private ObservableCollection<Block> _blocks;
        /// <summary>The blocks the course's classes are in.</summary>
        [NotMapped]
        public ObservableCollection<Block> Blocks
        {
            get => this._blocks;
            set => this.SetValue(ref this._blocks, value);
        }

        /// <summary>The width of a block in the timetable.</summary>
        [NotMapped]
        public double BlockWidth { get; set; }

        private double _courseWidth;
        /// <summary>The width of the course in the timetable.</summary>
        [NotMapped]
        public double CourseWidth
        {
            get => this._courseWidth;
            set => this.SetValue(ref this._courseWidth, value);
        }

        /// <summary>The course's entry requirements.</summary>
        [NotMapped]
        public List<GeneralRequirement> CourseGeneralRequirements { get; set; }

        /// <summary>The prerequisite courses; each inner list is one alternative.</summary>
        [NotMapped]
        public List<List<string>> DependentCourseListIds { get; set; }

        /// <summary>The course's specific requirements.</summary>
        [NotMapped]
        public List<SpecificRequirement> SpecificRequirements { get; set; }

        /// <summary>Whether the student meets the course's requirements.</summary>
        [NotMapped]
        public bool IsQualified { get; set; }

        /// <summary>The requirements the student does not meet.</summary>
        [NotMapped]
        public List<string> QualifiedErrors { get; set; }

        /// <summary>Whether the course is on the offer list.</summary>
        [NotMapped]
        public bool IsAddedToOfferList { get; set; }

        private bool _isAddedToWaitingList;
        /// <summary>Whether the course is on the waiting list.</summary>
        [NotMapped]
        public bool IsAddedToWaitingList
        {
            get => this._isAddedToWaitingList;
            set => this.SetValue(ref this._isAddedToWaitingList, value);
        }

        /// <summary>Whether a class of the course is selected.</summary>
        [NotMapped]
        public bool IsClassSelected { get; set; }

        /// <summary>Whether the course is confirmed.</summary>
        [NotMapped]
        public bool IsConfirmed { get; set; }

        private bool _isHidden;
        /// <summary>Whether the course is filtered out.</summary>
        [NotMapped]
        public bool IsHidden
        {
            get => this._isHidden;
            set => this.SetValue(ref this._isHidden, value);
        }

        /// <summary>The number of interested students.</summary>
        [NotMapped]
        public int NumberOfInterestedStudents { get; set; }

        /// <summary>The number of enrolled students.</summary>
        [NotMapped]
        public int NumberOfEnrolledStudents { get; set; }

        /// <summary>The number of students on the waiting list.</summary>
        [NotMapped]
        public int NumberOfWaitingListStudents { get; set; }

        /// <summary>The number of students offered the course.</summary>
        [NotMapped]
        public int NumberOfOfferedStudents { get; set; }

        /// <summary>The name the courses are sorted by.</summary>
        [NotMapped]
        public string DisplayName { get; set; }

        /// <summary>Whether rejected offers of the course are hidden.</summary>
        [NotMapped]
        public bool? IfHideRejected { get; set; }
    }
}
