using AdmissionsPlus.Helpers;
using Common;
using Common.Extensions;
using Common.Helpers;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// Local student record stored through Entity Framework. Properties marked NotMapped are never
    /// persisted; list-valued data is stored through the JSON string companions such as GroupsData
    /// and ProofOfGradesData.
    /// </summary>
    public class Student : BaseEntity
    {
        /// <summary>
        /// Gets or sets the admissions plus application form identifier.
        /// </summary>
        /// <value>
        /// The admissions plus application form identifier.
        /// </value>
        public string AdmissionsPlusApplicationFormId { get; set; }

        /// <summary>
        /// Gets or sets the live synchronise student identifier.
        /// </summary>
        /// <value>
        /// The live synchronise student identifier.
        /// </value>
        public string LiveSyncStudentId { get; set; }

        /// <summary>
        /// The setters below that raise OnPropertyChanged exist so bound grid cells refresh. Plain
        /// auto-properties do not notify, so a change to them is not shown until the row is
        /// rebound.
        /// </summary>
        private string _applicationStatus;
        /// <summary>
        /// Gets or sets the application status.
        /// </summary>
        /// <value>
        /// The application status.
        /// </value>
        public string ApplicationStatus
        {
            get => _applicationStatus;
            set
            {
                _applicationStatus = value;
                OnPropertyChanged(nameof(this.ApplicationStatus));
            }
        }

        /// <summary>
        /// Gets or sets the sections.
        /// </summary>
        /// <value>
        /// The sections.
        /// </value>
        [NotMapped]
        public List<StudentSection> Sections { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        [NotMapped]
        public List<StudentProperty> Properties { get; set; }

        /// <summary>
        /// Gets or sets the grade result ids.
        /// </summary>
        /// <value>
        /// The grade result ids.
        /// </value>
        [NotMapped]
        public List<string> GradeResultIds { get; set; }

        /// <summary>
        /// Replacing the whole collection raises the notification. Adding or removing items is
        /// reported by the ObservableCollection itself, not by this setter.
        /// </summary>
        private ObservableCollection<GradeResult> _gradeResults;
        /// <summary>
        /// Gets or sets the grade results.
        /// </summary>
        /// <value>
        /// The grade results.
        /// </value>
        [NotMapped]
        public ObservableCollection<GradeResult> GradeResults
        {
            get => _gradeResults;
            set
            {
                _gradeResults = value;
                OnPropertyChanged(nameof(this.GradeResults));
            }
        }

        /// <summary>
        /// Gets or sets the documents.
        /// </summary>
        /// <value>
        /// The documents.
        /// </value>
        [NotMapped]
        public List<Document> Documents { get; set; }

        private ObservableCollection<Telephone> _telephones;
        /// <summary>
        /// Gets or sets the telephones.
        /// </summary>
        /// <value>
        /// The telephones.
        /// </value>
        [NotMapped]
        public ObservableCollection<Telephone> Telephones
        {
            get => _telephones;
            set
            {
                _telephones = value;
                OnPropertyChanged(nameof(this.Telephones));
            }
        }

        private Telephone _displayTelephone;
        /// <summary>
        /// Gets or sets the display telephone.
        /// </summary>
        /// <value>
        /// The display telephone.
        /// </value>
        [NotMapped]
        public Telephone DisplayTelephone
        {
            get => _displayTelephone;
            set
            {
                _displayTelephone = value;
                OnPropertyChanged(nameof(this.DisplayTelephone));
            }
        }

        /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        /// <value>
        /// The reference.
        /// </value>
        [NotMapped]
        public StudentReference Reference { get; set; }

        /// <summary>
        /// Gets or sets the reference record.
        /// </summary>
        /// <value>
        /// The reference record.
        /// </value>
        [NotMapped]
        public StudentReferenceRecord ReferenceRecord { get; set; }

        /// <summary>
        /// Starts as an empty list and the setter turns null into an empty list, so callers can
        /// enumerate ProofOfGrades without a null check.
        /// </summary>
        private List<string> _proofOfGrades = new List<string>();
        /// <summary>
        /// Gets or sets the proof of grades.
        /// </summary>
        /// <value>
        /// The proof of grades.
        /// </value>
        [NotMapped]
        public List<string> ProofOfGrades
        {
            get => _proofOfGrades;
            // Assigning null stores a fresh empty list rather than null, and ProofOfGradesData
            // then serializes it as "[]".
            set => this._proofOfGrades = value ?? new List<string>();
        }

        /// <summary>
        /// Gets or sets the proof of grades data.
        /// </summary>
        /// <value>
        /// The proof of grades data.
        /// </value>
        public string ProofOfGradesData
        {
            // This is the persisted column. Reading it serializes the current list on every
            // access, so in-place edits to ProofOfGrades are saved without setting this property.
            get => JsonConvert.SerializeObject(this._proofOfGrades);
            // A null column, or JSON that deserializes to null, becomes an empty list. Malformed
            // JSON is not caught here, so the exception propagates to whoever sets the value,
            // including Entity Framework while it materializes a row.
            set => this._proofOfGrades = value != null
                ? JsonConvert.DeserializeObject<List<string>>(value) ?? new List<string>()
                : new List<string>();
        }

        /// <summary>
        /// Same pattern as ProofOfGrades: never null, and persisted only through GroupsData.
        /// </summary>
        private List<string> _groups = new List<string>();
        /// <summary>
        /// Gets or sets the groups.
        /// </summary>
        /// <value>
        /// The groups.
        /// </value>
        [NotMapped]
        public List<string> Groups
        {
            get => _groups;
            set => this._groups = value ?? new List<string>();
        }

        /// <summary>
        /// Gets or sets the groups data.
        /// </summary>
        /// <value>
        /// The groups data.
        /// </value>
        public string GroupsData
        {
            // Serialized on each read, so mutations of Groups reach the database on the next save.
            get => JsonConvert.SerializeObject(this._groups);
            // Null and "null" both load as an empty list. Invalid JSON throws.
            set => this._groups = value != null
                ? JsonConvert.DeserializeObject<List<string>>(value) ?? new List<string>()
                : new List<string>();
        }

        /// <summary>
        /// Gets the formatted groups.
        /// </summary>
        /// <value>
        /// The formatted groups.
        /// </value>
        [NotMapped]
        public string FormattedGroups
        {
            // One group per line, trimmed. Blank or whitespace-only entries are dropped, so ["A",
            // " ", " B "] gives "A" and "B" on separate lines.
            get
            {
                if (this.Groups.IsEmpty())
                    return string.Empty;

                return string.Join(Environment.NewLine, this.Groups
                    .Where(g => g.IsNotNullOrWhiteSpace())
                    .Select(g => g.Trim()));
            }
        }

        private string _enrollmentStatus;
        /// <summary>
        /// Gets or sets the enrollment status.
        /// </summary>
        /// <value>
        /// The enrollment status.
        /// </value>
        public string EnrollmentStatus
        {
            get => _enrollmentStatus;
            set
            {
                _enrollmentStatus = value;
                OnPropertyChanged(nameof(this.EnrollmentStatus));
            }
        }

        private string _offerStatus;
        /// <summary>
        /// Gets or sets the offer status.
        /// </summary>
        /// <value>
        /// The offer status.
        /// </value>
        public string OfferStatus
        {
            get => _offerStatus;
            set
            {
                _offerStatus = value;
                OnPropertyChanged(nameof(this.OfferStatus));
            }
        }

        /// <summary>
        /// Gets or sets the custom reference status.
        /// </summary>
        /// <value>
        /// The custom reference status.
        /// </value>
        public string CustomReferenceStatus { get; set; }

        /// <summary>
        /// Gets or sets the reference paper attachment.
        /// </summary>
        /// <value>
        /// The reference paper attachment.
        /// </value>
        public string ReferencePaperAttachment { get; set; }

        private string _legalForename;
        /// <summary>
        /// Gets or sets the legal forename.
        /// </summary>
        /// <value>
        /// The legal forename.
        /// </value>
        public string LegalForename
        {
            get => _legalForename;
            set
            {
                _legalForename = value;
                OnPropertyChanged(nameof(this.LegalForename));
            }
        }

        private string _legalSurname;
        /// <summary>
        /// Gets or sets the legal surname.
        /// </summary>
        /// <value>
        /// The legal surname.
        /// </value>
        public string LegalSurname
        {
            get => _legalSurname;
            set
            {
                _legalSurname = value;
                OnPropertyChanged(nameof(this.LegalSurname));
            }
        }

        private string _gender;
        /// <summary>
        /// Gets or sets the gender.
        /// </summary>
        /// <value>
        /// The gender.
        /// </value>
        public string Gender
        {
            get => _gender;
            set
            {
                _gender = value;
                OnPropertyChanged(nameof(this.Gender));
            }
        }

        /// <summary>
        /// Gets or sets the preferred forename.
        /// </summary>
        /// <value>
        /// The preferred forename.
        /// </value>
        public string PreferredForename { get; set; }

        /// <summary>
        /// Gets or sets the preferred surname.
        /// </summary>
        /// <value>
        /// The preferred surname.
        /// </value>
        public string PreferredSurname { get; set; }

        private DateTime? _birthday;
        /// <summary>
        /// Gets or sets the birthday.
        /// </summary>
        /// <value>
        /// The birthday.
        /// </value>
        public DateTime? Birthday
        {
            get => _birthday;
            // The two age properties are computed from Birthday and have no setters, so this
            // setter must raise change notifications for them too, or their bound text would stay
            // stale.
            set
            {
                _birthday = value;
                OnPropertyChanged(nameof(this.Birthday));
                OnPropertyChanged(nameof(this.StudentAgeInYears));
                OnPropertyChanged(nameof(this.StudentDetailedAge));
            }
        }

        private bool _isUpdatedByWeb;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is updated by the web.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is updated by the web; otherwise, <c>false</c>.
        /// </value>
        public bool IsUpdatedByWeb
        {
            get => _isUpdatedByWeb;
            set
            {
                _isUpdatedByWeb = value;
                OnPropertyChanged(nameof(this.IsUpdatedByWeb));
            }
        }

        private string _enrolledByTeacher;
        /// <summary>
        /// Gets or sets the enrolled by teacher.
        /// </summary>
        /// <value>
        /// The enrolled by teacher.
        /// </value>
        public string EnrolledByTeacher
        {
            get => _enrolledByTeacher;
            set
            {
                _enrolledByTeacher = value;
                OnPropertyChanged(nameof(this.EnrolledByTeacher));
            }
        }

        private string _updatedByTeacher;
        /// <summary>
        /// Gets or sets the updated by teacher.
        /// </summary>
        /// <value>
        /// The updated by teacher.
        /// </value>
        public string UpdatedByTeacher
        {
            get => _updatedByTeacher;
            set
            {
                _updatedByTeacher = value;
                OnPropertyChanged(nameof(this.UpdatedByTeacher));
            }
        }

        private string _imageUrl;
        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        /// <value>
        /// The image URL.
        /// </value>
        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                _imageUrl = value;
                OnPropertyChanged(nameof(this.ImageUrl));
            }
        }

        /// <summary>
        /// Gets or sets the school histories.
        /// </summary>
        /// <value>
        /// The school histories.
        /// </value>
        [NotMapped]
        public List<SchoolHistory> SchoolHistories { get; set; }

        private string _email;
        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(this.Email));
            }
        }

        /// <summary>
        /// Gets or sets the general notes.
        /// </summary>
        /// <value>
        /// The general notes.
        /// </value>
        public string GeneralNotes { get; set; }

        /// <summary>
        /// Gets or sets the name of the current school.
        /// </summary>
        /// <value>
        /// The name of the current school.
        /// </value>
        public string CurrentSchoolName { get; set; }

        private bool? _isRedFlag;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is red flag.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is red flag; otherwise, <c>false</c>.
        /// </value>
        public bool? IsRedFlag
        {
            get => _isRedFlag;
            set
            {
                _isRedFlag = value;
                OnPropertyChanged(nameof(this.IsRedFlag));
            }
        }

        private ObservableCollection<string> _redFlagErrors;
        /// <summary>
        /// Gets or sets the red flag errors.
        /// </summary>
        /// <value>
        /// The red flag errors.
        /// </value>
        [NotMapped]
        public ObservableCollection<string> RedFlagErrors
        {
            get => _redFlagErrors;
            set
            {
                _redFlagErrors = value;
                OnPropertyChanged(nameof(this.RedFlagErrors));
            }
        }

        private double? _averagePointScore;
        /// <summary>
        /// Gets or sets the average point score.
        /// </summary>
        /// <value>
        /// The average point score.
        /// </value>
        public double? AveragePointScore
        {
            get => _averagePointScore;
            set
            {
                _averagePointScore = value;
                OnPropertyChanged(nameof(this.AveragePointScore));
            }
        }

        private double? _totalPointScore;
        /// <summary>
        /// Gets or sets the total point score.
        /// </summary>
        /// <value>
        /// The total point score.
        /// </value>
        public double? TotalPointScore
        {
            get => _totalPointScore;
            set
            {
                _totalPointScore = value;
                OnPropertyChanged(nameof(this.TotalPointScore));
            }
        }

        /// <summary>
        /// Color coding based on Letter grade
        /// </summary>
        private string _colorCoding;
        /// <summary>
        /// Stored as a string. AppColor maps it through ToAppColorCoding on every read and has no
        /// notification of its own.
        /// </summary>
        public string ColorCoding
        {
            get => _colorCoding;
            set
            {
                _colorCoding = value;
                OnPropertyChanged(nameof(this.ColorCoding));
            }
        }

        /// <summary>
        /// Color to highlight student row in grid
        /// </summary>
        private string _color;
        public string Color
        {
            get => _color;
            set
            {
                _color = value;
                OnPropertyChanged(nameof(this.Color));
            }
        }

        /// <summary>
        /// Three states, and not persisted. Null means the flag is not handled at all, which is
        /// different from false.
        /// </summary>
        private bool? _isUnsyncedBackToAdmissionPlus;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is unsynced back to admissions plus.
        /// This property is used at extracting students data in order to avoid resyncing data back to A+.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is unsynced back to admissions plus; otherwise, <c>false</c>.
        ///   <c>null</c> if not need to handle.
        /// </value>
        [NotMapped]
        public bool? IsUnsyncedBackToAdmissionPlus
        {
            get => _isUnsyncedBackToAdmissionPlus;
            set
            {
                _isUnsyncedBackToAdmissionPlus = value;
                OnPropertyChanged(nameof(this.IsUnsyncedBackToAdmissionPlus));
            }
        }

        private bool _isNewStudent;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is new student.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is new student; otherwise, <c>false</c>.
        /// </value>
        public bool IsNewStudent
        {
            get => _isNewStudent;
            set
            {
                _isNewStudent = value;
                OnPropertyChanged(nameof(this.IsNewStudent));
            }
        }

        private bool _isUpdated;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is updated.
        /// It can indicate that the student data, student property, student section, etc. have been updated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is updated; otherwise, <c>false</c>.
        /// </value>
        public bool IsUpdated
        {
            get => _isUpdated;
            set
            {
                _isUpdated = value;
                OnPropertyChanged(nameof(IsUpdated));
            }
        }

        /// <summary>
        /// Gets the application color.
        /// </summary>
        /// <value>
        /// The application color.
        /// </value>
        [NotMapped]
        public Enums.StudentColorCodings AppColor => this.ColorCoding.ToAppColorCoding();

        /// <summary>
        /// Gets or sets the property files.
        /// </summary>
        /// <value>
        /// The property files.
        /// </value>
        [NotMapped]
        public List<PropertyFile> PropertyFiles { get; set; }

        /// <summary>
        /// Gets the student age in years.
        /// </summary>
        /// <value>
        /// The student age in years.
        /// </value>
        [NotMapped]
        public string StudentAgeInYears
        {
            // Returns the whole years in parentheses, for example "(16)", and an empty string when
            // there is no birthday.
            get
            {
                if (!this.Birthday.HasValue)
                    return string.Empty;

                var today = DateTime.Today;
                // The year difference is reduced by one if this year's birthday has not yet been
                // reached. For example, born 2008-09-01 with today 2024-05-01: 16 minus 1 gives
                // 15.
                var age = today.Year - this.Birthday.Value.Year;
                // Go back to the year in which the person was born in case of a leap year
                if (this.Birthday.Value.Date > today.AddYears(-age)) age--;

                // A future birthday gives a negative age, which is clamped so the text shows
                // "(0)".
                var years = age < 0 ? 0 : age;
                return $"({years})";
            }
        }

        /// <summary>
        /// Gets the student detailed age.
        /// </summary>
        /// <value>
        /// The student detailed age.
        /// </value>
        [NotMapped]
        public string StudentDetailedAge
        {
            // Whole years and months between Birthday and today, worded for display. Days are only
            // given when the age is under one month.
            get
            {
                if (!this.Birthday.HasValue)
                    return "Birthday not set";

                var today = DateTime.Today;
                var birthday = this.Birthday.Value.Date;

                // Calculate age
                var years = today.Year - birthday.Year;
                // A month counts only once the day of the month has been reached. Born 03-20 with
                // today 05-10: 2 minus 1 gives 1 month.
                var months = today.Month - birthday.Month;
                if (today.Day - birthday.Day < 0)
                    months--;

                // A negative month count borrows a year. Born 2010-11-05 with today 2024-02-10: 14
                // years and -9 months becomes 13 years and 3 months.
                if (months < 0)
                {
                    years--;
                    months += 12;
                }

                // Handle edge cases
                if (years < 0)
                    return "Birthday in future";
                // Both birthday and today are midnight dates, so TotalDays is a whole number and
                // equals 0 only when the birthday is today.
                if (years == 0 && months == 0)
                {
                    var days = (today - birthday).TotalDays;
                    return days == 0 ? "Born today" : $"{(today - birthday).Days} days old";
                }
                if (years == 0)
                    return $"{months} months old";
                // Exact whole years drop the months part, so the output reads, for example, "12
                // years old".
                if (months == 0)
                    return $"{years} years old";

                return $"{years} years {months} months old";
            }
        }

        /// <summary>
        /// Gets or sets the photo.
        /// </summary>
        /// <value>
        /// The photo.
        /// </value>
        [NotMapped]
        [JsonIgnore]
        public Bitmap Photo { get; set; }

        /// <summary>
        /// Gets or sets the guardians.
        /// </summary>
        /// <value>
        /// The guardians.
        /// </value>
        [NotMapped]
        public List<Guardian> Guardians { get; set; }

        /// <summary>
        /// Gets or sets the siblings.
        /// </summary>
        /// <value>
        /// The siblings.
        /// </value>
        [NotMapped]
        public List<Sibling> Siblings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is internal.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is internal; otherwise, <c>false</c>.
        /// </value>
        public bool? Internal { get; set; }

        /// <summary>
        /// Gets or sets the created at.
        /// </summary>
        /// <value>
        /// The created at.
        /// </value>
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Gets or sets the updated at.
        /// </summary>
        /// <value>
        /// The updated at.
        /// </value>
        public DateTime? UpdatedAt { get; set; }

        private DateTime? _submittedAt;
        /// <summary>
        /// Gets or sets the submitted at.
        /// </summary>
        /// <value>
        /// The submitted at.
        /// </value>
        public DateTime? SubmittedAt
        {
            get => _submittedAt;
            set
            {
                _submittedAt = value;
                OnPropertyChanged(nameof(this.SubmittedAt));
            }
        }

        /// <summary>
        /// Gets or sets the admissions plus form group identifier.
        /// </summary>
        /// <value>
        /// The admissions plus form group identifier.
        /// </value>
        public string AdmissionsPlusFormGroupId { get; set; }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        /// <value>
        /// The full name.
        /// </value>
        [NotMapped]
        public string FullName => this.LegalForename + " " + this.LegalSurname;

        private bool? _needRecalculateData;
        /// <summary>
        /// Gets or sets a value indicating whether [need recalculate data].
        /// </summary>
        /// <value>
        /// <c>true</c> if [need recalculate data]; otherwise, <c>false</c>.
        /// </value>
        public bool? NeedRecalculateData
        {
            get => _needRecalculateData;
            set
            {
                _needRecalculateData = value;
                OnPropertyChanged(nameof(this.NeedRecalculateData));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [need re upload data].
        /// This property is only used in the Test Mode to detect whether
        /// the student data need to re-upload to A+ when A+ return OK
        /// and set this back to false when start uploading.
        /// </summary>
        /// <value>
        /// <c>true</c> if [need re upload data]; otherwise, <c>false</c>.
        /// </value>
        public bool? NeedReUploadData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [need rebind updated by teacher].
        /// </summary>
        /// <value>
        /// <c>true</c> if [need rebind updated by teacher]; otherwise, <c>false</c>.
        /// </value>
        public bool? NeedRebindUpdatedByTeacher { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [need rebind enrolled by teacher].
        /// </summary>
        /// <value>
        /// <c>true</c> if [need rebind enrolled by teacher]; otherwise, <c>false</c>.
        /// </value>
        public bool? NeedRebindEnrolledByTeacher { get; set; }

        /// <summary>
        /// Gets to log string.
        /// </summary>
        /// <value>
        /// To log string.
        /// </value>
        [NotMapped]
        public string ToLogString =>
            $"'{this.FullName}' (A+ ID: '{this.AdmissionsPlusId}', Live Sync ID: '{this.LiveSyncStudentId}', Email: '{this.Email}')";

        /// <summary>
        /// Calculates the age in years.
        /// </summary>
        /// <param name="dateOfBirth">The date of birth.</param>
        /// <returns></returns>
        private int? CalculateAgeInYears(DateTime? dateOfBirth)
        {
            // This mirrors the StudentAgeInYears calculation but returns a number. It returns null
            // when there is no date of birth, and 0 for a date in the future.
            if (!dateOfBirth.HasValue)
                return null;

            var today = DateTime.Today;
            var age = today.Year - dateOfBirth.Value.Year;
            // Go back to the year in which the person was born in case of a leap year
            if (dateOfBirth.Value.Date > today.AddYears(-age)) age--;

            age = age < 0 ? 0 : age;

            return age;
        }
    }
}
