/*
 * Maps one page of answer options from the live-sync JSON. Each option gives a label, a stored
 * value, an optional description and position, and an active flag for one property.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LivePropertyOptions
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LivePropertyOption> UpdatedPropertyOptions { get; set; }
    }

    /// <summary>
    /// An option belongs to a property through AdmissionsPlusPropertyId.
    /// </summary>
    public class LivePropertyOption
    {
        [JsonProperty("id")]
        public string AdmissionsPlusPropertyOptionId { get; set; }

        [JsonProperty("property_id")]
        public string AdmissionsPlusPropertyId { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Label and Value are separate strings, so the text shown can differ from what gets
        /// stored.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// int?, so options sent without a position come through as null.
        /// </summary>
        [JsonProperty("position")]
        public int? Position { get; set; }

        /// <summary>
        /// Non-nullable, so an option whose "active" key is missing reads as false.
        /// </summary>
        [JsonProperty("active")]
        public bool IsActive { get; set; }
    }
}
