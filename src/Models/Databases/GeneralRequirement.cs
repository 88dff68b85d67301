using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// An entry requirement of a course or form: Number grades at Grade in Types.
    /// </summary>
    public class GeneralRequirement : BaseEntity
    {
        /// <summary>The A+ id of the form.</summary>
        public string AdmissionsPlusApplicationFormId { get; set; }

        /// <summary>The A+ id of the course.</summary>
        public string AdmissionsPlusCourseId { get; set; }

        /// <summary>The level.</summary>
        public string Level { get; set; }

        /// <summary>How grades are counted, such as "All Grades".</summary>
        public string Criteria { get; set; }

        /// <summary>The group; requirements of one group must all be met.</summary>
        public int? GroupKey { get; set; }

        /// <summary>The number of grades.</summary>
        public int? Number { get; set; }

        /// <summary>The grade's points.</summary>
        public double? NewGrade { get; set; }

        /// <summary>The grade.</summary>
        public string Grade { get; set; }

        private List<string> _types = new List<string>();
        /// <summary>The qualification types counted.</summary>
        [NotMapped]
        public List<string> Types
        {
            get => this._types;
            set => this._types = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of Types.</summary>
        public string TypesData
        {
            get => JsonConvert.SerializeObject(this._types);
            set => this._types = ToList(value);
        }
    }
}
