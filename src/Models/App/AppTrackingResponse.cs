using AdmissionsPlus.Models.Databases;
using Common.Helpers;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// Class AppTrackingResponse.
    /// This model class is used for reading response from the app tracking API.
    /// </summary>
    public class AppTrackingResponse : Common.Models.BaseModel
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        [JsonProperty("time")]
        public DateTime Time { get; set; }
    }
}
