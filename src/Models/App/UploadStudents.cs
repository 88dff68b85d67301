using AdmissionsPlus.Models.Databases;
using Common.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// Class UploadStudents.
    /// This model is used for sending students data to Admissions Plus through API.
    /// </summary>
    public class UploadStudents : Common.Models.BaseModel
    {
        /// <summary>
        /// Gets or sets the new students.
        /// </summary>
        /// <value>
        /// The new students.
        /// </value>
        [JsonProperty("students")]
        public List<UploadStudent> Students { get; set; }
    }
}
