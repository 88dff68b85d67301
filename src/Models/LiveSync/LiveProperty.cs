/*
 * Maps one question property from the live-sync JSON: its code, name, answer type, text settings
 * and limits. Unlike the other records here it has no page wrapper.
 */
using Newtonsoft.Json;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveProperty
    {
        [JsonProperty("id")]
        public string AdmissionsPlusPropertyId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Bound to "type_of_answer", so the answer kind arrives under a different key from the
        /// property name.
        /// </summary>
        [JsonProperty("type_of_answer")]
        public string Type { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("text_format")]
        public string TextFormat { get; set; }

        [JsonProperty("default_value")]
        public string DefaultValue { get; set; }

        [JsonProperty("word_limit")]
        public int? WordLimit { get; set; }

        /// <summary>
        /// Typed string, not bool, so the value is kept as the sent text. LiveSectionProperty binds
        /// the same key to a bool.
        /// </summary>
        [JsonProperty("word_limit_enable")]
        public string IsWordLimitEnabled { get; set; }

        [JsonProperty("open_description")]
        public string OpenDescription { get; set; }

        /// <summary>
        /// Non-nullable int, so a missing key reads as 0. Under Newtonsoft's default settings, a
        /// JSON null here fails deserialization.
        /// </summary>
        [JsonProperty("characters_limit")]
        public int CharactersLimit { get; set; }
    }
}
