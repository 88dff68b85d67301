/*
 * Describes the JSON shape of one page of changed timetable blocks as Newtonsoft.Json reads it.
 * Paging counts travel alongside a data list of LiveBlock rows, and each row points at its form
 * through AdmissionsPlusApplicationFormId.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed timetable blocks.
    /// </summary>
    public class LiveBlocks
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveBlock> UpdatedBlocks { get; set; }
    }

    /// <summary>
    /// A timetable block of an application form.
    /// </summary>
    public class LiveBlock
    {
        [JsonProperty("id")]
        public string AdmissionsPlusBlockId { get; set; }

        [JsonProperty("application_form_id")]
        public string AdmissionsPlusApplicationFormId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a block sent without a position keeps null rather than being placed at 0.
        /// </summary>
        [JsonProperty("position")]
        public int? Position { get; set; }
    }
}
