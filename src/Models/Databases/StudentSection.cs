namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// Whether a student's section is confirmed.
    /// </summary>
    public class StudentSection : BaseEntity
    {
        /// <summary>The section's code.</summary>
        public string Code { get; set; }

        /// <summary>Whether the section is confirmed.</summary>
        public bool IsConfirmed { get; set; }

        /// <summary>The student's A+ id.</summary>
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>The student's AppId.</summary>
        public string StudentId { get; set; }

        /// <summary>The A+ id of the section.</summary>
        public string AdmissionsPlusSectionId { get; set; }

        /// <summary>The section's name.</summary>
        public string SectionName { get; set; }
    }
}
