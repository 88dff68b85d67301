/*
 * Maps one page of form sections from the live-sync JSON. Each section has a name, a custom name,
 * instructions, a model string, a description, a code and an optional position within its step.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveSections
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveSection> UpdatedSections { get; set; }
    }

    /// <summary>
    /// A section sits under a step through AdmissionsPlusStepId.
    /// </summary>
    public class LiveSection
    {
        [JsonProperty("id")]
        public string AdmissionsPlusSectionId { get; set; }

        /// <summary>
        /// Filled from "application_step_id" and holds the same kind of id as
        /// LiveStep.AdmissionsPlusStepId.
        /// </summary>
        [JsonProperty("application_step_id")]
        public string AdmissionsPlusStepId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("instructions")]
        public string Instructions { get; set; }

        [JsonProperty("custom_name")]
        public string CustomName { get; set; }

        /// <summary>
        /// Kept as a plain string; the JSON "model" value is not checked against any known set
        /// here.
        /// </summary>
        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Nullable, so any sort by position has to deal with sections that have none.
        /// </summary>
        [JsonProperty("position")]
        public int? Position { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
