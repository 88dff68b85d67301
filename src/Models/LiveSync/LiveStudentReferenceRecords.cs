/*
 * Wraps one page of reference-form results; the plain int counters become 0 if their keys are
 * absent, and the data list becomes null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveStudentReferenceRecords
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }


        [JsonProperty("total_page")]
        public int TotalPages { get; set; }


        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }


        [JsonProperty("data")]
        public List<LiveStudentReferenceRecord> UpdatedStudentReferenceRecords { get; set; }
    }
}
