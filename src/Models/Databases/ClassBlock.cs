namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A class placed in a block.
    /// </summary>
    public class ClassBlock : BaseEntity
    {
        /// <summary>The A+ id of the block.</summary>
        public string AdmissionsPlusBlockId { get; set; }

        /// <summary>The A+ id of the class.</summary>
        public string AdmissionsPlusClassId { get; set; }
    }
}
