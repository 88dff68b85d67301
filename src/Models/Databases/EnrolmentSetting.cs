using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// The enrolment rules of an application form.
    /// </summary>
    public class EnrolmentSetting : BaseEntity
    {
        /// <summary>The setting's id on the live-sync server.</summary>
        public string LiveSyncEnrolmentSettingId { get; set; }

        /// <summary>The A+ id of the form.</summary>
        public string AdmissionsPlusApplicationFormId { get; set; }

        /// <summary>Whether entry requirements restrict internal students.</summary>
        public bool? InternalRestrictApplyByEntryRequirementByTeacher { get; set; }

        /// <summary>Whether entry requirements restrict external students.</summary>
        public bool? ExternalRestrictApplyByEntryRequirementByTeacher { get; set; }

        /// <summary>Whether clashing subjects are prevented.</summary>
        public bool? IsSubjectClashPrevented { get; set; }

        /// <summary>Whether enrolments per subject are capped.</summary>
        public bool? CapOnApplicantsToEnrolPerSubject { get; set; }

        /// <summary>The message shown for reserve courses.</summary>
        public string ReserveCoursePopupMessage { get; set; }

        /// <summary>The most learning hours.</summary>
        public int? MaximumLearningHours { get; set; }

        /// <summary>The fewest learning hours.</summary>
        public int? MinimumLearningHours { get; set; }

        /// <summary>The most courses.</summary>
        public int? MaximumRequiredCourses { get; set; }

        /// <summary>The fewest courses.</summary>
        public int? MinimumRequiredCourses { get; set; }

        /// <summary>Whether a form group must be chosen.</summary>
        public bool IsFormGroupRequired { get; set; }

        private List<string> _minimumSelectionCourseIds = new List<string>();
        /// <summary>The courses counted for the minimum selection.</summary>
        [NotMapped]
        public List<string> MinimumSelectionCourseIds
        {
            get => this._minimumSelectionCourseIds;
            set => this._minimumSelectionCourseIds = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of MinimumSelectionCourseIds.</summary>
        public string MinimumSelectionCourseIdsData
        {
            get => JsonConvert.SerializeObject(this._minimumSelectionCourseIds);
            set => this._minimumSelectionCourseIds = ToList(value);
        }

        private List<string> _calculatedApsCategories = new List<string>();
        /// <summary>The qualification types counted in the point score.</summary>
        [NotMapped]
        public List<string> CalculatedApsCategories
        {
            get => this._calculatedApsCategories;
            set => this._calculatedApsCategories = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of CalculatedApsCategories.</summary>
        public string CalculatedApsCategoriesData
        {
            get => JsonConvert.SerializeObject(this._calculatedApsCategories);
            set => this._calculatedApsCategories = ToList(value);
        }

        /// <summary>Whether the cap per subject is on.</summary>
        public bool IsEnableCapOnApplicantsPerSubject { get; set; }

        /// <summary>Whether the point score counts every grade.</summary>
        public bool? CalculateApsBasedOnAllGrade { get; set; }

        /// <summary>The number of grades counted.</summary>
        public int? NumberOfCalculatedGrades { get; set; }

        /// <summary>Whether the referee's grades replace the student's.</summary>
        public bool? OverwriteStudentGradesWithTheRefereesGrades { get; set; }

        /// <summary>Whether offer lists are on.</summary>
        public bool? IsEnabledOfferListing { get; set; }

        /// <summary>The minimum average point score.</summary>
        public double? MinimumAverageApsScoreRequired { get; set; }

        /// <summary>The minimum total point score.</summary>
        public double? MinimumTotalApsScoreRequired { get; set; }

        /// <summary>Whether reserve lists are on.</summary>
        public bool? IsEnabledReserveList { get; set; }

        /// <summary>The most reserve courses.</summary>
        public int? MaximumRequiredReserveCourses { get; set; }

        /// <summary>The fewest reserve courses.</summary>
        public int? MinimumRequiredReserveCourses { get; set; }

        /// <summary>The number of courses required.</summary>
        public int? RequiredNumberOfCourses { get; set; }

        /// <summary>Whether reserve and main courses may not clash for internal students.</summary>
        public bool? InternalPreventClashingOfReserveAndMainCourses { get; set; }

        /// <summary>Whether reserve and main courses may not clash for external students.</summary>
        public bool? ExternalPreventClashingOfReserveAndMainCourses { get; set; }

        /// <summary>When the enrolment embargo starts.</summary>
        public DateTime? EmbargoStartTime { get; set; }

        /// <summary>When the enrolment embargo ends.</summary>
        public DateTime? EmbargoEndTime { get; set; }

        private List<string> _flaggedSpecificRequirementIds = new List<string>();
        /// <summary>The A+ ids of the flagged specific requirements.</summary>
        [NotMapped]
        public List<string> FlaggedSpecificRequirementIds
        {
            get => this._flaggedSpecificRequirementIds;
            set => this._flaggedSpecificRequirementIds = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of FlaggedSpecificRequirementIds.</summary>
        public string FlaggedSpecificRequirementIdsData
        {
            get => JsonConvert.SerializeObject(this._flaggedSpecificRequirementIds);
            set => this._flaggedSpecificRequirementIds = ToList(value);
        }

        /// <summary>The staff the embargo applies to, such as "All staff users".</summary>
        public string EmbargoStaffType { get; set; }

        private List<string> _embargoStaffIds = new List<string>();
        /// <summary>The A+ ids of the staff the embargo applies to.</summary>
        [NotMapped]
        public List<string> EmbargoStaffIds
        {
            get => this._embargoStaffIds;
            set => this._embargoStaffIds = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of EmbargoStaffIds.</summary>
        public string EmbargoStaffIdsData
        {
            get => JsonConvert.SerializeObject(this._embargoStaffIds);
            set => this._embargoStaffIds = ToList(value);
        }

        /// <summary>When the setting was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the setting last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>The grades the form requires.</summary>
        [NotMapped]
        public List<GradeResult> RequiredQualifications { get; set; }
    }
}
