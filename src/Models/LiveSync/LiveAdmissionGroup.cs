using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed admission groups.
    /// </summary>
    public class LiveAdmissionGroups
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveAdmissionGroup> UpdatedAdmissionGroups { get; set; }
    }

    /// <summary>
    /// An admission group; its Name is written into the group notes of its students.
    /// </summary>
    public class LiveAdmissionGroup
    {
        [JsonProperty("id")]
        public string AdmissionsPlusAdmissionGroupId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
