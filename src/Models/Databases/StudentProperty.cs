using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// One form value of a student. The untyped Value is persisted as text through ValueData.
    /// </summary>
    public class StudentProperty : BaseEntity
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string Code { get; set; }

        private object _value;
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [NotMapped]
        public object Value
        {
            get => this._value;
            set => this._value = value;
        }

        /// <summary>
        /// Gets or sets the value data.
        /// </summary>
        /// <value>
        /// The value data.
        /// </value>
        public string ValueData
        {
            // Stored as ToString of the value, with null becoming an empty string. The type is not
            // kept: after a reload, Value is always a string.
            get => (this._value ?? string.Empty).ToString();
            // Loading a null column yields an empty string, never null.
            set => this._value = value ?? string.Empty;
        }

        /// <summary>
        /// Gets or sets the admissions plus model identifier.
        /// </summary>
        /// <value>
        /// The admissions plus model identifier.
        /// </value>
        public string AdmissionsPlusModelId { get; set; }

        /// <summary>
        /// Gets or sets the admissions plus property identifier.
        /// </summary>
        /// <value>
        /// The admissions plus property identifier.
        /// </value>
        public string AdmissionsPlusPropertyId { get; set; }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        public string Model { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is from student details.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is from student details; otherwise, <c>false</c>.
        /// </value>
        public bool IsFromStudentDetails { get; set; } = false;

        /// <summary>
        /// Runtime-only marker; it is not saved with the row.
        /// </summary>
        [NotMapped]
        public bool IsUpdated { get; set; }

        /// <summary>
        /// The field this value answers; runtime only.
        /// </summary>
        [NotMapped]
        public Property Property { get; set; }
    }
}
