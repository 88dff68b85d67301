namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A field placed in a section, with the section's settings for it.
    /// </summary>
    public class SectionProperty : BaseEntity
    {
        /// <summary>The A+ id of the section.</summary>
        public string AdmissionsPlusSectionId { get; set; }

        /// <summary>The A+ id of the field.</summary>
        public string AdmissionsPlusPropertyId { get; set; }

        /// <summary>The field's name.</summary>
        public string Name { get; set; }

        /// <summary>The name shown instead of Name when set.</summary>
        public string CustomName { get; set; }

        /// <summary>The record the field belongs to.</summary>
        public string Model { get; set; }

        /// <summary>The note.</summary>
        public string Note { get; set; }

        /// <summary>The description.</summary>
        public string Description { get; set; }

        /// <summary>The text content.</summary>
        public string TextContent { get; set; }

        /// <summary>Whether the field is read-only.</summary>
        public bool IsReadOnly { get; set; }

        /// <summary>The word limit.</summary>
        public int? WordLimit { get; set; }

        /// <summary>Whether the word limit applies.</summary>
        public bool IsWordLimitEnabled { get; set; }

        /// <summary>Whether the field is shown on the profile.</summary>
        public bool IsVisibleOnProfile { get; set; }

        /// <summary>Whether the character limit applies.</summary>
        public bool IsCharacterLimitEnabled { get; set; }

        /// <summary>The field's place in the section.</summary>
        public int? Position { get; set; }

        /// <summary>The field's code.</summary>
        public string Code { get; set; }
    }
}
