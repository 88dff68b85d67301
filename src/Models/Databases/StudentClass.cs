using AdmissionsPlus.Helpers;
using Common.Extensions;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A student's registration in a class, with its status text.
    /// </summary>
    public class StudentClass : BaseEntity
    {
        /// <summary>The registration's id on the live-sync server.</summary>
        public string LiveSyncStudentClassId { get; set; }

        /// <summary>The student's id on the live-sync server.</summary>
        public string LiveSyncStudentId { get; set; }

        /// <summary>The student's A+ id.</summary>
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>The A+ id of the class.</summary>
        public string AdmissionsPlusClassId { get; set; }

        /// <summary>The student's AppId.</summary>
        public string StudentId { get; set; }

        /// <summary>The status, such as "enrolled".</summary>
        public string Status { get; set; }

        /// <summary>When the registration was created.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the registration last changed.</summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>The status as the enum whose description it is; None for any other text.</summary>
        [NotMapped]
        public Enums.StudentCourseStatus AppStatus => Enum.GetValues<Enums.StudentCourseStatus>().FirstOrDefault(s => s.GetDescription() == this.Status);

        /// <summary>Whether the registration is new.</summary>
        [NotMapped]
        public bool IsNew { get; set; }

        /// <summary>The class code.</summary>
        [NotMapped]
        public string ClassCode { get; set; }
    }
}
