/*
 * Maps one page of stored answers from the live-sync JSON. Each record holds a property id, the id
 * and type of the record it belongs to, and the answer as text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveStudentProperties
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveStudentProperty> UpdatedStudentProperties { get; set; }
    }

    public class LiveStudentProperty
    {
        [JsonProperty("id")]
        public string AdmissionsPlusStudentPropertyId { get; set; }

        [JsonProperty("property_id")]
        public string AdmissionsPlusPropertyId { get; set; }

        /// <summary>
        /// The owner id and the type string in Model are read together, since the id alone does not
        /// say which kind of record it points to.
        /// </summary>
        [JsonProperty("atcontainer_id")]
        public string AdmissionsPlusModelId { get; set; }

        [JsonProperty("atcontainer_type")]
        public string Model { get; set; }

        /// <summary>
        /// The answer is always kept as a string, whatever the property's answer type.
        /// </summary>
        [JsonProperty("attr_value")]
        public string Value { get; set; }
    }
}
