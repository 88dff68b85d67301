using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// One way to meet a specific requirement: all of its grades.
    /// </summary>
    public class SpecificRequirementGroup : BaseEntity
    {
        /// <summary>The A+ id of the requirement.</summary>
        public string AdmissionsPlusSpecificRequirementId { get; set; }

        /// <summary>The grades the group asks for.</summary>
        [NotMapped]
        public List<GradeResult> GradeResults { get; set; }
    }
}
