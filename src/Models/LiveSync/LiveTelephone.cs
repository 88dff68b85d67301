using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed telephone numbers.
    /// </summary>
    public class LiveTelephones
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveTelephone> UpdatedTelephones { get; set; }
    }

    /// <summary>
    /// A student's telephone number.
    /// </summary>
    public class LiveTelephone
    {
        /// <summary>
        /// The live-sync server's id of this record.
        /// </summary>
        [JsonProperty("id")]
        public string LiveSyncTelephoneId { get; set; }

        /// <summary>
        /// The live-sync id of the student.
        /// </summary>
        [JsonProperty("student_id")]
        public string LiveSyncStudentId { get; set; }

        /// <summary>
        /// The Admissions+ id of this record.
        /// </summary>
        [JsonProperty("aplus_id")]
        public string AdmissionsPlusTelephoneId { get; set; }

        /// <summary>
        /// The Admissions+ id of the student ("user_id", as in LiveStudentReference).
        /// </summary>
        [JsonProperty("user_id")]
        public string AdmissionsPlusStudentId { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("primary")]
        public bool? IsPrimary { get; set; }

        [JsonProperty("main")]
        public bool? IsMain { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
