using System;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A document uploaded for a student.
    /// </summary>
    public class Document : BaseEntity
    {
        /// <summary>The document's id on the live-sync server.</summary>
        public string LiveSyncDocumentId { get; set; }

        /// <summary>The student's id on the live-sync server.</summary>
        public string LiveSyncStudentId { get; set; }

        /// <summary>The student's A+ id.</summary>
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>The student's AppId.</summary>
        public string StudentId { get; set; }

        /// <summary>The file name.</summary>
        public string Name { get; set; }

        /// <summary>The type, such as "exam" or "others".</summary>
        public string Type { get; set; }

        /// <summary>The summary.</summary>
        public string Summary { get; set; }

        /// <summary>The file's address.</summary>
        public string Url { get; set; }

        /// <summary>When the document was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the document last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }
    }
}
