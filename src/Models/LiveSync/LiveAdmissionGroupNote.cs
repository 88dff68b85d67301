using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed admission group notes.
    /// </summary>
    public class LiveAdmissionGroupNotes
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveAdmissionGroupNote> UpdatedAdmissionGroupNotes { get; set; }
    }

    /// <summary>
    /// A student's membership of an admission group. Name is not sent; the sync fills it from the group.
    /// </summary>
    public class LiveAdmissionGroupNote
    {
        [JsonProperty("admission_group_id")]
        public string AdmissionsPlusAdmissionGroupId { get; set; }

        /// <summary>
        /// The Admissions+ id of the student ("user_id", as in LiveStudentReference).
        /// </summary>
        [JsonProperty("user_id")]
        public string AdmissionsPlusStudentId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
