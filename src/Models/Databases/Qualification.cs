using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A qualification with its grades, offered when grades are entered.
    /// </summary>
    public class Qualification : BaseEntity
    {
        /// <summary>The subject.</summary>
        public string Title { get; set; }

        /// <summary>The type, such as "GCSE".</summary>
        public string Type { get; set; }

        /// <summary>The level.</summary>
        public string Level { get; set; }

        /// <summary>The number of awards.</summary>
        public int? AwardCount { get; set; }

        /// <summary>The grade.</summary>
        public string Grade { get; set; }

        private List<string> _gradeOptions = new List<string>();
        /// <summary>The grades that can be chosen.</summary>
        [NotMapped]
        public List<string> GradeOptions
        {
            get => this._gradeOptions;
            set => this._gradeOptions = value ?? new List<string>();
        }

        /// <summary>The stored JSON text of GradeOptions.</summary>
        public string GradeOptionsData
        {
            get => JsonConvert.SerializeObject(this._gradeOptions);
            set => this._gradeOptions = ToList(value);
        }

        /// <summary>Whether the qualification is in use.</summary>
        public bool? IsInUsed { get; set; }

        /// <summary>The qualification level.</summary>
        public string QualificationLevel { get; set; }

        /// <summary>The qualification title.</summary>
        public string QualificationTitle { get; set; }
    }
}
