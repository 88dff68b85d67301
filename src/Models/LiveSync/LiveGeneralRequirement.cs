/*
 * Maps one page of general entry requirements from the live-sync JSON. Each requirement has a
 * level, a criteria text, a grouping key, a count and a grade held in two forms. It may also list
 * kinds and a course id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveGeneralRequirements
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveGeneralRequirement> UpdatedGeneralRequirements { get; set; }
    }

    /// <summary>
    /// Belongs to an application form and optionally to a course through AdmissionsPlusCourseId.
    /// </summary>
    public class LiveGeneralRequirement
    {
        [JsonProperty("id")]
        public string AdmissionsPlusGeneralRequirementId { get; set; }

        [JsonProperty("application_form_id")]
        public string AdmissionsPlusApplicationFormId { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }

        [JsonProperty("criteria")]
        public string Criteria { get; set; }

        /// <summary>
        /// int?, so a requirement with no group key can be told apart from one in group zero.
        /// </summary>
        [JsonProperty("group_key")]
        public int? GroupKey { get; set; }

        [JsonProperty("number")]
        public int? Number { get; set; }

        /// <summary>
        /// The grade is held twice: "new_grade" as a double? and "grade" as text. Either one can be
        /// missing on its own.
        /// </summary>
        [JsonProperty("new_grade")]
        public double? NewGrade { get; set; }

        [JsonProperty("grade")]
        public string Grade { get; set; }

        /// <summary>
        /// Filled from the JSON key "kind", which is an array of strings even though the key is
        /// singular.
        /// </summary>
        [JsonProperty("kind")]
        public List<string> Types { get; set; }

        [JsonProperty("course_id")]
        public string AdmissionsPlusCourseId { get; set; }
    }
}
