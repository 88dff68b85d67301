using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed answer files.
    /// </summary>
    public class LivePropertyFiles
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LivePropertyFile> UpdatedPropertyFiles { get; set; }
    }

    /// <summary>
    /// A file attached to a student's answer; Url points at the file.
    /// </summary>
    public class LivePropertyFile
    {
        /// <summary>
        /// The live-sync server's id of this record.
        /// </summary>
        [JsonProperty("id")]
        public string LiveSyncStudentPropertyFileId { get; set; }

        /// <summary>
        /// The Admissions+ id of the answer (LiveStudentProperty) the file belongs to.
        /// </summary>
        [JsonProperty("custom_attribute_id")]
        public string AdmissionsPlusStudentPropertyId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
