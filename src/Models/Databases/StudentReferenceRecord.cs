using System;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// The reference a referee wrote for a student.
    /// </summary>
    public class StudentReferenceRecord : BaseEntity
    {
        /// <summary>The student's AppId.</summary>
        public string StudentId { get; set; }

        /// <summary>The A+ id of the reference.</summary>
        public string AdmissionsPlusReferenceId { get; set; }

        /// <summary>The referee's name.</summary>
        public string Name { get; set; }

        /// <summary>The referee's position.</summary>
        public string Position { get; set; }

        /// <summary>The referee's school.</summary>
        public string School { get; set; }

        /// <summary>The student's strengths.</summary>
        public string Strength { get; set; }

        /// <summary>The student's weaknesses.</summary>
        public string Weakness { get; set; }

        /// <summary>The student's special needs.</summary>
        public string SpecialNeed { get; set; }

        /// <summary>The referee's relationship to the student.</summary>
        public string RefereeRelationship { get; set; }

        /// <summary>The referee's first name.</summary>
        public string FirstName { get; set; }

        /// <summary>The referee's last name.</summary>
        public string LastName { get; set; }

        /// <summary>The referee's email address.</summary>
        public string PreferredEmail { get; set; }

        /// <summary>The referee's phone number.</summary>
        public string PreferredTelephone { get; set; }

        /// <summary>Whether the student is suitable.</summary>
        public bool? IsStudentSuitable { get; set; }

        /// <summary>Whether the reference is complete.</summary>
        public bool? IsCompleted { get; set; }

        /// <summary>Whether the referee confirmed the grades.</summary>
        public bool? IsGradesConfirmed { get; set; }

        /// <summary>The referee's token.</summary>
        public string Token { get; set; }

        /// <summary>Why the student is not suitable.</summary>
        public string ReasonWhyNotSuitable { get; set; }

        /// <summary>The school, when not in the list.</summary>
        public string SchoolOther { get; set; }

        /// <summary>Whether the school is outside the UK.</summary>
        public bool? SchoolOutsideUk { get; set; }

        /// <summary>The attached reference file.</summary>
        public string AttachedReference { get; set; }

        /// <summary>When the reference was completed.</summary>
        public DateTime? CompletedAt { get; set; }

        /// <summary>Whether the school's privacy policy was agreed.</summary>
        public bool? IsSchoolPrivacyPolicyAgreed { get; set; }

        /// <summary>Whether the terms were agreed.</summary>
        public bool? IsRegisterTermPrivacy { get; set; }

        /// <summary>When the reference was submitted.</summary>
        public DateTime? SubmittedAt { get; set; }

        /// <summary>Whether the student is at the referee's school or nursery.</summary>
        public bool? IsCurrentlyAtSchoolOrNursery { get; set; }

        /// <summary>When the reference file was uploaded.</summary>
        public DateTime? AttachedReferenceUploadedAt { get; set; }

        /// <summary>When the reference was created on the server.</summary>
        public DateTime? CreatedAt { get; set; }

        /// <summary>When the reference last changed on the server.</summary>
        public DateTime? UpdatedAt { get; set; }
    }
}
