using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A form field definition.
    /// </summary>
    public class Property : BaseEntity
    {
        /// <summary>The field's code.</summary>
        public string Code { get; set; }

        /// <summary>The field's name.</summary>
        public string Name { get; set; }

        /// <summary>The answer type, such as "text" or "one_choice".</summary>
        public string Type { get; set; }

        /// <summary>The note.</summary>
        public string Note { get; set; }

        /// <summary>The description.</summary>
        public string Description { get; set; }

        /// <summary>The text format.</summary>
        public string TextFormat { get; set; }

        /// <summary>The value shown when there is none.</summary>
        public string DefaultValue { get; set; }

        /// <summary>The word limit.</summary>
        public int? WordLimit { get; set; }

        /// <summary>Whether the word limit applies.</summary>
        public string IsWordLimitEnabled { get; set; }

        /// <summary>The open description.</summary>
        public string OpenDescription { get; set; }

        /// <summary>The character limit.</summary>
        public int CharactersLimit { get; set; }

        /// <summary>Whether the field's value is selectable.</summary>
        [NotMapped]
        public bool IsSelectable { get; set; }
    }
}
