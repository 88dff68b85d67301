using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed application forms.
    /// </summary>
    public class LiveApplicationForms
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveApplicationForm> UpdatedApplicationForms { get; set; }
    }

    /// <summary>
    /// An application form.
    /// </summary>
    public class LiveApplicationForm
    {
        /// <summary>
        /// The live-sync server's id of this record.
        /// </summary>
        [JsonProperty("id")]
        public string LiveSyncApplicationFormId { get; set; }

        /// <summary>
        /// The Admissions+ id of this record.
        /// </summary>
        [JsonProperty("aplus_id")]
        public string AdmissionsPlusApplicationFormId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("form_type")]
        public string FormType { get; set; }

        [JsonProperty("admission_years")]
        public List<string> AdmissionYears { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
