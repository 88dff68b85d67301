/*
 * Copies records from a live sync source into the local database through a fresh DbContext for
 * each sync method. Courses are replaced wholesale, application forms are matched and then updated
 * or inserted, and student detail fields are copied onto an existing entity. Each sync method
 * checks Session.IsSyncing before it starts, before each record and again just before SaveChanges,
 * so clearing that flag makes the method return and dispose the context without saving. A failure
 * on one record is logged and that record is skipped; a failure outside the loop is logged and the
 * whole batch is dropped. Courses are kept only when their application form is already stored, so
 * application forms must be synced and saved before courses.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Overwrites the local student detail with the live record's values, one field at a time.
        /// Every assignment is unconditional, so a null or empty value in the live record replaces
        /// whatever the local entity held. Nothing here saves: the changes reach the database only
        /// if the caller's context tracks existingStudentDetail and then saves.
        /// </summary>
        private void UpdateStudentDetailData(StudentDetail existingStudentDetail, LiveStudentDetail updatedLiveStudentDetail, Student existingStudent, ApplicationForm existingApplicationForm)
        {
            // The local entity keeps the live record's student-detail id as its AdmissionsPlusId,
            // which links the two records on later syncs.
            existingStudentDetail.AdmissionsPlusId = updatedLiveStudentDetail.AdmissionsPlusStudentDetailId;
            // The student link comes from the local Student's AppId, not from an id in the live
            // record. When existingStudent is null, the null-conditional sets StudentId to null
            // instead of throwing.
            existingStudentDetail.StudentId = existingStudent?.AppId;
            existingStudentDetail.AdmissionsPlusApplicationFormId = updatedLiveStudentDetail.AdmissionsPlusApplicationFormId;
            existingStudentDetail.AddressLineOne = updatedLiveStudentDetail.AddressLineOne;
            existingStudentDetail.AddressLineTwo = updatedLiveStudentDetail.AddressLineTwo;
            existingStudentDetail.AllPoliciesAgree = updatedLiveStudentDetail.AllPoliciesAgree;
            existingStudentDetail.ApplicationNotes = updatedLiveStudentDetail.ApplicationNotes;
            existingStudentDetail.ApplicationReferenceNumber = updatedLiveStudentDetail.ApplicationReferenceNumber;
            existingStudentDetail.Avatar = updatedLiveStudentDetail.Avatar;
            existingStudentDetail.Borough = updatedLiveStudentDetail.Borough;
            existingStudentDetail.BuildingName = updatedLiveStudentDetail.BuildingName;
            existingStudentDetail.CandidateNumber = updatedLiveStudentDetail.CandidateNumber;
            // List-valued fields go through CleanList rather than being assigned directly. The
            // same pattern is used for Disabilities, GivingConsents, MedicalConditions,
            // ModeOfTravels, Tags and the other collection fields below.
            existingStudentDetail.ConfirmExams = updatedLiveStudentDetail.ConfirmExams.CleanList();
            existingStudentDetail.CountryOfBirth = updatedLiveStudentDetail.CountryOfBirth;
            existingStudentDetail.County = updatedLiveStudentDetail.County;
            existingStudentDetail.CurrentYear = updatedLiveStudentDetail.CurrentYear;
            existingStudentDetail.DateOfArrival = updatedLiveStudentDetail.DateOfArrival;
            existingStudentDetail.DateOfBaptism = updatedLiveStudentDetail.DateOfBaptism;
            existingStudentDetail.EnrolledDate = updatedLiveStudentDetail.EnrolledDate;
            existingStudentDetail.EnrolmentStatus = updatedLiveStudentDetail.EnrolmentStatus;
            existingStudentDetail.Ethnicity = updatedLiveStudentDetail.Ethnicity;
            existingStudentDetail.RefAttachment = updatedLiveStudentDetail.RefAttachment;
            existingStudentDetail.FirstLanguage = updatedLiveStudentDetail.FirstLanguage;
            existingStudentDetail.FirstName = updatedLiveStudentDetail.FirstName;
            existingStudentDetail.Gender = updatedLiveStudentDetail.Gender;
            existingStudentDetail.Birthday = updatedLiveStudentDetail.Birthday;
            existingStudentDetail.FormGroupName = updatedLiveStudentDetail.FormGroupName;
            existingStudentDetail.FormerSurname = updatedLiveStudentDetail.FormerSurname;
            existingStudentDetail.ReligionSource = updatedLiveStudentDetail.ReligionSource;
            existingStudentDetail.TravellerGypsySource = updatedLiveStudentDetail.TravellerGypsySource;
            existingStudentDetail.TravellerGypsy = updatedLiveStudentDetail.TravellerGypsy;
            existingStudentDetail.HomeLanguageSource = updatedLiveStudentDetail.HomeLanguageSource;
            existingStudentDetail.YearOfEntry = updatedLiveStudentDetail.YearOfEntry;
            existingStudentDetail.SeasonOfEntry = updatedLiveStudentDetail.SeasonOfEntry;
            existingStudentDetail.SubjectChoices = updatedLiveStudentDetail.SubjectChoices;
            existingStudentDetail.PartTimeEndDate = updatedLiveStudentDetail.PartTimeEndDate;
            existingStudentDetail.SenStatusShortName = updatedLiveStudentDetail.SenStatusShortName;
            existingStudentDetail.YearTaughtIn = updatedLiveStudentDetail.YearTaughtIn;
            existingStudentDetail.IntakeGroup = updatedLiveStudentDetail.IntakeGroup;
            existingStudentDetail.AdmissionGroup = updatedLiveStudentDetail.AdmissionGroup;
            existingStudentDetail.CustomReferenceStatus = updatedLiveStudentDetail.CustomReferenceStatus;
            existingStudentDetail.PartTimeStartDate = updatedLiveStudentDetail.PartTimeStartDate;
            existingStudentDetail.Goal = updatedLiveStudentDetail.Goal;
            existingStudentDetail.GpContact = updatedLiveStudentDetail.GpContact;
            existingStudentDetail.GpName = updatedLiveStudentDetail.GpName;
            existingStudentDetail.GpPostcode = updatedLiveStudentDetail.GpPostcode;
            existingStudentDetail.Hobbies = updatedLiveStudentDetail.Hobbies;
            existingStudentDetail.HomeLanguage = updatedLiveStudentDetail.HomeLanguage;
            existingStudentDetail.HomeSchooled = updatedLiveStudentDetail.HomeSchooled;
            existingStudentDetail.LastName = updatedLiveStudentDetail.LastName;
            existingStudentDetail.SchoolOutsideUk = updatedLiveStudentDetail.SchoolOutsideUk;
            existingStudentDetail.Nationality = updatedLiveStudentDetail.Nationality;
            existingStudentDetail.PassportRequired = updatedLiveStudentDetail.PassportRequired;
            existingStudentDetail.PlaceOfBaptism = updatedLiveStudentDetail.PlaceOfBaptism;
            existingStudentDetail.PostTown = updatedLiveStudentDetail.PostTown;
            existingStudentDetail.Postcode = updatedLiveStudentDetail.Postcode;
            existingStudentDetail.ReasonForLateBaptism = updatedLiveStudentDetail.ReasonForLateBaptism;
            existingStudentDetail.CertificateOfBaptism = updatedLiveStudentDetail.CertificateOfBaptism;
            existingStudentDetail.RefAttached = updatedLiveStudentDetail.RefAttached;
            existingStudentDetail.Religion = updatedLiveStudentDetail.Religion;
            existingStudentDetail.ResidentCountry = updatedLiveStudentDetail.ResidentCountry;
            existingStudentDetail.ResidentUkLastThreeYears = updatedLiveStudentDetail.ResidentUkLastThreeYears;
            existingStudentDetail.LivingIndependently = updatedLiveStudentDetail.LivingIndependently;
            existingStudentDetail.IsYoungParent = updatedLiveStudentDetail.IsYoungParent;
            existingStudentDetail.IsYoungCarer = updatedLiveStudentDetail.IsYoungCarer;
            existingStudentDetail.HaveMedicalCondition = updatedLiveStudentDetail.HaveMedicalCondition;
            existingStudentDetail.HaveDisability = updatedLiveStudentDetail.HaveDisability;
            existingStudentDetail.HaveLearningDifficulty = updatedLiveStudentDetail.HaveLearningDifficulty;
            existingStudentDetail.HaveSpecificDietaryNeed = updatedLiveStudentDetail.HaveSpecificDietaryNeed;
            existingStudentDetail.Initial = updatedLiveStudentDetail.Initial;
            existingStudentDetail.Paon = updatedLiveStudentDetail.Paon;
            existingStudentDetail.Locality = updatedLiveStudentDetail.Locality;
            existingStudentDetail.Saon = updatedLiveStudentDetail.Saon;
            existingStudentDetail.ExpectedYearGroup = updatedLiveStudentDetail.ExpectedYearGroup;
            existingStudentDetail.PhoneWork = updatedLiveStudentDetail.PhoneWork;
            existingStudentDetail.Internal = updatedLiveStudentDetail.Internal;
            existingStudentDetail.Email = updatedLiveStudentDetail.Email;
            existingStudentDetail.ApplicationStatus = updatedLiveStudentDetail.ApplicationStatus;
            existingStudentDetail.PreferredForename = updatedLiveStudentDetail.PreferredForename;
            existingStudentDetail.PreferredSurname = updatedLiveStudentDetail.PreferredSurname;
            existingStudentDetail.SchoolDetail = updatedLiveStudentDetail.SchoolDetail;
            existingStudentDetail.Street = updatedLiveStudentDetail.Street;
            existingStudentDetail.SubBuildingName = updatedLiveStudentDetail.SubBuildingName;
            existingStudentDetail.SubmissionDate = updatedLiveStudentDetail.SubmissionDate;
            existingStudentDetail.UniqueCandidateIdentifier = updatedLiveStudentDetail.UniqueCandidateIdentifier;
            existingStudentDetail.UniqueCandidateNumber = updatedLiveStudentDetail.UniqueCandidateNumber;
            existingStudentDetail.UniqueLearnerNumber = updatedLiveStudentDetail.UniqueLearnerNumber;
            existingStudentDetail.UniquePupilNumber = updatedLiveStudentDetail.UniquePupilNumber;
            existingStudentDetail.UniversityNote = updatedLiveStudentDetail.UniversityNote;
            existingStudentDetail.Username = updatedLiveStudentDetail.Username;
            existingStudentDetail.WhenMovedIn = updatedLiveStudentDetail.WhenMovedIn;
            existingStudentDetail.AdditionalSupportFurtherDetail = updatedLiveStudentDetail.AdditionalSupportFurtherDetail;
            existingStudentDetail.Address3 = updatedLiveStudentDetail.Address3;
            existingStudentDetail.AppliedYearGroup = updatedLiveStudentDetail.AppliedYearGroup;
            existingStudentDetail.BoarderStatus = updatedLiveStudentDetail.BoarderStatus;
            existingStudentDetail.Country = updatedLiveStudentDetail.Country;
            // Another collection field, so it is passed through CleanList like ConfirmExams above.
            existingStudentDetail.Disabilities = updatedLiveStudentDetail.Disabilities.CleanList();
            existingStudentDetail.District = updatedLiveStudentDetail.District;
            existingStudentDetail.EthnicitySource = updatedLiveStudentDetail.EthnicitySource;
            existingStudentDetail.ExpectedTermOfEntry = updatedLiveStudentDetail.ExpectedTermOfEntry;
            existingStudentDetail.ExpectedYearOfEntry = updatedLiveStudentDetail.ExpectedYearOfEntry;
            existingStudentDetail.FirstLanguageSource = updatedLiveStudentDetail.FirstLanguageSource;
            existingStudentDetail.GivingConsents = updatedLiveStudentDetail.GivingConsents.CleanList();
            existingStudentDetail.GpAddress1 = updatedLiveStudentDetail.GpAddress1;
            existingStudentDetail.GpAddress2 = updatedLiveStudentDetail.GpAddress2;
            existingStudentDetail.GpAddress3 = updatedLiveStudentDetail.GpAddress3;
            existingStudentDetail.GpBuildingName = updatedLiveStudentDetail.GpBuildingName;
            existingStudentDetail.GpCounty = updatedLiveStudentDetail.GpCounty;
            existingStudentDetail.GpPostTown = updatedLiveStudentDetail.GpPostTown;
            existingStudentDetail.GpStreet = updatedLiveStudentDetail.GpStreet;
            existingStudentDetail.GpSubBuildingName = updatedLiveStudentDetail.GpSubBuildingName;
            existingStudentDetail.HasPassport = updatedLiveStudentDetail.HasPassport;
            existingStudentDetail.HaveSen = updatedLiveStudentDetail.HaveSen;
            existingStudentDetail.IsLookAfterByLocalAuthority = updatedLiveStudentDetail.IsLookAfterByLocalAuthority;
            existingStudentDetail.IsOnFreeSchoolMeal = updatedLiveStudentDetail.IsOnFreeSchoolMeal;
            existingStudentDetail.IsPartTime = updatedLiveStudentDetail.IsPartTime;
            existingStudentDetail.Latitude = updatedLiveStudentDetail.Latitude;
            existingStudentDetail.LearningDifficulties = updatedLiveStudentDetail.LearningDifficulties.CleanList();
            existingStudentDetail.Longitude = updatedLiveStudentDetail.Longitude;
            existingStudentDetail.Occupation = updatedLiveStudentDetail.Occupation;
            existingStudentDetail.WithdrawalReason = updatedLiveStudentDetail.WithdrawalReason;
            existingStudentDetail.WithdrawalBy = updatedLiveStudentDetail.WithdrawalBy;
            existingStudentDetail.PlaceOfWork = updatedLiveStudentDetail.PlaceOfWork;
            existingStudentDetail.JobTitle = updatedLiveStudentDetail.JobTitle;
            existingStudentDetail.NiNumber = updatedLiveStudentDetail.NiNumber;
            existingStudentDetail.PupilRef = updatedLiveStudentDetail.PupilRef;
            existingStudentDetail.BirthCertificate = updatedLiveStudentDetail.BirthCertificate;
            existingStudentDetail.EnrolledBy = updatedLiveStudentDetail.EnrolledBy;
            existingStudentDetail.ContactableOccasions = updatedLiveStudentDetail.ContactableOccasions.CleanList();
            existingStudentDetail.PotentialSimsEmails = updatedLiveStudentDetail.PotentialSimsEmails.CleanList();
            existingStudentDetail.ArborModeOfTravels = updatedLiveStudentDetail.ArborModeOfTravels.CleanList();
            existingStudentDetail.Tags = updatedLiveStudentDetail.Tags.CleanList();
            // LookAfterByLocalAuthority is assigned separately from the
            // IsLookAfterByLocalAuthority flag further up; both are copied as received.
            existingStudentDetail.LookAfterByLocalAuthority = updatedLiveStudentDetail.LookAfterByLocalAuthority;
            existingStudentDetail.MailingPoint = updatedLiveStudentDetail.MailingPoint;
            existingStudentDetail.MedicalConditionText = updatedLiveStudentDetail.MedicalConditionText;
            existingStudentDetail.MedicalConditions = updatedLiveStudentDetail.MedicalConditions.CleanList();
            existingStudentDetail.MiddleName = updatedLiveStudentDetail.MiddleName;
            existingStudentDetail.ModeOfTravels = updatedLiveStudentDetail.ModeOfTravels.CleanList();
            existingStudentDetail.NationalIdentity = updatedLiveStudentDetail.NationalIdentity;
            existingStudentDetail.NationalityStatus = updatedLiveStudentDetail.NationalityStatus;
            existingStudentDetail.NhsNumber = updatedLiveStudentDetail.NhsNumber;
            existingStudentDetail.NumberOfExams = updatedLiveStudentDetail.NumberOfExams;
            existingStudentDetail.OriginalSubmissionDate = updatedLiveStudentDetail.OriginalSubmissionDate;
            existingStudentDetail.ReceivedOrReceivingSupports = updatedLiveStudentDetail.ReceivedOrReceivingSupports.CleanList();
            existingStudentDetail.SenStatusStartDate = updatedLiveStudentDetail.SenStatusStartDate;
            existingStudentDetail.ServiceChild = updatedLiveStudentDetail.ServiceChild;
            existingStudentDetail.ServiceChildSource = updatedLiveStudentDetail.ServiceChildSource;
            existingStudentDetail.SpecificDietaryNeeds = updatedLiveStudentDetail.SpecificDietaryNeeds.CleanList();
            existingStudentDetail.Status = updatedLiveStudentDetail.Status;
            existingStudentDetail.Tier4Application = updatedLiveStudentDetail.Tier4Application;
            existingStudentDetail.TypeOfSen = updatedLiveStudentDetail.TypeOfSen;
            // The final assignment. There is no return value and no save, so the caller decides
            // when these changes are persisted.
            existingStudentDetail.WithdrawalAt = updatedLiveStudentDetail.WithdrawalAt;
        }

        /// <summary>
        /// Replaces the whole local course table with the courses built from this batch. For
        /// example, if the database holds 3 courses and the batch has 2 valid ones, exactly those 2
        /// remain after the save. A course that is skipped or throws is missing after the save,
        /// even if it existed locally before.
        /// </summary>
        public void SyncCourseData(List<LiveCourse> updatedLiveCourses)
        {
            // If the list is empty or syncing has stopped, the method returns before the removal
            // step, so existing courses stay untouched rather than being cleared.
            if (updatedLiveCourses.IsEmpty() || !Session.IsSyncing)
                return;

            // Collects the new Course entities; they are added only after every live record has
            // been processed.
            List<Course> liveCourses = new List<Course>();

            try
            {
                using (DbContext dbContext = new DbContext())
                {
                    // The current courses are loaded before the loop so that RemoveRange later
                    // targets exactly the rows that existed when the sync began.
                    List<Course> existingCourses = dbContext.Set<Course>().ToList();
                    // All forms are loaded first, and the blank-id filter and dictionary are built
                    // in memory. Forms with no AdmissionsPlusId cannot be matched by a course.
                    // ToDictionary throws on a duplicate key, which sends control to the outer
                    // catch and drops the whole course sync.
                    Dictionary<string, ApplicationForm> applicationFormsDict = dbContext.Set<ApplicationForm>().ToList()
                        .Where(af => !af.AdmissionsPlusId.IsNullOrWhiteSpace()).ToDictionary(af => af.AdmissionsPlusId, af => af);

                    foreach (LiveCourse updatedLiveCourse in updatedLiveCourses)
                    {
                        try
                        {
                            // Returning here disposes the context without saving, so no course is
                            // removed or added for this batch.
                            if (!Session.IsSyncing)
                                return;

                            string admissionsPlusId = updatedLiveCourse.AdmissionsPlusCourseId;
                            string admissionPlusApplicationFormId = updatedLiveCourse.AdmissionsPlusApplicationFormId;

                            // A course needs both its own id and its form id; a record missing
                            // either is skipped without a log entry.
                            if (admissionsPlusId.IsNullOrWhiteSpace() || admissionPlusApplicationFormId.IsNullOrWhiteSpace())
                                continue;

                            // The lookup only checks that the course's form exists locally.
                            // Courses for unknown forms are skipped silently.
                            if (!applicationFormsDict.TryGetValue(admissionPlusApplicationFormId, out ApplicationForm existingApplicationForm))
                                continue;

                            // A new Course is built for each live record instead of updating a
                            // matching local row. This works because every existing row is removed
                            // before the new ones are added.
                            Course liveCourse = new Course
                            {
                                AdmissionsPlusId = admissionsPlusId,
                                AdmissionsPlusApplicationFormId = admissionPlusApplicationFormId,
                                ColorCode = updatedLiveCourse.ColorCode,
                                Title = updatedLiveCourse.Title,
                                LearningHours = updatedLiveCourse.LearningHours,
                                IsCompulsory = updatedLiveCourse.IsCompulsory,
                                IsEntryTestRequired = updatedLiveCourse.IsEntryTestRequired,
                                MinimumApsRequirement = updatedLiveCourse.MinimumApsRequirement,
                                MinimumTotalPointScoreRequirement = updatedLiveCourse.MinimumTotalPointScoreRequirement,
                                RejectCourseIds = updatedLiveCourse.RejectCourseIds.CleanList(),
                                CreatedAt = updatedLiveCourse.CreatedAt,
                                UpdatedAt = updatedLiveCourse.UpdatedAt
                            };

                            liveCourses.Add(liveCourse);
                        }
                        catch (Exception ex)
                        {
                            // Only this record is lost; the loop continues with the next course.
                            Log.Event($"Cannot sync course Admissions+ Id '{updatedLiveCourse.AdmissionsPlusCourseId}'", ex);
                        }
                    }

                    // Removal and addition are both staged on the same context. Neither reaches
                    // the database until SaveChanges runs, so an early return or an exception
                    // before that point leaves the old courses in place.
                    dbContext.Set<Course>().RemoveRange(existingCourses);
                    dbContext.Set<Course>().AddRange(liveCourses);

                    // Last chance to stop: once syncing is cleared, the staged replacement is
                    // discarded with the context.
                    if (!Session.IsSyncing)
                        return;

                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading, staging or saving is logged here, and the local
                // courses are left as they were before the save attempt.
                Log.Event($"Cannot update live course data back to the local database", ex);
            }
        }

        /// <summary>
        /// Inserts or updates local application forms to match the live records; it never deletes a
        /// local form. After saving, it records the last-sync timestamps in app settings, then
        /// refreshes the cached form list and pushes it to the main view model.
        /// </summary>
        public void SyncApplicationFormData(List<LiveApplicationForm> updatedLiveApplicationForms)
        {
            // Same guard as the course sync: an empty batch or a stopped sync leaves the database
            // untouched.
            if (updatedLiveApplicationForms.IsEmpty() || !Session.IsSyncing)
                return;

            // New forms are gathered here and added in one AddRange after the loop.
            List<ApplicationForm> newApplicationForms = new List<ApplicationForm>();

            try
            {
                using (DbContext dbContext = new DbContext())
                {
                    // A snapshot taken once before the loop. Forms created earlier in this same
                    // batch are held in newApplicationForms, not in this list.
                    List<ApplicationForm> existingApplicationForms = dbContext.Set<ApplicationForm>().ToList();

                    foreach (LiveApplicationForm updatedLiveApplicationForm in updatedLiveApplicationForms)
                    {
                        try
                        {
                            if (!Session.IsSyncing)
                                return;

                            // A record with neither id cannot be matched or linked, so it is
                            // skipped.
                            if (updatedLiveApplicationForm.LiveSyncApplicationFormId == null && updatedLiveApplicationForm.AdmissionsPlusApplicationFormId == null)
                                continue;

                            // A record matches on either id. A null never matches a null, and the
                            // first match wins. For example, a local form with a null LiveSync id
                            // and AdmissionsPlusId A matches a live record with LiveSync id L and
                            // AdmissionsPlusId A through the second clause, and the update then
                            // sets its LiveSync id to L.
                            ApplicationForm existingApplicationForm = existingApplicationForms
                                .FirstOrDefault(s => (s.LiveSyncApplicationFormId != null && updatedLiveApplicationForm.LiveSyncApplicationFormId != null &&
                                    s.LiveSyncApplicationFormId == updatedLiveApplicationForm.LiveSyncApplicationFormId) ||
                                    (s.AdmissionsPlusId != null && updatedLiveApplicationForm.AdmissionsPlusApplicationFormId != null &&
                                    s.AdmissionsPlusId == updatedLiveApplicationForm.AdmissionsPlusApplicationFormId));

                            if (existingApplicationForm == null)
                            {
                                // A second lookup runs against the context's set by LiveSync id
                                // alone. Only records that carry a LiveSync id get this check.
                                if (updatedLiveApplicationForm.LiveSyncApplicationFormId != null)
                                {
                                    existingApplicationForm = dbContext.Set<ApplicationForm>().FirstOrDefault(s => s.LiveSyncApplicationFormId ==
                                        updatedLiveApplicationForm.LiveSyncApplicationFormId);

                                    // If that query finds a form, the live record is skipped
                                    // entirely: it is neither inserted nor used to update the
                                    // found form.
                                    if (existingApplicationForm != null)
                                        continue;
                                }

                                // A new form gets the live record's CreatedAt as well as its
                                // UpdatedAt; the update path below keeps the local CreatedAt.
                                ApplicationForm newApplicationForm = new ApplicationForm
                                {
                                    LiveSyncApplicationFormId = updatedLiveApplicationForm.LiveSyncApplicationFormId,
                                    AdmissionsPlusId = updatedLiveApplicationForm.AdmissionsPlusApplicationFormId,
                                    Name = updatedLiveApplicationForm.Name,
                                    FormType = updatedLiveApplicationForm.FormType,
                                    AdmissionYears = updatedLiveApplicationForm.AdmissionYears.CleanList(),
                                    CreatedAt = updatedLiveApplicationForm.CreatedAt,
                                    UpdatedAt = updatedLiveApplicationForm.UpdatedAt
                                };
                                newApplicationForms.Add(newApplicationForm);
                            }
                            else
                            {
                                // The matched form came from this context's ToList, so its changes
                                // are saved together with the new forms.
                                UpdateApplicationFormData(existingApplicationForm, updatedLiveApplicationForm);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only this record is lost; the log includes its id and name, and the
                            // loop continues.
                            Log.Event($"Cannot sync live application form Admissions+ Id '{updatedLiveApplicationForm.AdmissionsPlusApplicationFormId}' (Name '{updatedLiveApplicationForm.Name}')", ex);
                        }
                    }

                    // AddRange is called only when at least one new form was built.
                    if (newApplicationForms.IsNotEmpty())
                        dbContext.Set<ApplicationForm>().AddRange(newApplicationForms);

                    // All settings are loaded and then searched by key in memory. A missing key is
                    // not created, so that timestamp is simply not recorded.
                    List<AppSetting> appSettings = dbContext.Set<AppSetting>().ToList();
                    AppSetting appLastSyncSetting = appSettings.FirstOrDefault(s => s.Key == "App Application Form Last Sync At");
                    AppSetting websiteLastSyncSetting = appSettings.FirstOrDefault(s => s.Key == "Web Application Form Last Sync At");

                    // The stored text ends in a literal Z; the value is not converted to UTC here.
                    // When the field is null, the null-conditional stores null.
                    if (appLastSyncSetting != null)
                        appLastSyncSetting.Value = _appApplicationFormLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");

                    if (websiteLastSyncSetting != null)
                        websiteLastSyncSetting.Value = _webApplicationFormLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");

                    // Returning here discards the new forms, the updates and the timestamp changes
                    // together.
                    if (!Session.IsSyncing)
                        return;

                    // Form inserts, updates and both setting values are written in this single
                    // call.
                    dbContext.SaveChanges();

                    // The initial-sync flag is cleared and the cache reloaded only after a
                    // successful save. If SaveChanges throws, control jumps to the catch and the
                    // flag keeps its old value.
                    _isInitialApplicationFormSync = false;
                    // The cache is re-queried rather than patched, so it includes the forms just
                    // inserted. Archived forms are excluded and the rest are sorted by Position.
                    _applicationForms = dbContext.Set<ApplicationForm>()
                        .Where(af => !af.IsArchived).OrderBy(af => af.Position).ToList();
                    // Pushes the refreshed list to the main view model; this runs only after a
                    // successful save.
                    UpdateMainViewModelApplicationForms();
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading, staging or saving is logged here, and the cache and
                // initial-sync flag stay unchanged.
                Log.Event($"Cannot update live application form data back to the local database", ex);
            }
        }

        /// <summary>
        /// Both ids are overwritten along with the data. A form matched by one id therefore takes
        /// the live record's other id too, including null when the live record lacks it. CreatedAt
        /// is left alone, which keeps the local creation time.
        /// </summary>
        private void UpdateApplicationFormData(ApplicationForm existingApplicationForm, LiveApplicationForm updatedLiveApplicationForm)
        {
            existingApplicationForm.LiveSyncApplicationFormId = updatedLiveApplicationForm.LiveSyncApplicationFormId;
            existingApplicationForm.AdmissionsPlusId = updatedLiveApplicationForm.AdmissionsPlusApplicationFormId;
            existingApplicationForm.Name = updatedLiveApplicationForm.Name;
            existingApplicationForm.FormType = updatedLiveApplicationForm.FormType;
            // Admission years go through CleanList, as in the insert path above.
            existingApplicationForm.AdmissionYears = updatedLiveApplicationForm.AdmissionYears.CleanList();
            // UpdatedAt follows the live record rather than the local clock, so it reflects when
            // the source last changed the form.
            existingApplicationForm.UpdatedAt = updatedLiveApplicationForm.UpdatedAt;
        }
    }
}
