/*
 * Maps one page of changed siblings from the live-sync JSON. Each LiveSibling row hangs off one
 * student through AdmissionsPlusStudentId, and it describes the sibling by FullName, year group
 * and form group text rather than by a student id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed siblings.
    /// </summary>
    public class LiveSiblings
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveSibling> UpdatedSiblings { get; set; }
    }

    /// <summary>
    /// A sibling of a student.
    /// </summary>
    public class LiveSibling
    {
        [JsonProperty("id")]
        public string AdmissionsPlusSiblingId { get; set; }

        /// <summary>
        /// The Admissions+ id of the student ("user_id", as in LiveStudentReference).
        /// </summary>
        [JsonProperty("user_id")]
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>
        /// One combined name string; unlike LiveStudent, this record has no separate forename and
        /// surname keys.
        /// </summary>
        [JsonProperty("full_name")]
        public string FullName { get; set; }

        [JsonProperty("year_group")]
        public string YearGroup { get; set; }

        [JsonProperty("form_group")]
        public string FormGroup { get; set; }

        /// <summary>
        /// Nullable flag, so a sibling sent without it is neither former nor current here but null.
        /// </summary>
        [JsonProperty("former_student")]
        public bool? IsFormerStudent { get; set; }

        [JsonProperty("start_date")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("end_date")]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Free text as sent, not checked against any list.
        /// </summary>
        [JsonProperty("relationship")]
        public string Relationship { get; set; }
    }
}
