using System;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// An admission offer made to a student.
    /// </summary>
    public class AdmissionOffer : BaseEntity
    {
        /// <summary>The student's A+ id.</summary>
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>The student's AppId.</summary>
        public string StudentId { get; set; }

        /// <summary>The offer's status text.</summary>
        public string Status { get; set; }

        /// <summary>When the offer was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the offer last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }
    }
}
