/*
 * Maps one page of deletion notices from the live-sync JSON, with the page number, page count and
 * record total beside the list of records. Each notice names an object type and the ids deleted
 * under it. LiveSyncIds gives callers a sequence they can loop over even when object_ids was
 * absent or null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class DeletedObjects
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<DeletedObject> Records { get; set; }
    }

    public class DeletedObject
    {
        [JsonProperty("id")]
        public string LiveSyncObjectId { get; set; }

        [JsonProperty("object_type")]
        public string ObjectType { get; set; }

        [JsonProperty("object_ids")]
        public List<string> DeletedObjectIds { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// The live-sync ids this notice deletes; empty when it lists none.
        /// </summary>
        public IEnumerable<string> LiveSyncIds()
        {
            // The empty list is returned but not stored, so DeletedObjectIds stays null and each
            // call on such a notice builds a new list.
            return this.DeletedObjectIds ?? new List<string>();
        }
    }
}
