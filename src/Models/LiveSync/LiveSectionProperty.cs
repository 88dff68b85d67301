/*
 * Maps one page of section-property placements from the live-sync JSON. Each record puts a
 * property into a section and adds that placement's own name, text, limits and flags. Some flags
 * are non-nullable and read as false when missing, while visibility on the profile stays null when
 * unset.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveSectionProperties
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveSectionProperty> UpdatedSectionProperties { get; set; }
    }

    public class LiveSectionProperty
    {
        [JsonProperty("id")]
        public string AdmissionsPlusSectionPropertyId { get; set; }

        /// <summary>
        /// Bound to "custom_form_id", yet it holds the section id; the key decides binding, not the
        /// name.
        /// </summary>
        [JsonProperty("custom_form_id")]
        public string AdmissionsPlusSectionId { get; set; }

        /// <summary>
        /// Points to the property being placed, the same kind of id as
        /// LiveProperty.AdmissionsPlusPropertyId.
        /// </summary>
        [JsonProperty("property_id")]
        public string AdmissionsPlusPropertyId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("custom_name")]
        public string CustomName { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("text_content")]
        public string TextContent { get; set; }

        /// <summary>
        /// Non-nullable bool, so a missing "read_only" key reads as false.
        /// </summary>
        [JsonProperty("read_only")]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// int?, so a placement with no word limit keeps null rather than 0.
        /// </summary>
        [JsonProperty("word_limit")]
        public int? WordLimit { get; set; }

        /// <summary>
        /// A bool here, while LiveProperty binds the same key to a string, so the two types read
        /// the value differently.
        /// </summary>
        [JsonProperty("word_limit_enable")]
        public bool IsWordLimitEnabled { get; set; }

        /// <summary>
        /// The one nullable flag on this type, so a missing value stays null instead of false.
        /// </summary>
        [JsonProperty("visible_on_profile")]
        public bool? IsVisibleOnProfile { get; set; }

        /// <summary>
        /// Like the other plain bools here, a missing key reads as false.
        /// </summary>
        [JsonProperty("character_limit_enable")]
        public bool IsCharacterLimitEnabled { get; set; }

        [JsonProperty("position")]
        public int? Position { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
