namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// An answer option of a choice field.
    /// </summary>
    public class PropertyOption : BaseEntity
    {
        /// <summary>The A+ id of the field.</summary>
        public string AdmissionsPlusPropertyId { get; set; }

        /// <summary>The text shown.</summary>
        public string Label { get; set; }

        /// <summary>The value stored.</summary>
        public string Value { get; set; }

        /// <summary>The description.</summary>
        public string Description { get; set; }

        /// <summary>The option's place in the list.</summary>
        public int? Position { get; set; }

        /// <summary>Whether the option is offered.</summary>
        public bool IsActive { get; set; }
    }
}
