/*
 * Maps one page of changed students from the live-sync JSON, with paging counts wrapping a data
 * list of LiveStudent rows. Each row holds both the live-sync id and the Admissions+ id, the
 * application form it belongs to, status strings and personal details. Most values are nullable,
 * so an omitted key stays null. FullName is not read from the JSON: it is built from the legal
 * names each time it is read, so a legal forename "Ann" with a null surname gives "Ann " with a
 * trailing space.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed students.
    /// </summary>
    public class LiveStudents
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveStudent> UpdatedStudents { get; set; }
    }

    /// <summary>
    /// A student on the live-sync server, copied into Student.
    /// </summary>
    public class LiveStudent
    {
        /// <summary>
        /// The live-sync server's id of this record.
        /// </summary>
        [JsonProperty("id")]
        public string LiveSyncStudentId { get; set; }

        /// <summary>
        /// The Admissions+ id of this record.
        /// </summary>
        [JsonProperty("aplus_id")]
        public string AdmissionsPlusStudentId { get; set; }

        [JsonProperty("application_form_id")]
        public string AdmissionsPlusApplicationFormId { get; set; }

        /// <summary>
        /// "0" or blank when the student has no form group.
        /// </summary>
        [JsonProperty("form_group_id")]
        public string FormGroupId { get; set; }

        [JsonProperty("enrollment_status")]
        public string EnrollmentStatus { get; set; }

        [JsonProperty("application_status")]
        public string ApplicationStatus { get; set; }

        /// <summary>
        /// A list of strings, null rather than empty when the key is missing.
        /// </summary>
        [JsonProperty("proof_of_grades")]
        public List<string> ProofOfGrades { get; set; }

        [JsonProperty("general_notes")]
        public string GeneralNotes { get; set; }

        [JsonProperty("legal_forename")]
        public string LegalForename { get; set; }

        [JsonProperty("legal_surname")]
        public string LegalSurname { get; set; }

        [JsonProperty("internal")]
        public bool? Internal { get; set; }

        [JsonProperty("preferred_forename")]
        public string PreferredForename { get; set; }

        [JsonProperty("preferred_surname")]
        public string PreferredSurname { get; set; }

        /// <summary>
        /// Parsed as a date, like the other DateTime fields here; a string that will not parse
        /// stops the whole page from deserialising.
        /// </summary>
        [JsonProperty("birthday")]
        public DateTime? Birthday { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("current_school_name")]
        public string CurrentSchoolName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("enrolled_by_teacher")]
        public string EnrolledByTeacher { get; set; }

        /// <summary>
        /// A string, separate from the IsUpdatedByWeb flag below; nothing here stops both from
        /// being set on one record.
        /// </summary>
        [JsonProperty("updated_by_teacher")]
        public string UpdatedByTeacher { get; set; }

        /// <summary>
        /// A plain bool, unlike the other flags, so a missing key reads as false.
        /// </summary>
        [JsonProperty("updated_by_web")]
        public bool IsUpdatedByWeb { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Legal forename and surname, as Student.FullName builds it.
        /// </summary>
        [JsonIgnore]
        public string FullName => this.LegalForename + " " + this.LegalSurname;
    }
}
