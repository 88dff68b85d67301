using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Common.Helpers;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows;

namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// Class AppVersions.
    /// This model class is used for reading response from app version API.
    /// </summary>
    public class AppVersions : Common.Models.BaseModel
    {
        /// <summary>
        /// Gets or sets the total number.
        /// </summary>
        /// <value>
        /// The total number.
        /// </value>
        [JsonProperty("total_number")]
        public int TotalNumber { get; set; }

        /// <summary>
        /// Gets or sets the changelogs.
        /// </summary>
        /// <value>
        /// The changelogs.
        /// </value>
        [JsonProperty("enrolment_app_changelogs")]
        public List<AppVersion> Changelogs { get; set; }
    }
}
