namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A step of an application form (a tab of the student profile).
    /// </summary>
    public class Step : BaseEntity
    {
        /// <summary>The A+ id of the form.</summary>
        public string AdmissionsPlusApplicationFormId { get; set; }

        /// <summary>The step's name.</summary>
        public string Name { get; set; }

        /// <summary>The description.</summary>
        public string Description { get; set; }

        /// <summary>The step's place in the form.</summary>
        public int Position { get; set; }

        /// <summary>The step's code, such as "education".</summary>
        public string Code { get; set; }

        /// <summary>Whether the step is shown.</summary>
        public bool IsVisible { get; set; }
    }
}
