using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed student-course registrations.
    /// </summary>
    public class LiveStudentCourses
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveStudentCourse> UpdatedStudentCourses { get; set; }
    }

    /// <summary>
    /// A student's registration on a course.
    /// </summary>
    public class LiveStudentCourse
    {
        /// <summary>
        /// The live-sync server's id of this record.
        /// </summary>
        [JsonProperty("id")]
        public string LiveSyncStudentCourseId { get; set; }

        /// <summary>
        /// The live-sync id of the student.
        /// </summary>
        [JsonProperty("student_id")]
        public string LiveSyncStudentId { get; set; }

        /// <summary>
        /// The Admissions+ id of this record.
        /// </summary>
        [JsonProperty("aplus_id")]
        public string AdmissionsPlusStudentCourseId { get; set; }

        /// <summary>
        /// The Admissions+ id of the student ("user_id", as in LiveStudentReference).
        /// </summary>
        [JsonProperty("user_id")]
        public string AdmissionsPlusStudentId { get; set; }

        [JsonProperty("course_id")]
        public string AdmissionsPlusCourseId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("position")]
        public int? Position { get; set; }

        [JsonProperty("test_status")]
        public string TestStatus { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
