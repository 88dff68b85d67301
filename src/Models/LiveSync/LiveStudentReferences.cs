/*
 * Wraps one page of student reference results, keeping the paging counters as plain ints and
 * binding the data array to a LiveStudentReference list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveStudentReferences
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }


        [JsonProperty("total_page")]
        public int TotalPages { get; set; }


        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }


        [JsonProperty("data")]
        public List<LiveStudentReference> UpdatedStudentReferences { get; set; }
    }
}
