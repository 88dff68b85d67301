using Newtonsoft.Json;

namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// Whether the Admissions+ database is ready to sync; a missing flag counts as not ready.
    /// </summary>
    public class AdmissionsPlusStatus : Common.Models.BaseModel
    {
        [JsonProperty("is_ready")]
        public bool? IsReady { get; set; }
    }
}
