/*
 * Maps one page of changed courses from the live-sync JSON, with paging counts wrapping a data
 * list of LiveCourse rows. Each row links to its form through AdmissionsPlusApplicationFormId and
 * to other courses through the ids in RejectCourseIds.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed courses.
    /// </summary>
    public class LiveCourses
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        /// <summary>
        /// Null, not an empty list, when the response has no data key.
        /// </summary>
        [JsonProperty("data")]
        public List<LiveCourse> UpdatedCourses { get; set; }
    }

    /// <summary>
    /// A course of an application form.
    /// </summary>
    public class LiveCourse
    {
        [JsonProperty("id")]
        public string AdmissionsPlusCourseId { get; set; }

        [JsonProperty("application_form_id")]
        public string AdmissionsPlusApplicationFormId { get; set; }

        [JsonProperty("color_code")]
        public string ColorCode { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// The numeric and boolean fields are nullable, so a key the server leaves out or sends as
        /// null stays null here instead of becoming 0 or false.
        /// </summary>
        [JsonProperty("learning_hours")]
        public int? LearningHours { get; set; }

        [JsonProperty("compulsory")]
        public bool? IsCompulsory { get; set; }

        [JsonProperty("entry_test_required")]
        public bool? IsEntryTestRequired { get; set; }

        /// <summary>
        /// Kept as double so a fractional requirement such as 4.5 survives parsing.
        /// </summary>
        [JsonProperty("minimum_aps_requirement")]
        public double? MinimumApsRequirement { get; set; }

        [JsonProperty("minimum_total_point_score_requirement")]
        public double? MinimumTotalPointScoreRequirement { get; set; }

        /// <summary>
        /// Course ids as strings; the list stays null, not empty, when the key is absent.
        /// </summary>
        [JsonProperty("reject_course_ids")]
        public List<string> RejectCourseIds { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
