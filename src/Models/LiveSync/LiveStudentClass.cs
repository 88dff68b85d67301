using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed student-class registrations.
    /// </summary>
    public class LiveStudentClasses
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveStudentClass> UpdatedLiveStudentClasses { get; set; }
    }

    /// <summary>
    /// A student's registration in a class.
    /// </summary>
    public class LiveStudentClass
    {
        /// <summary>
        /// The live-sync server's id of this record.
        /// </summary>
        [JsonProperty("id")]
        public string LiveSyncStudentClassId { get; set; }

        /// <summary>
        /// The live-sync id of the student.
        /// </summary>
        [JsonProperty("student_id")]
        public string LiveSyncStudentId { get; set; }

        /// <summary>
        /// The Admissions+ id of this record.
        /// </summary>
        [JsonProperty("aplus_id")]
        public string AdmissionsPlusStudentClassId { get; set; }

        /// <summary>
        /// The Admissions+ id of the student ("user_id", as in LiveStudentReference).
        /// </summary>
        [JsonProperty("user_id")]
        public string AdmissionsPlusStudentId { get; set; }

        [JsonProperty("clazz_id")]
        public string AdmissionsPlusClassId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
