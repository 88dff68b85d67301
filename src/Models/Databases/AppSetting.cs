namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A local setting or sync mark, stored as text under its key (Constants.APP_SETTING_KEY_*).
    /// </summary>
    public class AppSetting : BaseEntity
    {
        /// <summary>The setting's name.</summary>
        public string Key { get; set; }

        /// <summary>The setting's text value; may be null.</summary>
        public string Value { get; set; }
    }
}
