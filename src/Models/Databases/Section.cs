using AdmissionsPlus.Models.App;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A section of a step, holding form fields.
    /// </summary>
    public class Section : BaseEntity
    {
        /// <summary>The A+ id of the step.</summary>
        public string AdmissionsPlusStepId { get; set; }

        /// <summary>The section's name.</summary>
        public string Name { get; set; }

        /// <summary>The instructions.</summary>
        public string Instructions { get; set; }

        /// <summary>The name shown instead of Name when set.</summary>
        public string CustomName { get; set; }

        /// <summary>The record the section edits, such as "Student" or "Guardian".</summary>
        public string Model { get; set; }

        /// <summary>The description.</summary>
        public string Description { get; set; }

        /// <summary>The section's place in the step.</summary>
        public int? Position { get; set; }

        /// <summary>The section's code, such as "grades".</summary>
        public string Code { get; set; }

        /// <summary>Whether the confirm box is shown.</summary>
        public bool? IsConfirmVisible { get; set; }

        /// <summary>The section's fields with their values.</summary>
        [NotMapped]
        public List<PropertyComponent> PropertyComponents { get; set; }

        /// <summary>The number shown before the name.</summary>
        [NotMapped]
        public int Sequence { get; set; }
    }
}
