namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A grade and the points it converts to.
    /// </summary>
    public class ConversionGrade : BaseEntity
    {
        /// <summary>The grade, or a range such as "9-8".</summary>
        public string OriginGrade { get; set; }

        /// <summary>The points of the (first) grade.</summary>
        public double? ConvertedGradeFirst { get; set; }

        /// <summary>The points of the second grade of a range.</summary>
        public double? ConvertedGradeSecond { get; set; }
    }
}
