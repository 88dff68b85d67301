using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A prerequisite of a course: it needs every course in DependentCourseIds.
    /// </summary>
    public class DependentCourse : BaseEntity
    {
        /// <summary>The A+ id of the course.</summary>
        public string AdmissionsPlusCourseId { get; set; }

        private List<string> _dependentCourseIds = new List<string>();
        /// <summary>The A+ ids of the courses it needs.</summary>
        [NotMapped]
        public List<string> DependentCourseIds
        {
            get => this._dependentCourseIds;
            set => this._dependentCourseIds = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of DependentCourseIds.</summary>
        public string DependentCourseIdsData
        {
            get => JsonConvert.SerializeObject(this._dependentCourseIds);
            set => this._dependentCourseIds = ToList(value);
        }
    }
}
