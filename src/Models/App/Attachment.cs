namespace AdmissionsPlus.Models.App
{
    /// <summary>
    /// A file picked for a support ticket.
    /// </summary>
    public class Attachment : Common.Models.BaseModel
    {
        public string Name { get; set; }

        public string Path { get; set; }
    }
}
