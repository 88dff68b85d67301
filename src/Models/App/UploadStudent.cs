using AdmissionsPlus.Helpers;
using Newtonsoft.Json;

namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// A student row of an upload to Admissions+ (UploadStudents.Students).
    /// </summary>
    public class UploadStudent : Common.Models.BaseModel
    {
        [JsonProperty("color_coding")]
        public string ColorCoding { get; set; }

        /// <summary>
        /// The row colour, read from ColorCoding as Student.AppColor does.
        /// </summary>
        [JsonIgnore]
        public Enums.StudentColorCodings AppColor => this.ColorCoding.ToAppColorCoding();
    }
}
