/*
 * Maps one page of enrolment settings from the live-sync JSON, with one settings record per
 * application form. Most switches and limits are nullable, so a key that is missing or null stays
 * null instead of taking a default. The non-nullable bools read as false when their key is
 * missing. Several property names differ from their JSON keys, and only the key string decides
 * what gets bound.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AdmissionsPlus.Models.LiveSync
{
    public class LiveEnrolmentSettings
    {
        [JsonProperty("page")]
        public int CurrentPage { get; set; }

        [JsonProperty("total_page")]
        public int TotalPages { get; set; }

        [JsonProperty("total_records")]
        public int TotalRecords { get; set; }

        [JsonProperty("data")]
        public List<LiveEnrolmentSetting> UpdatedEnrolmentSettings { get; set; }
    }

    public class LiveEnrolmentSetting
    {
        [JsonProperty("id")]
        public string LiveSyncEnrolmentSettingId { get; set; }

        /// <summary>
        /// Ties the settings record to one application form by that form's Admissions+ id.
        /// </summary>
        [JsonProperty("aplus_application_form_id")]
        public string AdmissionsPlusApplicationFormId { get; set; }

        [JsonProperty("internal_restrict_apply_by_entry_requirement_by_teacher")]
        public bool? InternalRestrictApplyByEntryRequirementByTeacher { get; set; }

        [JsonProperty("external_restrict_apply_by_entry_requirement_by_teacher")]
        public bool? ExternalRestrictApplyByEntryRequirementByTeacher { get; set; }

        /// <summary>
        /// Bound to "restrict_apply_by_blocks"; the property name does not match the key, so search
        /// by the key when tracing this value.
        /// </summary>
        [JsonProperty("restrict_apply_by_blocks")]
        public bool? IsSubjectClashPrevented { get; set; }

        [JsonProperty("cap_on_applicants_to_enrol_per_subject")]
        public bool? CapOnApplicantsToEnrolPerSubject { get; set; }

        /// <summary>
        /// Filled from "reserve_subject_popup_message", so the JSON speaks of subjects where the
        /// property speaks of courses.
        /// </summary>
        [JsonProperty("reserve_subject_popup_message")]
        public string ReserveCoursePopupMessage { get; set; }

        /// <summary>
        /// The maximum comes from "learning_hours_limit" and the minimum from
        /// "recommend_learning_hours". Both are int?, so either one may be unset.
        /// </summary>
        [JsonProperty("learning_hours_limit")]
        public int? MaximumLearningHours { get; set; }

        [JsonProperty("recommend_learning_hours")]
        public int? MinimumLearningHours { get; set; }

        /// <summary>
        /// The subject counts map onto the Maximum and MinimumRequiredCourses properties. A null
        /// value means the key was missing or null, not zero.
        /// </summary>
        [JsonProperty("maximum_subjects_per_student")]
        public int? MaximumRequiredCourses { get; set; }

        [JsonProperty("minimum_subjects_per_student")]
        public int? MinimumRequiredCourses { get; set; }

        /// <summary>
        /// Non-nullable, so a missing key reads as false. Under Newtonsoft's default settings, a
        /// JSON null here fails deserialization.
        /// </summary>
        [JsonProperty("form_group_selection_is_compulsory_during_enrolment")]
        public bool IsFormGroupRequired { get; set; }

        /// <summary>
        /// Filled from "available_courses_ids"; the property name does not echo that key. The list
        /// stays null when the key is absent.
        /// </summary>
        [JsonProperty("available_courses_ids")]
        public List<string> MinimumSelectionCourseIds { get; set; }

        [JsonProperty("calculated_aps_categories")]
        public List<string> CalculatedApsCategories { get; set; }

        /// <summary>
        /// Like IsFormGroupRequired, this bool has no null state, so a missing key reads as false.
        /// It sits apart from the nullable CapOnApplicantsToEnrolPerSubject above, which is bound
        /// to a different key.
        /// </summary>
        [JsonProperty("cap_on_applicants_per_subject")]
        public bool IsEnableCapOnApplicantsPerSubject { get; set; }

        [JsonProperty("calculate_aps_based_on_all_grade")]
        public bool? CalculateApsBasedOnAllGrade { get; set; }

        [JsonProperty("number_of_calculated_grades")]
        public int? NumberOfCalculatedGrades { get; set; }

        [JsonProperty("overwrite_student_grades_with_the_referees_grades")]
        public bool? OverwriteStudentGradesWithTheRefereesGrades { get; set; }

        [JsonProperty("enable_offer_course_listing")]
        public bool? IsEnabledOfferListing { get; set; }

        /// <summary>
        /// Both APS thresholds are double?, so fractional scores are kept and an unset threshold
        /// stays null.
        /// </summary>
        [JsonProperty("minimum_average_aps_score_required")]
        public double? MinimumAverageApsScoreRequired { get; set; }

        [JsonProperty("minimum_total_aps_score_required")]
        public double? MinimumTotalApsScoreRequired { get; set; }

        [JsonProperty("get_students_to_submit_reserve_subject")]
        public bool? IsEnabledReserveList { get; set; }

        /// <summary>
        /// Reserve-subject limits are bound under the Reserve*Courses names, which pair with
        /// IsEnabledReserveList above.
        /// </summary>
        [JsonProperty("maximum_number_of_reserve_subjects")]
        public int? MaximumRequiredReserveCourses { get; set; }

        [JsonProperty("minimum_number_of_reserve_subjects")]
        public int? MinimumRequiredReserveCourses { get; set; }

        [JsonProperty("required_number_of_subjects")]
        public int? RequiredNumberOfCourses { get; set; }

        [JsonProperty("internal_prevent_clashing_of_reserve_and_main_subjects")]
        public bool? InternalPreventClashingOfReserveAndMainCourses { get; set; }

        [JsonProperty("external_prevent_clashing_of_reserve_and_main_subjects")]
        public bool? ExternalPreventClashingOfReserveAndMainCourses { get; set; }

        /// <summary>
        /// The embargo window comes from the "limited_user_start_time" and "limited_user_end_time"
        /// keys. Either end may be null.
        /// </summary>
        [JsonProperty("limited_user_start_time")]
        public DateTime? EmbargoStartTime { get; set; }

        [JsonProperty("flagged_specific_requirement_ids")]
        public List<string> FlaggedSpecificRequirementIds { get; set; }

        [JsonProperty("limited_user_end_time")]
        public DateTime? EmbargoEndTime { get; set; }

        /// <summary>
        /// The staff type and staff id list come from the "enrolment_staff_management_*" keys, not
        /// from keys named for an embargo.
        /// </summary>
        [JsonProperty("enrolment_staff_management_type")]
        public string EmbargoStaffType { get; set; }

        [JsonProperty("enrolment_staff_users_management")]
        public List<string> EmbargoStaffIds { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
