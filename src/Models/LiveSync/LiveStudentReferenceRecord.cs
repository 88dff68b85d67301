/*
 * Maps one reference form from JSON, holding the referee's details, their answers about the
 * student, and state flags and timestamps. Json.NET binds each property by its JsonProperty key,
 * so the key strings, not the property names, decide the match, and nullable or reference-typed
 * properties stay null when a key is absent or null.
 */
using Newtonsoft.Json;
using System;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveStudentReferenceRecord
    {
        [JsonProperty("id")]
        public string AdmissionsPlusStudentReferenceRecordId { get; set; }


        [JsonProperty("name")]
        public string Name { get; set; }


        [JsonProperty("position")]
        public string Position { get; set; }


        [JsonProperty("school")]
        public string School { get; set; }


        [JsonProperty("strength")]
        public string Strength { get; set; }


        [JsonProperty("weakness")]
        public string Weakness { get; set; }


        [JsonProperty("special_need")]
        public string SpecialNeed { get; set; }


        [JsonProperty("referee_relationship")]
        public string RefereeRelationship { get; set; }


        [JsonProperty("first_name")]
        public string FirstName { get; set; }


        [JsonProperty("last_name")]
        public string LastName { get; set; }


        /// <summary>
        /// The your_ prefix in these keys is dropped from the property names; the attribute strings
        /// alone keep the binding.
        /// </summary>
        [JsonProperty("your_preferred_email")]
        public string PreferredEmail { get; set; }


        [JsonProperty("your_preferred_telephone")]
        public string PreferredTelephone { get; set; }


        /// <summary>
        /// Three states: true, false, or null when the JSON gives no answer; ReasonWhyNotSuitable
        /// below is a separate string that this class neither requires nor clears.
        /// </summary>
        [JsonProperty("student_suitable")]
        public bool? IsStudentSuitable { get; set; }


        [JsonProperty("completed")]
        public bool? IsCompleted { get; set; }


        [JsonProperty("grades_confirmed")]
        public bool? IsGradesConfirmed { get; set; }


        /// <summary>
        /// The reference_id key binds to this string, which is kept apart from this record's own id
        /// in the id key.
        /// </summary>
        [JsonProperty("reference_id")]
        public string AdmissionsPlusReferenceId { get; set; }


        [JsonProperty("token")]
        public string Token { get; set; }


        [JsonProperty("reason_not_suitable")]
        public string ReasonWhyNotSuitable { get; set; }


        [JsonProperty("school_other")]
        public string SchoolOther { get; set; }


        [JsonProperty("school_outside_uk")]
        public bool? SchoolOutsideUk { get; set; }


        [JsonProperty("attached_reference")]
        public string AttachedReference { get; set; }


        /// <summary>
        /// CompletedAt, SubmittedAt, AttachedReferenceUploadedAt, CreatedAt and UpdatedAt are
        /// independent nullable dates, and IsCompleted is not derived from CompletedAt.
        /// </summary>
        [JsonProperty("completed_at")]
        public DateTime? CompletedAt { get; set; }


        [JsonProperty("school_privacy_policy_agreed")]
        public bool? IsSchoolPrivacyPolicyAgreed { get; set; }


        [JsonProperty("register_term_privacy")]
        public bool? IsRegisterTermPrivacy { get; set; }


        [JsonProperty("submitted_at")]
        public DateTime? SubmittedAt { get; set; }


        [JsonProperty("currently_at_school_or_nursery")]
        public bool? IsCurrentlyAtSchoolOrNursery { get; set; }


        [JsonProperty("attached_reference_uploaded_at")]
        public DateTime? AttachedReferenceUploadedAt { get; set; }


        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }


        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
