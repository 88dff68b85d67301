using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed exam results.
    /// </summary>
    public class LiveGradeResults
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveGradeResult> UpdatedGradeResults { get; set; }
    }

    /// <summary>
    /// An exam result on the live-sync server, copied into GradeResult.
    /// </summary>
    public class LiveGradeResult
    {
        /// <summary>
        /// The live-sync server's id of this record.
        /// </summary>
        [JsonProperty("id")]
        public string LiveSyncGradeResultId { get; set; }

        /// <summary>
        /// The live-sync id of the student.
        /// </summary>
        [JsonProperty("student_id")]
        public string LiveSyncStudentId { get; set; }

        /// <summary>
        /// The Admissions+ id of this record.
        /// </summary>
        [JsonProperty("aplus_id")]
        public string AdmissionsPlusGradeResultId { get; set; }

        /// <summary>
        /// The Admissions+ id of the record the result belongs to; ResultableType names its kind.
        /// </summary>
        [JsonProperty("resultable_id")]
        public string AdmissionsPlusResultableId { get; set; }

        [JsonProperty("resultable_type")]
        public string ResultableType { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }

        [JsonProperty("qualification_level")]
        public string QualificationLevel { get; set; }

        [JsonProperty("grade")]
        public string Grade { get; set; }

        [JsonProperty("new_grade")]
        public double? NewGrade { get; set; }

        [JsonProperty("grade_by_referee")]
        public string GradeByReferee { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("received_date")]
        public DateTime? ReceivedDate { get; set; }

        [JsonProperty("if_taken")]
        public bool? IfTaken { get; set; }

        [JsonProperty("compulsory")]
        public bool? IsCompulsory { get; set; }

        [JsonProperty("course_code")]
        public string CourseCode { get; set; }

        [JsonProperty("award_count")]
        public int AwardCount { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
