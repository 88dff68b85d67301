namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A specific requirement of a course.
    /// </summary>
    public class CourseSpecificRequirement : BaseEntity
    {
        /// <summary>The A+ id of the course.</summary>
        public string AdmissionsPlusCourseId { get; set; }

        /// <summary>The A+ id of the requirement.</summary>
        public string AdmissionsPlusSpecificRequirementId { get; set; }
    }
}
