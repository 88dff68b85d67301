using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A named entry requirement, met through any one of its groups.
    /// </summary>
    public class SpecificRequirement : BaseEntity
    {
        /// <summary>The name.</summary>
        public string Name { get; set; }

        /// <summary>The category.</summary>
        public string Category { get; set; }

        /// <summary>The requirement's groups.</summary>
        [NotMapped]
        public List<SpecificRequirementGroup> SpecificRequirementGroups { get; set; }
    }
}
