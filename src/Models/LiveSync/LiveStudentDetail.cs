/*
 * Carries one student's application detail as read from JSON, with Json.NET binding each property
 * through the key in its JsonProperty attribute. The class does no work of its own: values are
 * kept as sent, with no defaults or validation beyond type binding. Nullable bool, int, double and
 * DateTime properties, and the string and list properties, stay null when their key is absent or
 * null, so readers must null-check. Many yes/no style answers are strings rather than bool, and
 * related facts are held in separate properties with nothing tying them together.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveStudentDetail
    {
        /// <summary>
        /// Both ids are strings, so code that matches them against other ids compares text, where
        /// "7" and "07" differ.
        /// </summary>
        [JsonProperty("id")]
        public string AdmissionsPlusStudentDetailId { get; set; }


        [JsonProperty("application_form_id")]
        public string AdmissionsPlusApplicationFormId { get; set; }


        [JsonProperty("first_name")]
        public string FirstName { get; set; }


        [JsonProperty("last_name")]
        public string LastName { get; set; }


        [JsonProperty("gender")]
        public string Gender { get; set; }


        /// <summary>
        /// Nullable, so an absent or null birthday leaves null rather than the DateTime.MinValue a
        /// plain DateTime would hold.
        /// </summary>
        [JsonProperty("birthday")]
        public DateTime? Birthday { get; set; }


        /// <summary>
        /// Year values such as current_year are strings, so ordering them is text-based: "9" sorts
        /// after "10" unless parsed first.
        /// </summary>
        [JsonProperty("current_year")]
        public string CurrentYear { get; set; }


        [JsonProperty("form_group_name")]
        public string FormGroupName { get; set; }


        [JsonProperty("former_surname")]
        public string FormerSurname { get; set; }


        /// <summary>
        /// Several values come with a matching source key (religion, traveller_gypsy,
        /// home_language, and further down ethnicity, first_language and service_child); each
        /// source is its own string with nothing linking it to its value.
        /// </summary>
        [JsonProperty("religion_source")]
        public string ReligionSource { get; set; }


        [JsonProperty("traveller_gypsy_source")]
        public string TravellerGypsySource { get; set; }


        [JsonProperty("traveller_gypsy")]
        public string TravellerGypsy { get; set; }


        [JsonProperty("home_language_source")]
        public string HomeLanguageSource { get; set; }


        [JsonProperty("year_of_entry")]
        public string YearOfEntry { get; set; }


        [JsonProperty("season_of_entry")]
        public string SeasonOfEntry { get; set; }


        [JsonProperty("subject_choices")]
        public string SubjectChoices { get; set; }


        /// <summary>
        /// The end date is declared before the start date and neither is checked against the other,
        /// so an end earlier than the start is stored as sent.
        /// </summary>
        [JsonProperty("part_time_end_date")]
        public DateTime? PartTimeEndDate { get; set; }


        [JsonProperty("part_time_start_date")]
        public DateTime? PartTimeStartDate { get; set; }


        [JsonProperty("postcode")]
        public string Postcode { get; set; }


        [JsonProperty("sen_status_short_name")]
        public string SenStatusShortName { get; set; }


        [JsonProperty("year_taught_in")]
        public string YearTaughtIn { get; set; }


        [JsonProperty("intake_group")]
        public string IntakeGroup { get; set; }


        [JsonProperty("admission_group")]
        public string AdmissionGroup { get; set; }


        [JsonProperty("custom_reference_status")]
        public string CustomReferenceStatus { get; set; }


        /// <summary>
        /// This is the first of several address shapes: address1, address2 and address3 further
        /// down, the paon, saon and locality keys, and the sub_building_name, building_name, street
        /// and post_town keys; all are independent strings and none is built from another.
        /// </summary>
        [JsonProperty("address1")]
        public string AddressLineOne { get; set; }


        [JsonProperty("address2")]
        public string AddressLineTwo { get; set; }


        [JsonProperty("borough")]
        public string Borough { get; set; }


        [JsonProperty("when_moved_in")]
        public DateTime? WhenMovedIn { get; set; }


        [JsonProperty("ethnicity")]
        public string Ethnicity { get; set; }


        [JsonProperty("ref_attachment")]
        public string RefAttachment { get; set; }


        [JsonProperty("religion")]
        public string Religion { get; set; }


        [JsonProperty("first_language")]
        public string FirstLanguage { get; set; }


        [JsonProperty("home_language")]
        public string HomeLanguage { get; set; }


        [JsonProperty("nationality")]
        public string Nationality { get; set; }


        [JsonProperty("country_of_birth")]
        public string CountryOfBirth { get; set; }


        /// <summary>
        /// Three states: true, false, or null when the key is absent or null.
        /// </summary>
        [JsonProperty("resident_uk_last_3yrs")]
        public bool? ResidentUkLastThreeYears { get; set; }


        /// <summary>
        /// These answer fields are strings, unlike the bool? fields elsewhere in the class, so the
        /// exact text sent is kept and any yes or no test must compare strings.
        /// </summary>
        [JsonProperty("living_independently")]
        public string LivingIndependently { get; set; }


        [JsonProperty("is_young_parent")]
        public string IsYoungParent { get; set; }


        [JsonProperty("have_medical_condition")]
        public string HaveMedicalCondition { get; set; }


        [JsonProperty("have_disability")]
        public string HaveDisability { get; set; }


        [JsonProperty("have_learning_difficulty")]
        public string HaveLearningDifficulty { get; set; }


        [JsonProperty("have_specific_dietary_need")]
        public string HaveSpecificDietaryNeed { get; set; }


        [JsonProperty("initial")]
        public string Initial { get; set; }


        [JsonProperty("paon")]
        public string Paon { get; set; }


        [JsonProperty("locality")]
        public string Locality { get; set; }


        [JsonProperty("saon")]
        public string Saon { get; set; }


        [JsonProperty("expected_year_group")]
        public string ExpectedYearGroup { get; set; }


        [JsonProperty("phone_work")]
        public string PhoneWork { get; set; }


        [JsonProperty("internal")]
        public bool? Internal { get; set; }


        [JsonProperty("is_young_carer")]
        public string IsYoungCarer { get; set; }


        [JsonProperty("resident_country")]
        public string ResidentCountry { get; set; }


        [JsonProperty("date_of_arrival")]
        public DateTime? DateOfArrival { get; set; }


        /// <summary>
        /// These numbers, plus unique_candidate_identifier and candidate_number further down, are
        /// separate strings; none is derived from another or checked for format.
        /// </summary>
        [JsonProperty("unique_learner_number")]
        public string UniqueLearnerNumber { get; set; }


        [JsonProperty("unique_pupil_number")]
        public string UniquePupilNumber { get; set; }


        [JsonProperty("unique_candidate_number")]
        public string UniqueCandidateNumber { get; set; }


        [JsonProperty("goal")]
        public string Goal { get; set; }


        [JsonProperty("hobbies")]
        public string Hobbies { get; set; }


        [JsonProperty("email")]
        public string Email { get; set; }


        [JsonProperty("avatar")]
        public string Avatar { get; set; }


        [JsonProperty("ref_attached")]
        public bool? RefAttached { get; set; }


        [JsonProperty("home_schooled")]
        public bool? HomeSchooled { get; set; }


        [JsonProperty("school_outside_uk")]
        public bool? SchoolOutsideUk { get; set; }


        [JsonProperty("school_detail")]
        public string SchoolDetail { get; set; }


        /// <summary>
        /// Kept as the raw number sent; the class maps no value to a named status, and
        /// application_status, withdrawal_by and number_of_exams follow the same pattern.
        /// </summary>
        [JsonProperty("enrolment_status")]
        public int? EnrolmentStatus { get; set; }


        /// <summary>
        /// An empty JSON array gives an empty list, while an absent or null key leaves null, so
        /// callers must check both cases.
        /// </summary>
        [JsonProperty("confirm_exam")]
        public List<string> ConfirmExams { get; set; }


        [JsonProperty("all_policies_agree")]
        public bool? AllPoliciesAgree { get; set; }


        [JsonProperty("gp_name")]
        public string GpName { get; set; }


        [JsonProperty("gp_contact")]
        public string GpContact { get; set; }


        [JsonProperty("gp_postcode")]
        public string GpPostcode { get; set; }


        /// <summary>
        /// EnrolledDate, SubmissionDate, OriginalSubmissionDate and WithdrawalAt are separate
        /// nullable dates with no order enforced between them.
        /// </summary>
        [JsonProperty("enrolled_date")]
        public DateTime? EnrolledDate { get; set; }


        [JsonProperty("university_note")]
        public string UniversityNote { get; set; }


        [JsonProperty("passport_required")]
        public bool? PassportRequired { get; set; }


        [JsonProperty("username")]
        public string Username { get; set; }


        [JsonProperty("application_status")]
        public int? ApplicationStatus { get; set; }


        [JsonProperty("date_of_baptism")]
        public DateTime? DateOfBaptism { get; set; }


        [JsonProperty("place_of_baptism")]
        public string PlaceOfBaptism { get; set; }


        [JsonProperty("reason_for_late_baptism")]
        public string ReasonForLateBaptism { get; set; }


        [JsonProperty("certificate_of_baptism")]
        public string CertificateOfBaptism { get; set; }


        /// <summary>
        /// SubmissionDate and OriginalSubmissionDate are held independently; neither is filled from
        /// the other when one is missing.
        /// </summary>
        [JsonProperty("submission_date")]
        public DateTime? SubmissionDate { get; set; }


        [JsonProperty("application_notes")]
        public string ApplicationNotes { get; set; }


        [JsonProperty("county")]
        public string County { get; set; }


        [JsonProperty("sub_building_name")]
        public string SubBuildingName { get; set; }


        [JsonProperty("street")]
        public string Street { get; set; }


        [JsonProperty("post_town")]
        public string PostTown { get; set; }


        [JsonProperty("building_name")]
        public string BuildingName { get; set; }


        [JsonProperty("unique_candidate_identifier")]
        public string UniqueCandidateIdentifier { get; set; }


        [JsonProperty("candidate_number")]
        public string CandidateNumber { get; set; }


        [JsonProperty("application_reference_number")]
        public string ApplicationReferenceNumber { get; set; }


        [JsonProperty("preferred_forename")]
        public string PreferredForename { get; set; }


        [JsonProperty("preferred_surname")]
        public string PreferredSurname { get; set; }


        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }


        [JsonProperty("service_child")]
        public string ServiceChild { get; set; }


        /// <summary>
        /// Paired with look_after_by_local_authority below; both are strings bound only by their
        /// attribute keys, so renaming the properties is harmless but editing the key strings is
        /// not.
        /// </summary>
        [JsonProperty("is_look_after_by_local_authority")]
        public string IsLookAfterByLocalAuthority { get; set; }


        [JsonProperty("look_after_by_local_authority")]
        public string LookAfterByLocalAuthority { get; set; }


        [JsonProperty("is_on_free_school_meal")]
        public string IsOnFreeSchoolMeal { get; set; }


        /// <summary>
        /// Each of these lists pairs with a string answer earlier in the class
        /// (have_specific_dietary_need, have_medical_condition, have_learning_difficulty,
        /// have_disability), but nothing ties them: a list can be null while its answer is set.
        /// </summary>
        [JsonProperty("specific_dietary_needs")]
        public List<string> SpecificDietaryNeeds { get; set; }


        /// <summary>
        /// The singular key medical_condition binds to a plural list, and medical_condition_txt
        /// below holds separate free text that is not derived from the list.
        /// </summary>
        [JsonProperty("medical_condition")]
        public List<string> MedicalConditions { get; set; }


        [JsonProperty("learning_difficulties")]
        public List<string> LearningDifficulties { get; set; }


        [JsonProperty("disability")]
        public List<string> Disabilities { get; set; }


        [JsonProperty("medical_condition_txt")]
        public string MedicalConditionText { get; set; }


        [JsonProperty("have_sen")]
        public string HaveSen { get; set; }


        [JsonProperty("type_of_sen")]
        public string TypeOfSen { get; set; }


        [JsonProperty("giving_consent")]
        public List<string> GivingConsents { get; set; }


        [JsonProperty("mode_of_travel")]
        public List<string> ModeOfTravels { get; set; }


        /// <summary>
        /// The list and additional_support_further_detail below are independent; free text can
        /// arrive with an empty or null list.
        /// </summary>
        [JsonProperty("received_or_receiving_support")]
        public List<string> ReceivedOrReceivingSupports { get; set; }


        [JsonProperty("additional_support_further_detail")]
        public string AdditionalSupportFurtherDetail { get; set; }


        /// <summary>
        /// The GP address is also held two ways: these building-to-county keys and gp_address1 to
        /// gp_address3 further down, plus gp_postcode earlier; nothing merges them.
        /// </summary>
        [JsonProperty("gp_sub_building_name")]
        public string GpSubBuildingName { get; set; }


        [JsonProperty("gp_building_name")]
        public string GpBuildingName { get; set; }


        [JsonProperty("gp_street")]
        public string GpStreet { get; set; }


        [JsonProperty("gp_post_town")]
        public string GpPostTown { get; set; }


        [JsonProperty("gp_county")]
        public string GpCounty { get; set; }


        [JsonProperty("number_of_exams")]
        public int? NumberOfExams { get; set; }


        [JsonProperty("ethnicity_source")]
        public string EthnicitySource { get; set; }


        [JsonProperty("applied_year_group")]
        public string AppliedYearGroup { get; set; }


        [JsonProperty("country")]
        public string Country { get; set; }


        [JsonProperty("first_language_source")]
        public string FirstLanguageSource { get; set; }


        [JsonProperty("service_child_source")]
        public string ServiceChildSource { get; set; }


        [JsonProperty("expected_term_of_entry")]
        public string ExpectedTermOfEntry { get; set; }


        [JsonProperty("status")]
        public string Status { get; set; }


        [JsonProperty("boarder_status")]
        public string BoarderStatus { get; set; }


        [JsonProperty("tier4_application")]
        public bool? Tier4Application { get; set; }


        /// <summary>
        /// The SEN start date, SenStatusShortName, HaveSen and TypeOfSen are separate values with
        /// no rule linking their presence.
        /// </summary>
        [JsonProperty("sen_status_start_date")]
        public DateTime? SenStatusStartDate { get; set; }


        [JsonProperty("is_part_time")]
        public bool? IsPartTime { get; set; }


        [JsonProperty("district")]
        public string District { get; set; }


        [JsonProperty("nhs_number")]
        public string NhsNumber { get; set; }


        /// <summary>
        /// Separate from year_of_entry, expected_year_group, applied_year_group and
        /// expected_term_of_entry; each is kept as its own string.
        /// </summary>
        [JsonProperty("expected_year_of_entry")]
        public string ExpectedYearOfEntry { get; set; }


        [JsonProperty("national_identity")]
        public string NationalIdentity { get; set; }


        [JsonProperty("original_submission_date")]
        public DateTime? OriginalSubmissionDate { get; set; }


        [JsonProperty("withdrawal_at")]
        public DateTime? WithdrawalAt { get; set; }


        [JsonProperty("gp_address1")]
        public string GpAddress1 { get; set; }


        [JsonProperty("gp_address2")]
        public string GpAddress2 { get; set; }


        [JsonProperty("gp_address3")]
        public string GpAddress3 { get; set; }


        [JsonProperty("mailing_point")]
        public bool? MailingPoint { get; set; }


        [JsonProperty("address3")]
        public string Address3 { get; set; }


        [JsonProperty("nationality_status")]
        public string NationalityStatus { get; set; }


        [JsonProperty("has_passport")]
        public bool? HasPassport { get; set; }


        /// <summary>
        /// Latitude and Longitude are nullable independently: {"latitude": 51.5} gives Latitude
        /// 51.5 and Longitude null, so code using a point must check both.
        /// </summary>
        [JsonProperty("latitude")]
        public double? Latitude { get; set; }


        [JsonProperty("longitude")]
        public double? Longitude { get; set; }


        [JsonProperty("occupation")]
        public string Occupation { get; set; }


        [JsonProperty("withdrawal_reason")]
        public string WithdrawalReason { get; set; }


        [JsonProperty("withdrawal_by")]
        public int? WithdrawalBy { get; set; }


        [JsonProperty("place_of_work")]
        public string PlaceOfWork { get; set; }


        [JsonProperty("job_title")]
        public string JobTitle { get; set; }


        [JsonProperty("ni_number")]
        public string NiNumber { get; set; }


        [JsonProperty("pupil_ref")]
        public string PupilRef { get; set; }


        [JsonProperty("birth_certificate")]
        public string BirthCertificate { get; set; }


        [JsonProperty("enrolled_by")]
        public string EnrolledBy { get; set; }


        /// <summary>
        /// Like the other lists, these trailing ones are null when their key is absent or null and
        /// empty for an empty JSON array.
        /// </summary>
        [JsonProperty("contactable_occasions")]
        public List<string> ContactableOccasions { get; set; }


        [JsonProperty("potential_sims_emails")]
        public List<string> PotentialSimsEmails { get; set; }


        [JsonProperty("arbor_mode_of_travels")]
        public List<string> ArborModeOfTravels { get; set; }


        [JsonProperty("tags")]
        public List<string> Tags { get; set; }
    }
}
