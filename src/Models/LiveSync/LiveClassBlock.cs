/*
 * Maps one page of class-block links from the live-sync JSON. Each record joins a block id to a
 * class id under its own link id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveClassBlocks
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveClassBlock> UpdatedClassBlocks { get; set; }
    }

    public class LiveClassBlock
    {
        [JsonProperty("id")]
        public string AdmissionsPlusClassBlockId { get; set; }

        [JsonProperty("block_id")]
        public string AdmissionsPlusBlockId { get; set; }

        /// <summary>
        /// Bound to the JSON key "clazz_id" exactly; the key string must keep that spelling for the
        /// value to be read.
        /// </summary>
        [JsonProperty("clazz_id")]
        public string AdmissionsPlusClassId { get; set; }
    }
}
