using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed admission offers.
    /// </summary>
    public class LiveAdmissionOffers
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveAdmissionOffer> UpdatedAdmissionOffers { get; set; }
    }

    /// <summary>
    /// An admission offer made to a student.
    /// </summary>
    public class LiveAdmissionOffer
    {
        [JsonProperty("id")]
        public string AdmissionsPlusAdmissionOfferId { get; set; }

        /// <summary>
        /// The Admissions+ id of the student ("user_id", as in LiveStudentReference).
        /// </summary>
        [JsonProperty("user_id")]
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>
        /// The raw status key, not its display name.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
