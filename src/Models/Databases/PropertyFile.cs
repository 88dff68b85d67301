using System;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A file uploaded as a student's answer.
    /// </summary>
    public class PropertyFile : BaseEntity
    {
        /// <summary>The file's id on the live-sync server.</summary>
        public string LiveSyncPropertyFileId { get; set; }

        /// <summary>The A+ id of the answer.</summary>
        public string AdmissionsPlusStudentPropertyId { get; set; }

        /// <summary>The file name.</summary>
        public string Name { get; set; }

        /// <summary>The file type.</summary>
        public string Type { get; set; }

        /// <summary>The summary.</summary>
        public string Summary { get; set; }

        /// <summary>The file's address.</summary>
        public string Url { get; set; }

        /// <summary>When the file was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the file last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }
    }
}
