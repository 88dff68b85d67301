using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed student details, with the same paging fields as the other lists.
    /// </summary>
    public class LiveStudentDetails
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveStudentDetail> UpdatedStudentDetails { get; set; }
    }
}
