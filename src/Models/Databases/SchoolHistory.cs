using System;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A school a student attends or attended.
    /// </summary>
    public class SchoolHistory : BaseEntity
    {
        /// <summary>The student's A+ id.</summary>
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>The student's AppId.</summary>
        public string StudentId { get; set; }

        /// <summary>When the student started.</summary>
        public DateTime? StartDate { get; set; }

        /// <summary>When the student left.</summary>
        public DateTime? EndDate { get; set; }

        /// <summary>Whether this is the current school.</summary>
        public bool? IsCurrent { get; set; }

        /// <summary>The school's name.</summary>
        public string Name { get; set; }

        /// <summary>Why the student left.</summary>
        public string ReasonForLeaving { get; set; }

        /// <summary>The establishment number.</summary>
        public string EstablishmentNumber { get; set; }

        /// <summary>The unique reference number.</summary>
        public string Urn { get; set; }

        /// <summary>The local authority code.</summary>
        public string LaCode { get; set; }

        /// <summary>The local authority name.</summary>
        public string LaName { get; set; }

        /// <summary>The postcode.</summary>
        public string Postcode { get; set; }

        /// <summary>Whether the school is outside the UK.</summary>
        public bool? SchoolOutsideUk { get; set; }

        /// <summary>The city.</summary>
        public string City { get; set; }

        /// <summary>The school's name when not in the list.</summary>
        public string OtherSchoolName { get; set; }

        /// <summary>Whether the school is not in the list.</summary>
        public bool? SchoolNameNotInList { get; set; }

        /// <summary>When the record was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the record last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// The row's text in the profile: the school's name, or the typed name of a school not in the list, and its dates.
        /// </summary>
        public override string ToString()
        {
            var name = SchoolNameNotInList == true || string.IsNullOrWhiteSpace(Name) ? OtherSchoolName : Name;
            var end = EndDate.HasValue ? EndDate.Value.ToString("dd-MM-yyyy") : IsCurrent == true ? "now" : string.Empty;
            return $"{name} ({StartDate:dd-MM-yyyy} to {end})";
        }
    }
}
