/*
 * Copies student detail and course specific requirement records from the live Admissions+ data
 * into the local database. SyncStudentDetailData matches each live detail to a local student and
 * application form by Admissions+ id, then creates or updates the local StudentDetail. It also
 * rebuilds the StudentProperty rows flagged IsFromStudentDetails, using
 * LoadExtraStudentPropertyData and LoadStudentDetailData to turn each non-empty JSON-mapped field
 * into YAML text. SyncCourseSpecificRequirementData replaces all local course specific
 * requirements with the live ones whose course and specific requirement exist locally. Both
 * methods check Session.IsSyncing before starting, before each item and just before SaveChanges,
 * and a stop leaves this context's changes unsaved.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using static Common.Shared.SharedEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using YamlDotNet.Serialization;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : Common.ViewModels.BaseViewModel
    {
        /// <summary>
        /// Sync student detail data as per details in the updated version
        /// </summary>
        /// <param name="updatedLiveStudentDetails"></param>
        public void SyncStudentDetailData(List<LiveStudentDetail> updatedLiveStudentDetails)
        {
            // If there is no student details then stop the process
            if (updatedLiveStudentDetails.IsEmpty() || !Session.IsSyncing) return;

            // Declared outside the context so new details found anywhere in the loop can be staged
            // and then added in one AddRange after it.
            var studentDetailsToAdd = new List<StudentDetail>();

            try
            {
                // One context is used for the whole run, so the removals, updates and additions
                // are tracked together and written by the single SaveChanges at the end.
                using (var dbContext = new DbContext())
                {
                    // Load the student details, students, properties and application forms in the local database
                    var localStudentDetails = dbContext.Set<StudentDetail>().ToList();
                    // Whole tables are loaded into memory, so each lookup below is a linear scan
                    // over these lists. The cost grows with the number of live items times the
                    // number of local rows.
                    var localStudents = dbContext.Set<Student>().ToList();
                    // Used only to turn live field names into StudentProperty rows. A field
                    // becomes a row only when a Property with a matching Code exists.
                    var localProperties = dbContext.Set<Property>().ToList();
                    var localApplicationForms = dbContext.Set<ApplicationForm>().ToList();

                    // Remove the student properties previously created from student details
                    var studentPropertiesToAdd = new List<StudentProperty>();
                    // Every property flagged IsFromStudentDetails is selected, not only those of
                    // the details in this batch. Only the details processed below get their rows
                    // created again.
                    var studentPropertiesToDelete = dbContext.Set<StudentProperty>()
                        .Where(sp => sp.IsFromStudentDetails);
                    // This only marks the rows for deletion. Nothing is deleted until SaveChanges,
                    // so an early return keeps the old rows.
                    dbContext.Set<StudentProperty>().RemoveRange(studentPropertiesToDelete);

                    // Each item has its own try, so one bad record is logged and skipped while the
                    // rest of the batch carries on.
                    foreach (var updatedLiveStudentDetail in updatedLiveStudentDetails)
                    {
                        try
                        {
                            // Returning here leaves the method through the using block without
                            // SaveChanges. The pending removals and the staged lists are all
                            // discarded.
                            if (!Session.IsSyncing) return;

                            // Unique Admissions+ id is mandatory
                            if (updatedLiveStudentDetail.AdmissionsPlusStudentDetailId == null) continue;

                            // The student is matched on its own AdmissionsPlusId equal to the
                            // detail's Admissions+ id, so a student and its detail share that id.
                            // If ids repeat, the first match is used.
                            var localStudent = localStudents.FirstOrDefault(st =>
                                st.AdmissionsPlusId != null && updatedLiveStudentDetail.AdmissionsPlusStudentDetailId != null && st.AdmissionsPlusId == updatedLiveStudentDetail.AdmissionsPlusStudentDetailId);

                            // A live record with a null application form id matches no form and is
                            // skipped by the check below.
                            var localApplicationForm = localApplicationForms
                                .FirstOrDefault(af =>
                                af.AdmissionsPlusId != null && updatedLiveStudentDetail.AdmissionsPlusApplicationFormId != null && af.AdmissionsPlusId == updatedLiveStudentDetail.AdmissionsPlusApplicationFormId);

                            // Both the student and the form must exist locally. If either is
                            // missing, the item gets no detail and no property rows, and its old
                            // flagged rows have already been marked for removal.
                            if (localApplicationForm == null || localStudent == null) continue;

                            // Whether a local detail with the same Admissions+ id exists decides
                            // between creating a new one and updating the existing one.
                            var localStudentDetail = localStudentDetails
                                .FirstOrDefault(s => s.AdmissionsPlusId != null && updatedLiveStudentDetail.AdmissionsPlusStudentDetailId != null && s.AdmissionsPlusId == updatedLiveStudentDetail.AdmissionsPlusStudentDetailId);

                            if (localStudentDetail == null)
                            {
                                // Each live field is copied across, and list fields pass through
                                // CleanList. StudentId links to the matched student's AppId rather
                                // than its Admissions+ id.
                                var newStudentDetail = new StudentDetail
                                {
                                    AdmissionsPlusId = updatedLiveStudentDetail.AdmissionsPlusStudentDetailId,
                                    StudentId = localStudent?.AppId,
                                    AdmissionsPlusApplicationFormId = updatedLiveStudentDetail.AdmissionsPlusApplicationFormId,
                                    AddressLineOne = updatedLiveStudentDetail.AddressLineOne,
                                    AddressLineTwo = updatedLiveStudentDetail.AddressLineTwo,
                                    AllPoliciesAgree = updatedLiveStudentDetail.AllPoliciesAgree,
                                    ApplicationNotes = updatedLiveStudentDetail.ApplicationNotes,
                                    ApplicationReferenceNumber = updatedLiveStudentDetail.ApplicationReferenceNumber,
                                    Avatar = updatedLiveStudentDetail.Avatar,
                                    Borough = updatedLiveStudentDetail.Borough,
                                    BuildingName = updatedLiveStudentDetail.BuildingName,
                                    CandidateNumber = updatedLiveStudentDetail.CandidateNumber,
                                    ConfirmExams = updatedLiveStudentDetail.ConfirmExams.CleanList(),
                                    CountryOfBirth = updatedLiveStudentDetail.CountryOfBirth,
                                    County = updatedLiveStudentDetail.County,
                                    CurrentYear = updatedLiveStudentDetail.CurrentYear,
                                    DateOfArrival = updatedLiveStudentDetail.DateOfArrival,
                                    DateOfBaptism = updatedLiveStudentDetail.DateOfBaptism,
                                    EnrolledDate = updatedLiveStudentDetail.EnrolledDate,
                                    EnrolmentStatus = updatedLiveStudentDetail.EnrolmentStatus,
                                    Ethnicity = updatedLiveStudentDetail.Ethnicity,
                                    RefAttachment = updatedLiveStudentDetail.RefAttachment,
                                    FirstLanguage = updatedLiveStudentDetail.FirstLanguage,
                                    FirstName = updatedLiveStudentDetail.FirstName,
                                    Gender = updatedLiveStudentDetail.Gender,
                                    Birthday = updatedLiveStudentDetail.Birthday,
                                    FormGroupName = updatedLiveStudentDetail.FormGroupName,
                                    FormerSurname = updatedLiveStudentDetail.FormerSurname,
                                    ReligionSource = updatedLiveStudentDetail.ReligionSource,
                                    TravellerGypsySource = updatedLiveStudentDetail.TravellerGypsySource,
                                    TravellerGypsy = updatedLiveStudentDetail.TravellerGypsy,
                                    HomeLanguageSource = updatedLiveStudentDetail.HomeLanguageSource,
                                    YearOfEntry = updatedLiveStudentDetail.YearOfEntry,
                                    SeasonOfEntry = updatedLiveStudentDetail.SeasonOfEntry,
                                    SubjectChoices = updatedLiveStudentDetail.SubjectChoices,
                                    PartTimeEndDate = updatedLiveStudentDetail.PartTimeEndDate,
                                    SenStatusShortName = updatedLiveStudentDetail.SenStatusShortName,
                                    YearTaughtIn = updatedLiveStudentDetail.YearTaughtIn,
                                    IntakeGroup = updatedLiveStudentDetail.IntakeGroup,
                                    AdmissionGroup = updatedLiveStudentDetail.AdmissionGroup,
                                    CustomReferenceStatus = updatedLiveStudentDetail.CustomReferenceStatus,
                                    PartTimeStartDate = updatedLiveStudentDetail.PartTimeStartDate,
                                    Goal = updatedLiveStudentDetail.Goal,
                                    GpContact = updatedLiveStudentDetail.GpContact,
                                    GpName = updatedLiveStudentDetail.GpName,
                                    GpPostcode = updatedLiveStudentDetail.GpPostcode,
                                    Hobbies = updatedLiveStudentDetail.Hobbies,
                                    HomeLanguage = updatedLiveStudentDetail.HomeLanguage,
                                    HomeSchooled = updatedLiveStudentDetail.HomeSchooled,
                                    LastName = updatedLiveStudentDetail.LastName,
                                    SchoolOutsideUk = updatedLiveStudentDetail.SchoolOutsideUk,
                                    Nationality = updatedLiveStudentDetail.Nationality,
                                    PassportRequired = updatedLiveStudentDetail.PassportRequired,
                                    PlaceOfBaptism = updatedLiveStudentDetail.PlaceOfBaptism,
                                    PostTown = updatedLiveStudentDetail.PostTown,
                                    Postcode = updatedLiveStudentDetail.Postcode,
                                    ReasonForLateBaptism = updatedLiveStudentDetail.ReasonForLateBaptism,
                                    CertificateOfBaptism = updatedLiveStudentDetail.CertificateOfBaptism,
                                    RefAttached = updatedLiveStudentDetail.RefAttached,
                                    Religion = updatedLiveStudentDetail.Religion,
                                    ResidentCountry = updatedLiveStudentDetail.ResidentCountry,
                                    IsYoungParent = updatedLiveStudentDetail.IsYoungParent,
                                    HaveMedicalCondition = updatedLiveStudentDetail.HaveMedicalCondition,
                                    HaveDisability = updatedLiveStudentDetail.HaveDisability,
                                    HaveLearningDifficulty = updatedLiveStudentDetail.HaveLearningDifficulty,
                                    HaveSpecificDietaryNeed = updatedLiveStudentDetail.HaveSpecificDietaryNeed,
                                    Initial = updatedLiveStudentDetail.Initial,
                                    Paon = updatedLiveStudentDetail.Paon,
                                    Locality = updatedLiveStudentDetail.Locality,
                                    Saon = updatedLiveStudentDetail.Saon,
                                    ExpectedYearGroup = updatedLiveStudentDetail.ExpectedYearGroup,
                                    PhoneWork = updatedLiveStudentDetail.PhoneWork,
                                    Internal = updatedLiveStudentDetail.Internal,
                                    Email = updatedLiveStudentDetail.Email,
                                    ApplicationStatus = updatedLiveStudentDetail.ApplicationStatus,
                                    PreferredForename = updatedLiveStudentDetail.PreferredForename,
                                    PreferredSurname = updatedLiveStudentDetail.PreferredSurname,
                                    IsYoungCarer = updatedLiveStudentDetail.IsYoungCarer,
                                    LivingIndependently = updatedLiveStudentDetail.LivingIndependently,
                                    ResidentUkLastThreeYears = updatedLiveStudentDetail.ResidentUkLastThreeYears,
                                    SchoolDetail = updatedLiveStudentDetail.SchoolDetail,
                                    Street = updatedLiveStudentDetail.Street,
                                    SubBuildingName = updatedLiveStudentDetail.SubBuildingName,
                                    SubmissionDate = updatedLiveStudentDetail.SubmissionDate,
                                    UniqueCandidateIdentifier = updatedLiveStudentDetail.UniqueCandidateIdentifier,
                                    UniqueCandidateNumber = updatedLiveStudentDetail.UniqueCandidateNumber,
                                    UniqueLearnerNumber = updatedLiveStudentDetail.UniqueLearnerNumber,
                                    UniquePupilNumber = updatedLiveStudentDetail.UniquePupilNumber,
                                    UniversityNote = updatedLiveStudentDetail.UniversityNote,
                                    Username = updatedLiveStudentDetail.Username,
                                    WhenMovedIn = updatedLiveStudentDetail.WhenMovedIn,
                                    AdditionalSupportFurtherDetail = updatedLiveStudentDetail.AdditionalSupportFurtherDetail,
                                    Address3 = updatedLiveStudentDetail.Address3,
                                    AppliedYearGroup = updatedLiveStudentDetail.AppliedYearGroup,
                                    BoarderStatus = updatedLiveStudentDetail.BoarderStatus,
                                    Country = updatedLiveStudentDetail.Country,
                                    Disabilities = updatedLiveStudentDetail.Disabilities.CleanList(),
                                    District = updatedLiveStudentDetail.District,
                                    EthnicitySource = updatedLiveStudentDetail.EthnicitySource,
                                    ExpectedTermOfEntry = updatedLiveStudentDetail.ExpectedTermOfEntry,
                                    ExpectedYearOfEntry = updatedLiveStudentDetail.ExpectedYearOfEntry,
                                    FirstLanguageSource = updatedLiveStudentDetail.FirstLanguageSource,
                                    GivingConsents = updatedLiveStudentDetail.GivingConsents.CleanList(),
                                    GpAddress1 = updatedLiveStudentDetail.GpAddress1,
                                    GpAddress2 = updatedLiveStudentDetail.GpAddress2,
                                    GpAddress3 = updatedLiveStudentDetail.GpAddress3,
                                    GpBuildingName = updatedLiveStudentDetail.GpBuildingName,
                                    GpCounty = updatedLiveStudentDetail.GpCounty,
                                    GpPostTown = updatedLiveStudentDetail.GpPostTown,
                                    GpStreet = updatedLiveStudentDetail.GpStreet,
                                    GpSubBuildingName = updatedLiveStudentDetail.GpSubBuildingName,
                                    HasPassport = updatedLiveStudentDetail.HasPassport,
                                    HaveSen = updatedLiveStudentDetail.HaveSen,
                                    IsLookAfterByLocalAuthority = updatedLiveStudentDetail.IsLookAfterByLocalAuthority,
                                    IsOnFreeSchoolMeal = updatedLiveStudentDetail.IsOnFreeSchoolMeal,
                                    IsPartTime = updatedLiveStudentDetail.IsPartTime,
                                    Latitude = updatedLiveStudentDetail.Latitude,
                                    LearningDifficulties = updatedLiveStudentDetail.LearningDifficulties.CleanList(),
                                    Longitude = updatedLiveStudentDetail.Longitude,
                                    Occupation = updatedLiveStudentDetail.Occupation,
                                    WithdrawalReason = updatedLiveStudentDetail.WithdrawalReason,
                                    WithdrawalBy = updatedLiveStudentDetail.WithdrawalBy,
                                    PlaceOfWork = updatedLiveStudentDetail.PlaceOfWork,
                                    JobTitle = updatedLiveStudentDetail.JobTitle,
                                    NiNumber = updatedLiveStudentDetail.NiNumber,
                                    PupilRef = updatedLiveStudentDetail.PupilRef,
                                    BirthCertificate = updatedLiveStudentDetail.BirthCertificate,
                                    EnrolledBy = updatedLiveStudentDetail.EnrolledBy,
                                    ContactableOccasions = updatedLiveStudentDetail.ContactableOccasions.CleanList(),
                                    PotentialSimsEmails = updatedLiveStudentDetail.PotentialSimsEmails.CleanList(),
                                    ArborModeOfTravels = updatedLiveStudentDetail.ArborModeOfTravels.CleanList(),
                                    Tags = updatedLiveStudentDetail.Tags.CleanList(),
                                    LookAfterByLocalAuthority = updatedLiveStudentDetail.LookAfterByLocalAuthority,
                                    MailingPoint = updatedLiveStudentDetail.MailingPoint,
                                    MedicalConditionText = updatedLiveStudentDetail.MedicalConditionText,
                                    MedicalConditions = updatedLiveStudentDetail.MedicalConditions.CleanList(),
                                    MiddleName = updatedLiveStudentDetail.MiddleName,
                                    ModeOfTravels = updatedLiveStudentDetail.ModeOfTravels.CleanList(),
                                    NationalIdentity = updatedLiveStudentDetail.NationalIdentity,
                                    NationalityStatus = updatedLiveStudentDetail.NationalityStatus,
                                    NhsNumber = updatedLiveStudentDetail.NhsNumber,
                                    NumberOfExams = updatedLiveStudentDetail.NumberOfExams,
                                    OriginalSubmissionDate = updatedLiveStudentDetail.OriginalSubmissionDate,
                                    ReceivedOrReceivingSupports = updatedLiveStudentDetail.ReceivedOrReceivingSupports.CleanList(),
                                    SenStatusStartDate = updatedLiveStudentDetail.SenStatusStartDate,
                                    ServiceChild = updatedLiveStudentDetail.ServiceChild,
                                    ServiceChildSource = updatedLiveStudentDetail.ServiceChildSource,
                                    SpecificDietaryNeeds = updatedLiveStudentDetail.SpecificDietaryNeeds.CleanList(),
                                    Status = updatedLiveStudentDetail.Status,
                                    Tier4Application = updatedLiveStudentDetail.Tier4Application,
                                    TypeOfSen = updatedLiveStudentDetail.TypeOfSen,
                                    WithdrawalAt = updatedLiveStudentDetail.WithdrawalAt,
                                };

                                // The new detail is staged, not added to localStudentDetails. A
                                // repeat of the same id later in the batch does not find it and
                                // also creates a new detail.
                                studentDetailsToAdd.Add(newStudentDetail);
                            }
                            else UpdateStudentDetailData(localStudentDetail, updatedLiveStudentDetail, localStudent, localApplicationForm);

                            // Property rows are built for both new and updated details and keyed
                            // to the detail's Admissions+ id.
                            var extraStudentProperties = LoadExtraStudentPropertyData(updatedLiveStudentDetail, localProperties);
                            // These rows replace the flagged rows marked for removal earlier,
                            // since they carry the same IsFromStudentDetails flag.
                            studentPropertiesToAdd.AddRange(extraStudentProperties);
                        }
                        catch (Exception ex) { Log.Event($"Cannot sync live student detail Admissions+ Id '{updatedLiveStudentDetail.AdmissionsPlusStudentDetailId}'", ex, LogLevel.Error); }
                    }

                    // New details are added only after the loop, so nothing reaches the context
                    // for an item whose processing threw part way.
                    if (studentDetailsToAdd.IsNotEmpty()) dbContext.Set<StudentDetail>().AddRange(studentDetailsToAdd);

                    // Added in the same context as the earlier RemoveRange, so the old and new
                    // flagged rows change together at save time.
                    if (studentPropertiesToAdd.IsNotEmpty()) dbContext.Set<StudentProperty>().AddRange(studentPropertiesToAdd);

                    // A last check catches a stop requested after the loop finished. Returning
                    // here still discards every pending change.
                    if (!Session.IsSyncing) return;
                    // Removals, updates and additions are committed by this one call. An exception
                    // here is logged by the outer catch.
                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex) { Log.Event("Cannot update live student detail data back to the local database", ex, LogLevel.Error); }
        }

        /// <summary>
        /// Load extra student property data (few details of live student detail to be saved to student property)
        /// </summary>
        /// <param name="updatedLiveStudentDetail"></param>
        /// <param name="allProperties"></param>
        /// <returns></returns>
        private List<StudentProperty> LoadExtraStudentPropertyData(LiveStudentDetail updatedLiveStudentDetail, List<Property> allProperties)
        {
            // One StudentProperty row is built for each live field whose name matches a Property
            // code. An empty result is valid and adds nothing.
            var output = new List<StudentProperty>();

            // This returns JSON field name to YAML text, already without ids and empty values.
            var studentDetailsData = LoadStudentDetailData(updatedLiveStudentDetail);
            foreach (var studentDetail in studentDetailsData)
            {
                // Keys without a Property of the same Code are dropped, so only fields with a
                // configured property are stored.
                var matchedProperty = allProperties.FirstOrDefault(s => s.Code == studentDetail.Key);
                // Each row gets a fresh Guid, so rows from one run never match rows from an
                // earlier run. The blanket removal of flagged rows before the loop keeps them from
                // piling up. Model is "User" and IsFromStudentDetails is true, so the next sync
                // removes them again.
                if (matchedProperty != null) output.Add(new StudentProperty
                {
                    AdmissionsPlusId = Guid.NewGuid().ToString(),
                    Code = matchedProperty.Code,
                    ValueData = studentDetail.Value.ToString(),
                    AdmissionsPlusModelId = updatedLiveStudentDetail.AdmissionsPlusStudentDetailId,
                    AdmissionsPlusPropertyId = matchedProperty.AdmissionsPlusId,
                    Model = "User",
                    IsFromStudentDetails = true,
                });
            }

            // The caller adds these rows to its own list, and they are saved only if the sync
            // reaches SaveChanges.
            return output;
        }

        /// <summary>
        /// Load student detail data
        /// </summary>
        /// <param name="updatedLiveStudentDetail"></param>
        public Dictionary<string, object> LoadStudentDetailData(LiveStudentDetail updatedLiveStudentDetail)
        {
            // A null detail returns an empty dictionary, so callers get no property rows rather
            // than an exception.
            var output = new Dictionary<string, object>();
            if (updatedLiveStudentDetail == null) return output;

            // Only public instance properties that carry a Newtonsoft JsonProperty attribute are
            // read. Any other property of the live model is ignored.
            var studentDetailInfos = updatedLiveStudentDetail.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>() != null).ToList();
            // Each kept property yields at most one entry, keyed by its JSON name.
            foreach (var studentDetailInfo in studentDetailInfos)
            {
                var jsonProperties = studentDetailInfo.GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>();
                // When the attribute gives no name, the property's own name is used as the key.
                var columnName = jsonProperties?.PropertyName ?? studentDetailInfo.Name;

                // The record's own id and its application form id are links, not detail values, so
                // they never become property rows.
                if (columnName == "id" || columnName == "application_form_id") continue;
                // The value is read by reflection from this live instance.
                var columnValue = studentDetailInfo.GetValue(updatedLiveStudentDetail);
                // Null values produce no entry, so the matching property row is simply absent
                // rather than stored empty.
                if (columnValue == null) continue;
                // Empty strings are skipped the same way.
                if (columnValue is string strValue && strValue.IsNullOrEmpty()) continue;
                // Empty arrays and lists are skipped too, so an empty selection stores nothing.
                if (columnValue is string[] strArrData && strArrData.IsEmpty()) continue;
                if (columnValue is IEnumerable<string> strListData && strListData.IsEmpty()) continue;

                // A DateTime? that has a value boxes to a DateTime, so nullable dates are caught
                // here as well. For 5 March 2020 the text becomes "05-03-2020" before serializing.
                if (columnValue is DateTime dateTimeValue)
                {
                    // A serializer with default YamlDotNet settings is built for each value.
                    var serializer = new SerializerBuilder().Build();
                    // The stored value is the YAML form of the formatted string, not the date, so
                    // dates are kept as day-month-year text.
                    var yamlData = serializer.Serialize(dateTimeValue.ToString("dd-MM-yyyy"));

                    // The indexer overwrites rather than throws, so if two properties share a JSON
                    // name, the one read later wins.
                    output[columnName] = yamlData;
                    // This skips the generic path below, which would otherwise serialize the
                    // DateTime itself.
                    continue;
                }

                // Any other non-empty value, such as a bool, number or string list, goes through a
                // default serializer.
                var serializer2 = new SerializerBuilder().Build();
                // A list becomes YAML sequence text and a scalar becomes its YAML scalar text.
                // That text is what ends up in ValueData.
                var yamlData2 = serializer2.Serialize(columnValue);

                // As with dates, a repeated key keeps the later value.
                output[columnName] = yamlData2;
            }

            // Keys are JSON names and values are YAML strings, ready to be matched against
            // Property codes by the caller.
            return output;
        }

        /// <summary>
        /// Sync course specific requirement data as per details in the updated version
        /// </summary>
        /// <param name="updatedLiveCourseSpecificRequirements"></param>
        public void SyncCourseSpecificRequirementData(List<LiveCourseSpecificRequirement> updatedLiveCourseSpecificRequirements)
        {
            // If there is no course specific requirement then stop the process
            if (updatedLiveCourseSpecificRequirements.IsEmpty() || !Session.IsSyncing) return;

            // An empty batch returned above, so the local rows are kept. A non-empty batch whose
            // items are all skipped clears every local row at the end.
            var courseSpecificRequirementToAdd = new List<CourseSpecificRequirement>();

            // Any failure outside the per-item try, including the dictionary building below, is
            // logged, and nothing is saved.
            try
            {
                // One context tracks both the full removal and the additions, so they are
                // committed together.
                using (var dbContext = new DbContext())
                {
                    // Load the course specific requirements, courses and specific requirements in the local database
                    var localCourseSpecificRequirements = dbContext.Set<CourseSpecificRequirement>().ToList();
                    // Used only to check that a referenced course exists locally.
                    var localCourses = dbContext.Set<Course>().ToList();
                    // Used only to check that a referenced specific requirement exists locally.
                    var localSpecificRequirements = dbContext.Set<SpecificRequirement>().ToList();

                    // Keyed by Admissions+ id for constant-time membership checks, with blank ids
                    // left out. ToDictionary throws on a repeated id, which sends the whole run to
                    // the outer catch.
                    var mappedLocalCourses = localCourses.Where(c => !c.AdmissionsPlusId.IsNullOrWhiteSpace()).ToDictionary(c => c.AdmissionsPlusId, c => c);
                    // Built the same way for specific requirements, with the same rule on blank
                    // and repeated ids.
                    var mappedLocalSpecificRequirements = localSpecificRequirements.Where(sr => !sr.AdmissionsPlusId.IsNullOrWhiteSpace()).ToDictionary(sr => sr.AdmissionsPlusId, sr => sr);

                    // Each live row is checked alone, and the surviving rows are collected for one
                    // AddRange after the loop.
                    foreach (var updatedLiveCourseSpecificRequirement in updatedLiveCourseSpecificRequirements)
                    {
                        // A failure on one row is logged and that row is left out of the rebuilt
                        // set.
                        try
                        {
                            // Returning here comes before the RemoveRange, so no local rows are
                            // touched.
                            if (!Session.IsSyncing) return;

                            var courseSpecificRequirementAPId = updatedLiveCourseSpecificRequirement.AdmissionsPlusCourseSpecificRequirementId;
                            var courseAPId = updatedLiveCourseSpecificRequirement.AdmissionsPlusCourseId;
                            var specificRequirementAPId = updatedLiveCourseSpecificRequirement.AdmissionsPlusSpecificRequirementId;

                            // All three Admissions+ ids must be non-blank, or the row is skipped.
                            if (courseSpecificRequirementAPId.IsNullOrWhiteSpace() || courseAPId.IsNullOrWhiteSpace() || specificRequirementAPId.IsNullOrWhiteSpace()) continue;
                            // Both the course and the specific requirement must exist locally.
                            // Otherwise the row is skipped and, after the full replace below, has
                            // no local copy.
                            if (!mappedLocalCourses.ContainsKey(courseAPId) || !mappedLocalSpecificRequirements.ContainsKey(specificRequirementAPId)) continue;

                            // The new row holds only Admissions+ ids, not local keys. Repeated
                            // live ids in one batch produce repeated rows.
                            var newCourseSpecificRequirement = new CourseSpecificRequirement
                            {
                                AdmissionsPlusId = courseSpecificRequirementAPId,
                                AdmissionsPlusCourseId = courseAPId,
                                AdmissionsPlusSpecificRequirementId = specificRequirementAPId,
                            };

                            // Staged in memory and handed to the context only after the loop.
                            courseSpecificRequirementToAdd.Add(newCourseSpecificRequirement);
                        }
                        catch (Exception ex) { Log.Event($"Cannot sync live course specific requirement Admissions+ Id '{updatedLiveCourseSpecificRequirement.AdmissionsPlusCourseSpecificRequirementId}'", ex, LogLevel.Error); }
                    }

                    // Sync the course specific requirement with the local database
                    dbContext.Set<CourseSpecificRequirement>().RemoveRange(localCourseSpecificRequirements);
                    // Together with the removal of every local row, this replaces the table with
                    // the rows that passed the checks above, and nothing is merged.
                    dbContext.Set<CourseSpecificRequirement>().AddRange(courseSpecificRequirementToAdd);

                    // A stop requested at this point still discards both the removal and the
                    // additions.
                    if (!Session.IsSyncing) return;
                    // The removal of old rows and the insertion of new ones are written by this
                    // single call.
                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex) { Log.Event("Cannot update live course specific requirement data back to the local database", ex, LogLevel.Error); }
        }
    }
}
