/*
 * Maps one JSON page of course prerequisite rules through Newtonsoft.Json attributes: the wrapper
 * carries page counters and a "data" list, and each item ties one Admissions+ course id to other
 * course ids.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed course prerequisites.
    /// </summary>
    public class LiveDependentCourses
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        /// <summary>
        /// Newtonsoft leaves this null when "data" is absent, as no empty list is set.
        /// </summary>
        [JsonProperty("data")]
        public List<LiveDependentCourse> UpdatedDependentCourses { get; set; }
    }

    /// <summary>
    /// A prerequisite rule: the course needs all of DependentCourseIds.
    /// </summary>
    public class LiveDependentCourse
    {
        [JsonProperty("id")]
        public string AdmissionsPlusDependentCourseId { get; set; }

        [JsonProperty("course_id")]
        public string AdmissionsPlusCourseId { get; set; }

        /// <summary>
        /// This stays null when "dependent_course_ids" is missing, so check it before iterating.
        /// </summary>
        [JsonProperty("dependent_course_ids")]
        public List<string> DependentCourseIds { get; set; }
    }
}
