/*
 * Maps one page of form groups from the live-sync JSON. Each group has a teacher's name and email,
 * a year group, an optional capacity and position, and a link to the application form it serves.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveFormGroups
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveFormGroup> UpdatedFormGroups { get; set; }
    }

    public class LiveFormGroup
    {
        [JsonProperty("id")]
        public string AdmissionsPlusFormGroupId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("teacher_first_name")]
        public string TeacherFirstName { get; set; }

        [JsonProperty("teacher_last_name")]
        public string TeacherLastName { get; set; }

        [JsonProperty("teacher_email")]
        public string TeacherEmail { get; set; }

        [JsonProperty("year_group")]
        public string YearGroup { get; set; }

        /// <summary>
        /// int?, so a group sent without a capacity keeps null, which is different from a capacity
        /// of zero.
        /// </summary>
        [JsonProperty("capacity")]
        public int? Capacity { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Links the group to its application form by that form's Admissions+ id.
        /// </summary>
        [JsonProperty("application_form_id")]
        public string AdmissionsPlusApplicationFormId { get; set; }

        /// <summary>
        /// A nullable ordering value, so callers that sort by it have to handle groups with no
        /// position.
        /// </summary>
        [JsonProperty("position")]
        public int? Position { get; set; }
    }
}
