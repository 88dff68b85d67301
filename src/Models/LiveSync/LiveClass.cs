/*
 * Maps one page of classes from the live-sync JSON, with paging counters beside the list. Each
 * class carries its own id, its course id, display fields and three optional enrolment limits.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveClasses
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        /// <summary>
        /// Left null when the page has no "data" key, so callers cannot assume a list is present.
        /// </summary>
        [JsonProperty("data")]
        public List<LiveClass> UpdatedClasses { get; set; }
    }

    /// <summary>
    /// A class belongs to a course through AdmissionsPlusCourseId.
    /// </summary>
    public class LiveClass
    {
        [JsonProperty("id")]
        public string AdmissionsPlusClassId { get; set; }

        [JsonProperty("course_id")]
        public string AdmissionsPlusCourseId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// The three limits are int?, so a missing or null value stays null and can be told apart
        /// from a limit of zero.
        /// </summary>
        [JsonProperty("max_number_by_teacher")]
        public int? MaximumEnrollmentsPerTeacher { get; set; }

        [JsonProperty("students_max")]
        public int? MaximumApplicantsPerClass { get; set; }

        [JsonProperty("min_student_required")]
        public int? MinimumStudentsForClass { get; set; }

        [JsonProperty("color_code")]
        public string ColorCode { get; set; }
    }
}
