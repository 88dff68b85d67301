/*
 * Maps one page of specific-requirement group links from the live-sync JSON. Each record pairs its
 * own group id with a specific requirement id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveSpecificRequirementGroups
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveSpecificRequirementGroup> UpdatedSpecificRequirementGroups { get; set; }
    }

    public class LiveSpecificRequirementGroup
    {
        [JsonProperty("id")]
        public string AdmissionsPlusSpecificRequirementGroupId { get; set; }

        /// <summary>
        /// Holds the same kind of id as
        /// LiveSpecificRequirement.AdmissionsPlusSpecificRequirementId, which is how a group link
        /// finds its requirement.
        /// </summary>
        [JsonProperty("specific_requirement_id")]
        public string AdmissionsPlusSpecificRequirementId { get; set; }
    }
}
