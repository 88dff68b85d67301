/*
 * Maps one page of course-requirement link rows from the live-sync JSON. Each row pairs one course
 * id with one specific requirement id, so a course with three requirements arrives as three rows.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed course-requirement links.
    /// </summary>
    public class LiveCourseSpecificRequirements
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        /// <summary>
        /// Null when the response carries no data key.
        /// </summary>
        [JsonProperty("data")]
        public List<LiveCourseSpecificRequirement> UpdatedCourseSpecificRequirements { get; set; }
    }

    /// <summary>
    /// Link row: a course requires a specific requirement.
    /// </summary>
    public class LiveCourseSpecificRequirement
    {
        /// <summary>
        /// The link row's own id, separate from the two ids it joins.
        /// </summary>
        [JsonProperty("id")]
        public string AdmissionsPlusCourseSpecificRequirementId { get; set; }

        [JsonProperty("course_id")]
        public string AdmissionsPlusCourseId { get; set; }

        [JsonProperty("specific_requirement_id")]
        public string AdmissionsPlusSpecificRequirementId { get; set; }
    }
}
