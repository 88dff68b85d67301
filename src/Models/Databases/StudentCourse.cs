using AdmissionsPlus.Helpers;
using Common.Extensions;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A student's registration on a course, with its status text.
    /// </summary>
    public class StudentCourse : BaseEntity
    {
        /// <summary>The registration's id on the live-sync server.</summary>
        public string LiveSyncStudentCourseId { get; set; }

        /// <summary>The student's id on the live-sync server.</summary>
        public string LiveSyncStudentId { get; set; }

        /// <summary>The student's A+ id.</summary>
        public string AdmissionsPlusStudentId { get; set; }

        /// <summary>The A+ id of the course.</summary>
        public string AdmissionsPlusCourseId { get; set; }

        /// <summary>The student's AppId.</summary>
        public string StudentId { get; set; }

        /// <summary>The status, such as "interested" or "enrolled".</summary>
        public string Status { get; set; }

        /// <summary>The registration's place in the student's list.</summary>
        public int? Position { get; set; }

        /// <summary>The entry test result, such as "passed".</summary>
        public string TestStatus { get; set; }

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

        /// <summary>The course.</summary>
        [NotMapped]
        public Course Course { get; set; }
    }
}
