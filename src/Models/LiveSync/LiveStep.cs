/*
 * Maps one page of application steps from the live-sync JSON. Each step belongs to an application
 * form and has a name, a description, an order, a code and a profile visibility flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveSteps
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveStep> UpdatedSteps { get; set; }
    }

    public class LiveStep
    {
        [JsonProperty("id")]
        public string AdmissionsPlusStepId { get; set; }

        [JsonProperty("application_form_id")]
        public string AdmissionsPlusApplicationFormId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Filled from the JSON key "index", which is the step's order. It is nullable, so a step
        /// may come with no order.
        /// </summary>
        [JsonProperty("index")]
        public int? Position { get; set; }

        /// <summary>
        /// Filled from the JSON key "step", so Code holds that key's value.
        /// </summary>
        [JsonProperty("step")]
        public string Code { get; set; }

        /// <summary>
        /// Non-nullable, so a step whose "visible_on_student_profile" key is missing reads as
        /// hidden (false).
        /// </summary>
        [JsonProperty("visible_on_student_profile")]
        public bool IsVisible { get; set; }
    }
}
