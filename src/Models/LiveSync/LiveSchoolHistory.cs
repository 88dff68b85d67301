/*
 * Maps one page of changed school histories from the live-sync JSON, with paging counts wrapping a
 * data list. Each LiveSchoolHistory row ties one school spell to a student through
 * AdmissionsPlusStudentId. A row carries both Name and OtherSchoolName, with SchoolNameNotInList
 * as a separate flag, and nothing here chooses between them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    /// <summary>
    /// One page of changed school histories.
    /// </summary>
    public class LiveSchoolHistories
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveSchoolHistory> UpdatedSchoolHistories { get; set; }
    }

    /// <summary>
    /// A school a student attended.
    /// </summary>
    public class LiveSchoolHistory
    {
        [JsonProperty("id")]
        public string AdmissionsPlusSchoolHistoryId { get; set; }

        /// <summary>
        /// The Admissions+ id of the student ("user_id", as in LiveStudentReference).
        /// </summary>
        [JsonProperty("user_id")]
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>
        /// StartDate and EndDate are both nullable, and nothing here checks that the end falls
        /// after the start. IsCurrent comes from its own key and is not worked out from a missing
        /// EndDate.
        /// </summary>
        [JsonProperty("start_date")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("end_date")]
        public DateTime? EndDate { get; set; }

        [JsonProperty("current")]
        public bool? IsCurrent { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("reason_for_leaving")]
        public string ReasonForLeaving { get; set; }

        [JsonProperty("establishment_number")]
        public string EstablishmentNumber { get; set; }

        /// <summary>
        /// The identifier fields are strings, so leading zeros such as "0123" are kept as sent.
        /// </summary>
        [JsonProperty("urn")]
        public string Urn { get; set; }

        [JsonProperty("la_code")]
        public string LaCode { get; set; }

        [JsonProperty("la_name")]
        public string LaName { get; set; }

        [JsonProperty("postcode")]
        public string Postcode { get; set; }

        [JsonProperty("school_outside_uk")]
        public bool? SchoolOutsideUk { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("other_school_name")]
        public string OtherSchoolName { get; set; }

        [JsonProperty("school_name_not_in_list")]
        public bool? SchoolNameNotInList { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
