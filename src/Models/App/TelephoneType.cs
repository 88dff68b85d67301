namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// An option of the phone type list, taken from the "phone_type" property's options.
    /// </summary>
    public class TelephoneType : Common.Models.BaseModel
    {
        public string Label { get; set; }

        public string Value { get; set; }

        public bool IsActive { get; set; }
    }
}
