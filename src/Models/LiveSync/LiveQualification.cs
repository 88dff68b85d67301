/*
 * Maps one qualification JSON object onto properties through the key in each JsonProperty
 * attribute, so renaming a C# property keeps the binding but editing a key string breaks it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveQualification
    {
        [JsonProperty("id")]
        public string AdmissionsPlusQualificationId { get; set; }


        [JsonProperty("title")]
        public string Title { get; set; }


        /// <summary>
        /// The JSON key here is category, not type; the attribute string, not the property name,
        /// decides which value lands in Type.
        /// </summary>
        [JsonProperty("category")]
        public string Type { get; set; }


        [JsonProperty("level")]
        public string Level { get; set; }


        /// <summary>
        /// Nullable, so an absent or null award_count stays null rather than becoming 0.
        /// </summary>
        [JsonProperty("award_count")]
        public int? AwardCount { get; set; }


        [JsonProperty("grade")]
        public string Grade { get; set; }


        [JsonProperty("grade_options")]
        public List<string> GradeOptions { get; set; }


        [JsonProperty("in_use")]
        public bool? IsInUsed { get; set; }


        [JsonProperty("qualification_level")]
        public string QualificationLevel { get; set; }


        [JsonProperty("qualification_title")]
        public string QualificationTitle { get; set; }

    }
}
