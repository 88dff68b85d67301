using AdmissionsPlus.Helpers;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A teaching class of a course.
    /// </summary>
    public class Class : BaseEntity
    {
        /// <summary>The A+ id of the course.</summary>
        public string AdmissionsPlusCourseId { get; set; }

        /// <summary>The class name.</summary>
        public string Name { get; set; }

        /// <summary>The class code.</summary>
        public string Code { get; set; }

        /// <summary>The most students a teacher takes.</summary>
        public int? MaximumEnrollmentsPerTeacher { get; set; }

        /// <summary>The most applicants.</summary>
        public int? MaximumApplicantsPerClass { get; set; }

        /// <summary>The fewest students.</summary>
        public int? MinimumStudentsForClass { get; set; }

        /// <summary>The colour code.</summary>
        public string ColorCode { get; set; }

        private bool _isSelected;
        /// <summary>Whether the class is chosen.</summary>
        [NotMapped]
        public bool IsSelected
        {
            get => this._isSelected;
            set => this.SetValue(ref this._isSelected, value);
        }

        private bool _isInvalid;
        /// <summary>Whether the class can't be chosen.</summary>
        [NotMapped]
        public bool IsInvalid
        {
            get => this._isInvalid;
            set => this.SetValue(ref this._isInvalid, value);
        }

        /// <summary>The A+ id of the course.</summary>
        [NotMapped]
        public string CourseAdmissionsPlusId => this.AdmissionsPlusCourseId;

        /// <summary>The A+ id of the block the class is shown in.</summary>
        [NotMapped]
        public string AdmissionsPlusBlockId { get; set; }

        private string _classCapacity;
        /// <summary>The capacity text.</summary>
        [NotMapped]
        public string ClassCapacity
        {
            get => this._classCapacity;
            set => this.SetValue(ref this._classCapacity, value);
        }

        private Enums.ClassCapacityStatus _classCapacityStatus;
        /// <summary>How full the class is.</summary>
        [NotMapped]
        public Enums.ClassCapacityStatus ClassCapacityStatus
        {
            get => this._classCapacityStatus;
            set => this.SetValue(ref this._classCapacityStatus, value);
        }

        /// <summary>The number of enrolled students.</summary>
        [NotMapped]
        public int NumberOfEnrolledStudents { get; set; }
    }
}
