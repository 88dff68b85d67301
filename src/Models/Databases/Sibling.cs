using System;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A brother or sister of a student.
    /// </summary>
    public class Sibling : BaseEntity
    {
        /// <summary>The student's A+ id.</summary>
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>The sibling's name.</summary>
        public string FullName { get; set; }

        /// <summary>The year group.</summary>
        public string YearGroup { get; set; }

        /// <summary>The form group.</summary>
        public string FormGroup { get; set; }

        /// <summary>Whether the sibling is a former student.</summary>
        public bool? IsFormerStudent { get; set; }

        /// <summary>When the sibling started.</summary>
        public DateTime? StartDate { get; set; }

        /// <summary>When the sibling left.</summary>
        public DateTime? EndDate { get; set; }

        /// <summary>The relationship.</summary>
        public string Relationship { get; set; }
    }
}
