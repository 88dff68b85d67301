using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// The answer to a staff sign-in. Bad credentials come inside a successful reply, with
    /// IsSuccess false and ErrorCode "e401".
    /// </summary>
    public class Authentication : Common.Models.BaseModel
    {
        [JsonProperty("is_success")]
        public bool? IsSuccess { get; set; }

        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Key and secret sent with every later live-sync call.
        /// </summary>
        [JsonProperty("api_key")]
        public string ApiKey { get; set; }

        [JsonProperty("api_secret")]
        public string ApiSecret { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("app_latest_version")]
        public string AppLatestVersion { get; set; }

        [JsonProperty("app_minimum_version")]
        public string AppMinimumVersion { get; set; }

        [JsonProperty("enable_offer_contract")]
        public bool? EnableOfferContract { get; set; }

        /// <summary>
        /// Dates as "yyyy-MM-dd" text.
        /// </summary>
        [JsonProperty("received_dates")]
        public List<string> ReceivedDates { get; set; }

        /// <summary>
        /// Status, Message and UserToken answer the school site's own login (StaffCredentialViewModel).
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("user_token")]
        public string UserToken { get; set; }
    }
}
