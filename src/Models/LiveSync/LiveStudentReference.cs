/*
 * Maps one student reference JSON object, binding each property by its JsonProperty key; it holds
 * the referee's contact details and the ids linking the reference to a student.
 */
using Newtonsoft.Json;
using System;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveStudentReference
    {
        [JsonProperty("id")]
        public string AdmissionsPlusStudentReferenceId { get; set; }


        [JsonProperty("first_name")]
        public string FirstName { get; set; }


        [JsonProperty("last_name")]
        public string LastName { get; set; }


        [JsonProperty("email")]
        public string Email { get; set; }


        [JsonProperty("referee_relationship")]
        public string RefereeRelationship { get; set; }


        [JsonProperty("telephone")]
        public string Telephone { get; set; }


        /// <summary>
        /// The key numeric_references_user_id binds to LiveSyncStudentId and user_id binds to
        /// AdmissionsPlusStudentId below; both are strings and either can be null on its own.
        /// </summary>
        [JsonProperty("numeric_references_user_id")]
        public string LiveSyncStudentId { get; set; }


        [JsonProperty("user_id")]
        public string AdmissionsPlusStudentId { get; set; }


        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }


        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
