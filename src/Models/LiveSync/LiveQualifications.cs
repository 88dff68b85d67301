/*
 * Wraps one page of qualification results; the counters and data list are stored as sent, with no
 * check that they agree.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveQualifications
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }


        [JsonProperty("total_page")]
        public int TotalPages { get; set; }


        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }


        [JsonProperty("data")]
        public List<LiveQualification> UpdatedQualifications { get; set; }
    }
}
