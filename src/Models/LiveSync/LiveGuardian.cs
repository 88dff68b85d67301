/*
 * Maps one page of changed guardians from the live-sync JSON into plain objects that
 * Newtonsoft.Json fills using the snake_case names in each JsonProperty attribute. A wrapper
 * carries the paging counts and a data list, and each LiveGuardian row names its student through
 * AdmissionsPlusStudentId. Each row holds contact flags, an address split over several keys, and
 * work details. Nearly every value is nullable, so a field the server omits stays null, and code
 * that copies a guardian can tell missing data apart from false or 0.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed guardians.
    /// </summary>
    public class LiveGuardians
    {
        /// <summary>
        /// The paging counts are plain ints, so a key missing from the response leaves 0.
        /// </summary>
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        /// <summary>
        /// Null when the response has no data key, so iterating it without a check throws.
        /// </summary>
        [JsonProperty("data")]
        public List<LiveGuardian> UpdatedGuardians { get; set; }
    }

    /// <summary>
    /// A student's guardian on the live-sync server, copied into Guardian.
    /// </summary>
    public class LiveGuardian
    {
        [JsonProperty("id")]
        public string AdmissionsPlusGuardianId { get; set; }

        /// <summary>
        /// The Admissions+ id of the student ("user_id", as in LiveStudentReference).
        /// </summary>
        [JsonProperty("user_id")]
        public string AdmissionsPlusStudentId { get; set; }

        [JsonProperty("legal_forename")]
        public string LegalForename { get; set; }

        [JsonProperty("legal_surname")]
        public string LegalSurname { get; set; }

        /// <summary>
        /// Read as a DateTime; a string that Newtonsoft.Json cannot parse as a date makes
        /// deserialisation of the page fail.
        /// </summary>
        [JsonProperty("birthday")]
        public DateTime? Birthday { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("emergency")]
        public bool? Emergency { get; set; }

        [JsonProperty("receive_parental_communication")]
        public bool? IsReceiveParentalCommunication { get; set; }

        [JsonProperty("legal_parental_responsibility")]
        public bool? IsLegalParentalResponsibility { get; set; }

        [JsonProperty("login_enabled")]
        public bool? HasLoginEnabled { get; set; }

        [JsonProperty("receive_pupil_report")]
        public bool? ShouldReceivePupilReport { get; set; }

        [JsonProperty("receive_correspondence")]
        public bool? ShouldReceiveCorrespondence { get; set; }

        [JsonProperty("court_order")]
        public bool? HaveCourtOrder { get; set; }

        /// <summary>
        /// Nullable int, so a guardian without a priority is null rather than ranked 0.
        /// </summary>
        [JsonProperty("priority")]
        public int? Priority { get; set; }

        [JsonProperty("main_contact")]
        public bool? IsMainContact { get; set; }

        [JsonProperty("translator_required")]
        public bool? IsTranslatorRequired { get; set; }

        [JsonProperty("authorized_to_collect")]
        public bool? IsAuthorizedToCollect { get; set; }

        /// <summary>
        /// IsPrimary and IsMainContact come from separate keys, and neither is derived from the
        /// other here.
        /// </summary>
        [JsonProperty("primary")]
        public bool? IsPrimary { get; set; }

        [JsonProperty("relationship")]
        public string Relationship { get; set; }

        [JsonProperty("initial")]
        public string Initial { get; set; }

        [JsonProperty("occupation")]
        public string Occupation { get; set; }

        [JsonProperty("nationality")]
        public string Nationality { get; set; }

        [JsonProperty("job_title")]
        public string JobTitle { get; set; }

        [JsonProperty("ni_number")]
        public string NiNumber { get; set; }

        [JsonProperty("company_name")]
        public string CompanyName { get; set; }

        /// <summary>
        /// Address1 to Address3 and the split fields below (street, building, post town, county)
        /// are separate keys. Nothing here builds one from the others, so each must be copied on
        /// its own.
        /// </summary>
        [JsonProperty("address1")]
        public string Address1 { get; set; }

        [JsonProperty("address2")]
        public string Address2 { get; set; }

        [JsonProperty("address3")]
        public string Address3 { get; set; }

        [JsonProperty("postcode")]
        public string Postcode { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("building_name")]
        public string BuildingName { get; set; }

        [JsonProperty("sub_building_name")]
        public string SubBuildingName { get; set; }

        [JsonProperty("post_town")]
        public string PostTown { get; set; }

        [JsonProperty("county")]
        public string County { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("contact_first_language")]
        public string ContactFirstLanguage { get; set; }

        [JsonProperty("place_of_work")]
        public string PlaceOfWork { get; set; }

        [JsonProperty("parental_salutation")]
        public string ParentalSalutation { get; set; }

        [JsonProperty("parental_addressee")]
        public string ParentalAddressee { get; set; }

        /// <summary>
        /// A list of strings that stays null, not empty, when the key is absent.
        /// </summary>
        [JsonProperty("potential_sims_emails")]
        public List<string> PotentialSimsEmails { get; set; }

        /// <summary>
        /// Server timestamps, left null when not sent.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
