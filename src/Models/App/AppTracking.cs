using AdmissionsPlus.Models.Databases;
using Common.Helpers;
using Newtonsoft.Json;
using System;

namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// Class AppTracking.
    /// This model is used for app version tracking when
    /// synchronizing data between Admissions Plus and Enrolment App.
    /// </summary>
    public class AppTracking : Common.Models.BaseModel
    {
        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        [JsonProperty("app_version")]
        public string AppVersion { get; set; }

        /// <summary>
        /// Gets or sets the staff email.
        /// </summary>
        /// <value>
        /// The staff email.
        /// </value>
        [JsonProperty("staff_email")]
        public string StaffEmail { get; set; }

        /// <summary>
        /// Gets or sets the staff role.
        /// </summary>
        /// <value>
        /// The staff role.
        /// </value>
        [JsonProperty("staff_role")]
        public string StaffRole { get; set; }

        /// <summary>
        /// Gets or sets the staff name.
        /// </summary>
        /// <value>
        /// The staff name.
        /// </value>
        [JsonProperty("staff_name")]
        public string StaffName { get; set; }

        /// <summary>
        /// Gets or sets the machine information.
        /// </summary>
        /// <value>
        /// The machine information.
        /// </value>
        [JsonProperty("machine_information")]
        public string MachineInformation { get; set; }

        /// <summary>
        /// Gets or sets the school URL.
        /// </summary>
        /// <value>
        /// The school URL.
        /// </value>
        [JsonProperty("school_url")]
        public string SchoolUrl { get; set; }

        /// <summary>
        /// Gets or sets the name of the school.
        /// </summary>
        /// <value>
        /// The name of the school.
        /// </value>
        [JsonProperty("school_name")]
        public string SchoolName { get; set; }

        /// <summary>
        /// Gets or sets the current student.
        /// </summary>
        /// <value>
        /// The current student.
        /// </value>
        [JsonProperty("current_student")]
        public string CurrentStudent { get; set; }

        /// <summary>
        /// Gets or sets the current application form.
        /// </summary>
        /// <value>
        /// The current application form.
        /// </value>
        [JsonProperty("current_application_form")]
        public string CurrentApplicationForm { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is use proxy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is use proxy; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("is_use_proxy")]
        public bool IsUseProxy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can use updater.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can use updater; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("can_use_updater")]
        public bool CanUseUpdater { get; set; }

        /// <summary>
        /// Gets or sets the screen resolution.
        /// </summary>
        /// <value>
        /// The screen resolution.
        /// </value>
        [JsonProperty("resolution")]
        public string Resolution { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is testing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is testing; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("is_testing")]
        public bool IsTesting { get; set; }

        /// <summary>
        /// Gets or sets the current screen.
        /// </summary>
        /// <value>
        /// The current screen.
        /// </value>
        [JsonProperty("current_screen")]
        public string CurrentScreen { get; set; }

        /// <summary>
        /// Gets or sets the last downloaded data time.
        /// </summary>
        /// <value>
        /// The last downloaded data time.
        /// </value>
        [JsonProperty("last_downloaded_data_time")]
        public DateTime? LastDownloadedDataTime { get; set; }

        /// <summary>
        /// Gets or sets the last live synchronised time.
        /// </summary>
        /// <value>
        /// The last live synchronised time.
        /// </value>
        [JsonProperty("last_live_synced_time")]
        public DateTime? LastLiveSyncedTime { get; set; }

        /// <summary>
        /// Gets or sets the number of new students.
        /// </summary>
        /// <value>
        /// The number of new students.
        /// </value>
        [JsonProperty("number_of_new_students")]
        public int NumberOfNewStudents { get; set; }

        /// <summary>
        /// Gets or sets the number of updated students.
        /// </summary>
        /// <value>
        /// The number of updated students.
        /// </value>
        [JsonProperty("number_of_updated_students")]
        public int NumberOfUpdatedStudents { get; set; }

        /// <summary>
        /// Gets or sets the number of enrolled students.
        /// </summary>
        /// <value>
        /// The number of enrolled students.
        /// </value>
        [JsonProperty("number_of_enrolled_students")]
        public int NumberOfEnrolledStudents { get; set; }
    }
}
