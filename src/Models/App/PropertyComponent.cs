using AdmissionsPlus.Models.Databases;
using Common.Helpers;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// Class PropertyComponent.
    /// <para>
    /// Contains necessary properties and fields to make the layout components
    /// according to type, options and custom settings of the property.
    /// </para>
    /// </summary>
    public class PropertyComponent : Common.Models.BaseModel
    {
        /// <summary>
        /// Gets or sets the property.
        /// </summary>
        /// <value>
        /// The property.
        /// </value>
        public Property Property { get; set; }

        /// <summary>
        /// Gets or sets the section property.
        /// </summary>
        /// <value>
        /// The section property.
        /// </value>
        public SectionProperty SectionProperty { get; set; }

        /// <summary>
        /// Gets or sets the student property.
        /// </summary>
        /// <value>
        /// The student property.
        /// </value>
        public StudentProperty StudentProperty { get; set; }

        /// <summary>
        /// Gets or sets the property options.
        /// </summary>
        /// <value>
        /// The property options.
        /// </value>
        public List<PropertyOption> PropertyOptions { get; set; }

        /// <summary>
        /// Gets or sets the property files.
        /// </summary>
        /// <value>
        /// The property files.
        /// </value>
        public List<PropertyFile> PropertyFiles { get; set; }

        /// <summary>
        /// Gets or sets the related student properties.
        /// </summary>
        /// <value>
        /// The related student properties.
        /// </value>
        public List<StudentProperty> RelatedStudentProperties { get; set; }
        
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public int Position { get; set; }
    }
}
