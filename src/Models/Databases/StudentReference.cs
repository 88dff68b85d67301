using System;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// The referee a student names.
    /// </summary>
    public class StudentReference : BaseEntity
    {
        /// <summary>The student's AppId.</summary>
        public string StudentId { get; set; }

        /// <summary>The student's id on the live-sync server.</summary>
        public string LiveSyncStudentId { get; set; }

        /// <summary>The student's A+ id.</summary>
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>The referee's first name.</summary>
        public string FirstName { get; set; }

        /// <summary>The referee's last name.</summary>
        public string LastName { get; set; }

        /// <summary>The referee's email address.</summary>
        public string Email { get; set; }

        /// <summary>The referee's relationship to the student.</summary>
        public string RefereeRelationship { get; set; }

        /// <summary>The referee's phone number.</summary>
        public string Telephone { get; set; }

        /// <summary>When the reference was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the reference last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }
    }
}
