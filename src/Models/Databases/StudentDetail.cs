/*
 * Holds a student's admission record as a flat set of nullable scalar properties, plus eleven
 * string lists that are each stored as a JSON text column. Each list has one private field that
 * two properties share: a list property the mapping skips, and a ...Data string property that the
 * mapping stores. Reading a ...Data property serializes the field's current contents with
 * Json.NET, and setting it replaces the field through the inherited ToList. Because of this, a
 * list's stored text follows whichever of its two properties was written last, along with any
 * in-place edits made to the list since then.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A student's full A+ admission record, copied from LiveStudentDetail with the same names and types (its A+ id is
    /// the student's); list values are stored as JSON text in their ...Data columns.
    /// </summary>
    public class StudentDetail : BaseEntity
    {
        /// <summary>The student's AppId.</summary>
        public string StudentId { get; set; }

        /// <summary>
        /// Holds the application form's A+ id as plain text; the record keeps no navigation
        /// property to the form.
        /// </summary>
        public string AdmissionsPlusApplicationFormId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Gender { get; set; }

        /// <summary>
        /// Nullable, like every date here, so a missing value stays null rather than defaulting to
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? Birthday { get; set; }

        public string CurrentYear { get; set; }

        public string FormGroupName { get; set; }

        public string FormerSurname { get; set; }

        public string ReligionSource { get; set; }

        public string TravellerGypsySource { get; set; }

        public string TravellerGypsy { get; set; }

        public string HomeLanguageSource { get; set; }

        public string YearOfEntry { get; set; }

        public string SeasonOfEntry { get; set; }

        public string SubjectChoices { get; set; }

        public DateTime? PartTimeEndDate { get; set; }

        public DateTime? PartTimeStartDate { get; set; }

        public string Postcode { get; set; }

        public string SenStatusShortName { get; set; }

        public string YearTaughtIn { get; set; }

        public string IntakeGroup { get; set; }

        public string AdmissionGroup { get; set; }

        public string CustomReferenceStatus { get; set; }

        public string AddressLineOne { get; set; }

        public string AddressLineTwo { get; set; }

        public string Borough { get; set; }

        public DateTime? WhenMovedIn { get; set; }

        public string Ethnicity { get; set; }

        public string RefAttachment { get; set; }

        public string Religion { get; set; }

        public string FirstLanguage { get; set; }

        public string HomeLanguage { get; set; }

        public string Nationality { get; set; }

        public string CountryOfBirth { get; set; }

        /// <summary>
        /// Three states, as for every bool? in the class: true, false, or null for no answer.
        /// </summary>
        public bool? ResidentUkLastThreeYears { get; set; }

        /// <summary>
        /// Several yes/no-looking fields in this block are strings rather than bools, so they store
        /// whatever text is written and are not limited to true or false.
        /// </summary>
        public string LivingIndependently { get; set; }

        public string IsYoungParent { get; set; }

        public string HaveMedicalCondition { get; set; }

        public string HaveDisability { get; set; }

        public string HaveLearningDifficulty { get; set; }

        public string HaveSpecificDietaryNeed { get; set; }

        public string Initial { get; set; }

        public string Paon { get; set; }

        public string Locality { get; set; }

        public string Saon { get; set; }

        public string ExpectedYearGroup { get; set; }

        public string PhoneWork { get; set; }

        public bool? Internal { get; set; }

        public string IsYoungCarer { get; set; }

        public string ResidentCountry { get; set; }

        public DateTime? DateOfArrival { get; set; }

        public string UniqueLearnerNumber { get; set; }

        public string UniquePupilNumber { get; set; }

        public string UniqueCandidateNumber { get; set; }

        public string Goal { get; set; }

        public string Hobbies { get; set; }

        public string Email { get; set; }

        public string Avatar { get; set; }

        public bool? RefAttached { get; set; }

        public bool? HomeSchooled { get; set; }

        public bool? SchoolOutsideUk { get; set; }

        public string SchoolDetail { get; set; }

        public int? EnrolmentStatus { get; set; }

        /// <summary>
        /// This field is shared by ConfirmExams and ConfirmExamsData and starts as an empty list. A
        /// fresh record therefore serializes to "[]" and never to "null".
        /// </summary>
        private List<string> _confirmExams = new List<string>();
        /// <summary>
        /// The mapping skips this list; its contents reach storage only through ConfirmExamsData.
        /// </summary>
        [NotMapped]
        public List<string> ConfirmExams
        {
            // Returns the live list rather than a copy, so a caller's Add or Remove changes what
            // ConfirmExamsData serializes next.
            get => this._confirmExams;
            // A null assignment is replaced with a new empty list, so the getter never returns
            // null and callers need no null check before enumerating.
            set => this._confirmExams = value ?? new List<string>();
        }

        /// <summary>
        /// This is the stored column. It is computed on every read with no cached string, so it
        /// always matches the list at the moment of reading.
        /// </summary>
        public string ConfirmExamsData
        {
            get => JsonConvert.SerializeObject(this._confirmExams);
            // Replaces the field with the list ToList builds from the text. Any reference a caller
            // still holds to the old list is no longer linked to this record.
            set => this._confirmExams = ToList(value);
        }

        public bool? AllPoliciesAgree { get; set; }

        public string GpName { get; set; }

        public string GpContact { get; set; }

        public string GpPostcode { get; set; }

        public DateTime? EnrolledDate { get; set; }

        public string UniversityNote { get; set; }

        public bool? PassportRequired { get; set; }

        public string Username { get; set; }

        public int? ApplicationStatus { get; set; }

        public DateTime? DateOfBaptism { get; set; }

        public string PlaceOfBaptism { get; set; }

        public string ReasonForLateBaptism { get; set; }

        public string CertificateOfBaptism { get; set; }

        public DateTime? SubmissionDate { get; set; }

        public string ApplicationNotes { get; set; }

        public string County { get; set; }

        public string SubBuildingName { get; set; }

        public string Street { get; set; }

        public string PostTown { get; set; }

        public string BuildingName { get; set; }

        public string UniqueCandidateIdentifier { get; set; }

        public string CandidateNumber { get; set; }

        public string ApplicationReferenceNumber { get; set; }

        public string PreferredForename { get; set; }

        public string PreferredSurname { get; set; }

        public string MiddleName { get; set; }

        public string ServiceChild { get; set; }

        public string IsLookAfterByLocalAuthority { get; set; }

        public string LookAfterByLocalAuthority { get; set; }

        public string IsOnFreeSchoolMeal { get; set; }

        /// <summary>
        /// Same pairing as ConfirmExams: this field backs SpecificDietaryNeeds and
        /// SpecificDietaryNeedsData.
        /// </summary>
        private List<string> _specificDietaryNeeds = new List<string>();
        [NotMapped]
        public List<string> SpecificDietaryNeeds
        {
            get => this._specificDietaryNeeds;
            set => this._specificDietaryNeeds = value ?? new List<string>();
        }

        /// <summary>
        /// Serialized fresh on each read, so the stored text follows any in-place edit made to
        /// SpecificDietaryNeeds.
        /// </summary>
        public string SpecificDietaryNeedsData
        {
            get => JsonConvert.SerializeObject(this._specificDietaryNeeds);
            set => this._specificDietaryNeeds = ToList(value);
        }

        /// <summary>
        /// Backing field shared by MedicalConditions and MedicalConditionsData. It is kept apart
        /// from MedicalConditionText, which is a free-text string stored directly.
        /// </summary>
        private List<string> _medicalConditions = new List<string>();
        [NotMapped]
        public List<string> MedicalConditions
        {
            get => this._medicalConditions;
            set => this._medicalConditions = value ?? new List<string>();
        }

        public string MedicalConditionsData
        {
            get => JsonConvert.SerializeObject(this._medicalConditions);
            set => this._medicalConditions = ToList(value);
        }

        /// <summary>
        /// Backing field shared by LearningDifficulties and LearningDifficultiesData, following the
        /// same null-to-empty rule.
        /// </summary>
        private List<string> _learningDifficulties = new List<string>();
        [NotMapped]
        public List<string> LearningDifficulties
        {
            get => this._learningDifficulties;
            set => this._learningDifficulties = value ?? new List<string>();
        }

        public string LearningDifficultiesData
        {
            get => JsonConvert.SerializeObject(this._learningDifficulties);
            set => this._learningDifficulties = ToList(value);
        }

        /// <summary>
        /// Backing field shared by Disabilities and DisabilitiesData; HaveDisability is stored
        /// separately and is not derived from this list.
        /// </summary>
        private List<string> _disabilities = new List<string>();
        [NotMapped]
        public List<string> Disabilities
        {
            get => this._disabilities;
            set => this._disabilities = value ?? new List<string>();
        }

        public string DisabilitiesData
        {
            get => JsonConvert.SerializeObject(this._disabilities);
            set => this._disabilities = ToList(value);
        }

        public string MedicalConditionText { get; set; }

        public string HaveSen { get; set; }

        public string TypeOfSen { get; set; }

        /// <summary>
        /// Backing field shared by GivingConsents and GivingConsentsData.
        /// </summary>
        private List<string> _givingConsents = new List<string>();
        [NotMapped]
        public List<string> GivingConsents
        {
            get => this._givingConsents;
            set => this._givingConsents = value ?? new List<string>();
        }

        public string GivingConsentsData
        {
            get => JsonConvert.SerializeObject(this._givingConsents);
            set => this._givingConsents = ToList(value);
        }

        /// <summary>
        /// Backing field for ModeOfTravels. It is a separate list from ArborModeOfTravels, and the
        /// two are not kept in step by this class.
        /// </summary>
        private List<string> _modeOfTravels = new List<string>();
        [NotMapped]
        public List<string> ModeOfTravels
        {
            get => this._modeOfTravels;
            set => this._modeOfTravels = value ?? new List<string>();
        }

        public string ModeOfTravelsData
        {
            get => JsonConvert.SerializeObject(this._modeOfTravels);
            set => this._modeOfTravels = ToList(value);
        }

        /// <summary>
        /// Backing field shared by ReceivedOrReceivingSupports and its Data column;
        /// AdditionalSupportFurtherDetail below is a plain string beside it.
        /// </summary>
        private List<string> _receivedOrReceivingSupports = new List<string>();
        [NotMapped]
        public List<string> ReceivedOrReceivingSupports
        {
            get => this._receivedOrReceivingSupports;
            set => this._receivedOrReceivingSupports = value ?? new List<string>();
        }

        public string ReceivedOrReceivingSupportsData
        {
            get => JsonConvert.SerializeObject(this._receivedOrReceivingSupports);
            set => this._receivedOrReceivingSupports = ToList(value);
        }

        public string AdditionalSupportFurtherDetail { get; set; }

        public string GpSubBuildingName { get; set; }

        public string GpBuildingName { get; set; }

        public string GpStreet { get; set; }

        public string GpPostTown { get; set; }

        public string GpCounty { get; set; }

        /// <summary>
        /// Nullable count: null means no value was given, which is different from zero.
        /// </summary>
        public int? NumberOfExams { get; set; }

        public string EthnicitySource { get; set; }

        public string AppliedYearGroup { get; set; }

        public string Country { get; set; }

        public string FirstLanguageSource { get; set; }

        public string ServiceChildSource { get; set; }

        public string ExpectedTermOfEntry { get; set; }

        /// <summary>
        /// Free text; nothing in this class checks it against EnrolmentStatus or ApplicationStatus,
        /// which are separate nullable ints.
        /// </summary>
        public string Status { get; set; }

        public string BoarderStatus { get; set; }

        public bool? Tier4Application { get; set; }

        public DateTime? SenStatusStartDate { get; set; }

        public bool? IsPartTime { get; set; }

        public string District { get; set; }

        public string NhsNumber { get; set; }

        public string ExpectedYearOfEntry { get; set; }

        public string NationalIdentity { get; set; }

        public DateTime? OriginalSubmissionDate { get; set; }

        public DateTime? WithdrawalAt { get; set; }

        public string GpAddress1 { get; set; }

        public string GpAddress2 { get; set; }

        public string GpAddress3 { get; set; }

        public bool? MailingPoint { get; set; }

        public string Address3 { get; set; }

        public string NationalityStatus { get; set; }

        public bool? HasPassport { get; set; }

        /// <summary>
        /// Latitude and Longitude are independent nullable doubles, so either one may be null while
        /// the other is set.
        /// </summary>
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public string Occupation { get; set; }

        public string WithdrawalReason { get; set; }

        public int? WithdrawalBy { get; set; }

        public string PlaceOfWork { get; set; }

        public string JobTitle { get; set; }

        public string NiNumber { get; set; }

        public string PupilRef { get; set; }

        public string BirthCertificate { get; set; }

        public string EnrolledBy { get; set; }

        /// <summary>
        /// Backing field shared by ContactableOccasions and ContactableOccasionsData.
        /// </summary>
        private List<string> _contactableOccasions = new List<string>();
        [NotMapped]
        public List<string> ContactableOccasions
        {
            get => this._contactableOccasions;
            set => this._contactableOccasions = value ?? new List<string>();
        }

        public string ContactableOccasionsData
        {
            get => JsonConvert.SerializeObject(this._contactableOccasions);
            set => this._contactableOccasions = ToList(value);
        }

        /// <summary>
        /// Backing field shared by PotentialSimsEmails and PotentialSimsEmailsData; each entry is a
        /// string, and the class does not check its format.
        /// </summary>
        private List<string> _potentialSimsEmails = new List<string>();
        [NotMapped]
        public List<string> PotentialSimsEmails
        {
            get => this._potentialSimsEmails;
            set => this._potentialSimsEmails = value ?? new List<string>();
        }

        public string PotentialSimsEmailsData
        {
            get => JsonConvert.SerializeObject(this._potentialSimsEmails);
            set => this._potentialSimsEmails = ToList(value);
        }

        /// <summary>
        /// Backing field for ArborModeOfTravels, a second list separate from ModeOfTravels, each
        /// with its own Data column.
        /// </summary>
        private List<string> _arborModeOfTravels = new List<string>();
        [NotMapped]
        public List<string> ArborModeOfTravels
        {
            get => this._arborModeOfTravels;
            set => this._arborModeOfTravels = value ?? new List<string>();
        }

        public string ArborModeOfTravelsData
        {
            get => JsonConvert.SerializeObject(this._arborModeOfTravels);
            set => this._arborModeOfTravels = ToList(value);
        }

        /// <summary>
        /// Backing field shared by Tags and TagsData. Duplicate entries are kept as given and
        /// serialized in list order.
        /// </summary>
        private List<string> _tags = new List<string>();
        [NotMapped]
        public List<string> Tags
        {
            get => this._tags;
            set => this._tags = value ?? new List<string>();
        }

        /// <summary>
        /// Last of the stored list columns: the getter serializes the current tags, and the setter
        /// rebuilds the list through ToList.
        /// </summary>
        public string TagsData
        {
            get => JsonConvert.SerializeObject(this._tags);
            set => this._tags = ToList(value);
        }
    }
}
