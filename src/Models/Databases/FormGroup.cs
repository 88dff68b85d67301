using AdmissionsPlus.Helpers;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A registration group that a student can be placed in.
    /// </summary>
    public class FormGroup : BaseEntity
    {
        /// <summary>The A+ id of the form.</summary>
        public string AdmissionsPlusApplicationFormId { get; set; }

        /// <summary>The group's name.</summary>
        public string Name { get; set; }

        /// <summary>The teacher's first name.</summary>
        public string TeacherFirstName { get; set; }

        /// <summary>The teacher's last name.</summary>
        public string TeacherLastName { get; set; }

        /// <summary>The teacher's email address.</summary>
        public string TeacherEmail { get; set; }

        /// <summary>The year group.</summary>
        public string YearGroup { get; set; }

        /// <summary>The number of places; null when unlimited.</summary>
        public int? Capacity { get; set; }

        /// <summary>The description.</summary>
        public string Description { get; set; }

        /// <summary>The group's place in the list.</summary>
        public int? Position { get; set; }

        /// <summary>The capacity text shown, such as "(12/30)".</summary>
        [NotMapped]
        public string FormGroupCapacity { get; set; }

        /// <summary>The number of students in the group.</summary>
        [NotMapped]
        public int NumberOfStudents { get; set; }

        /// <summary>Whether the group is selected.</summary>
        [NotMapped]
        public bool IsSelected { get; set; }

        /// <summary>The group's status for the student: "selected_to_enrol" while it is the selected group.</summary>
        [NotMapped]
        public string Status => IsSelected ? Constants.STUDENT_COURSE_STATUS_SELECTED_TO_ENROL : null;
    }
}
