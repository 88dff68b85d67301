/*
 * Maps one page of specific requirements from the live-sync JSON. Each requirement carries only an
 * id, a name and a category.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveSpecificRequirements
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveSpecificRequirement> UpdatedSpecificRequirements { get; set; }
    }

    public class LiveSpecificRequirement
    {
        [JsonProperty("id")]
        public string AdmissionsPlusSpecificRequirementId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Kept as free text, with no mapping to a fixed set of categories.
        /// </summary>
        [JsonProperty("category")]
        public string Category { get; set; }
    }
}
