/*
 * Loads the students of the current application form from the local database, splits them into one
 * collection per enrolment status, and keeps a list of status filter entries with their student
 * counts. It also re-uploads students flagged with NeedReUploadData to LiveSync. ReloadStudentData
 * fills AllStudents and then calls ReloadEnrolmentStatusData, which counts from AllStudents, so
 * that order matters. CheckNeedReUploadStudentDataStatus sets Session.IsReUploadStudentData and
 * reports whether flagged rows exist. ReUploadStudentData returns true without doing anything
 * until that flag is set, so the check has to run first. Failures are reported through
 * ErrorMessage and Log.Event rather than thrown.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using EnrolmentStatus = AdmissionsPlus.Helpers.Enums.EnrolmentStatus;
using EnrolmentStatusModel = AdmissionsPlus.Models.App.EnrolmentStatus;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        #region Load data

        /// <summary>
        /// Reads a fresh copy of one student, matched by AppId, from a new context and leaves the
        /// caller's instance untouched. It returns null in three cases: the context reports an
        /// error (ErrorMessage is set), no row matches, or an exception is thrown (logged only,
        /// ErrorMessage unchanged).
        /// </summary>
        public Student ReloadSingleStudentData(Student student)
        {
            try
            {
                using (var dbContext = new DbContext())
                {
                    if (dbContext.HasError)
                    {
                        ErrorMessage = dbContext.ErrorMessage;
                        return null;
                    }

                    // If more than one row shares the AppId, whichever the query yields first is
                    // returned.
                    return dbContext.Set<Student>().FirstOrDefault(s => s.AppId == student.AppId);
                }
            }
            catch (Exception ex)
            {
                Log.Event("Cannot call ReloadSingleStudentData", ex);
            }

            return null;
        }

        public void ReloadStudentData()
        {
            // Application Form
            if (Session.CurrentApplicationForm == null)
            {
                // Returns before any database access, so AllStudents and the per-status lists keep
                // their previous contents.
                ErrorMessage = "Unexpected error: no Application Form is selected. Please try again.";
                Log.Event(ErrorMessage);
                return;
            }

            using (var dbContext = new DbContext())
            {
                if (dbContext.HasError)
                {
                    ErrorMessage = dbContext.ErrorMessage;
                    return;
                }

                // Students are ordered newest first by UpdatedAt. Where keeps that order, so each
                // per-status list below is also newest first.
                AllStudents = dbContext.Set<Student>().Where(s => s.AdmissionsPlusApplicationFormId == Session.CurrentApplicationForm.AdmissionsPlusId)
                                                      .OrderByDescending(s => s.UpdatedAt)
                                                      .ToObservableCollection();

                // Each list is filtered with Extensions.IsSameStatus, which compares the enum
                // value with the stored status string, and the result is then passed through
                // Clone. A student whose status matches none of these six appears only in
                // AllStudents.
                PendingStudents              = AllStudents.Where(s => Extensions.IsSameStatus(EnrolmentStatus.Pending, s.EnrollmentStatus)).ToObservableCollection().Clone();
                DetailsToBeCheckedStudents   = AllStudents.Where(s => Extensions.IsSameStatus(EnrolmentStatus.DetailsToBeChecked, s.EnrollmentStatus)).ToObservableCollection().Clone();
                ReadyToEnrolStudents         = AllStudents.Where(s => Extensions.IsSameStatus(EnrolmentStatus.ReadyToEnrol, s.EnrollmentStatus)).ToObservableCollection().Clone();
                EnrolledStudents             = AllStudents.Where(s => Extensions.IsSameStatus(EnrolmentStatus.Enrolled, s.EnrollmentStatus)).ToObservableCollection().Clone();
                EnrolmentWaitingStudents     = AllStudents.Where(s => Extensions.IsSameStatus(EnrolmentStatus.EnrolmentWaiting, s.EnrollmentStatus)).ToObservableCollection().Clone();
                EnrolmentDeclinedStudents    = AllStudents.Where(s => Extensions.IsSameStatus(EnrolmentStatus.EnrolmentDeclined, s.EnrollmentStatus)).ToObservableCollection().Clone();
            }

            // The tracking value is the form name and its AdmissionsPlusId joined by " || ", for
            // example "Intake || 42".
            App.AppTracking.CurrentApplicationForm = Session.CurrentApplicationForm.Name + " || " + Session.CurrentApplicationForm.AdmissionsPlusId;
            // Runs last because the counts it builds are taken from the AllStudents assigned
            // above.
            ReloadEnrolmentStatusData();
        }

        /// <summary>
        /// Takes one of three paths: clear the list when there are no students, rebuild it, or
        /// update counts in place.
        /// </summary>
        public void ReloadEnrolmentStatusData(bool isForceReload = false)
        {
            // With no students the filter list is emptied, even when isForceReload is true.
            if (AllStudents.IsEmpty()) 
            {
                EnrolmentStatuses = new ObservableCollection<EnrolmentStatusModel>();
                return;
            }

            // A rebuild happens only when the list is empty or a reload is forced. The rebuilt
            // list has All checked and every other entry unchecked, so any selection the user made
            // is lost.
            if (EnrolmentStatuses.IsEmpty() || isForceReload)
            {
                EnrolmentStatuses = new ObservableCollection<EnrolmentStatusModel>
                {
                    new EnrolmentStatusModel { Name = EnrolmentStatus.All.GetDescription(),                   Type = EnrolmentStatus.All,                 IsChecked = true,  NumberOfStudents = AllStudents.Count },
                    new EnrolmentStatusModel { Name = EnrolmentStatus.Pending.GetDescription(),               Type = EnrolmentStatus.Pending,             IsChecked = false, NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.Pending, s.EnrollmentStatus)) },
                    new EnrolmentStatusModel { Name = EnrolmentStatus.DetailsToBeChecked.GetDescription(),   Type = EnrolmentStatus.DetailsToBeChecked, IsChecked = false, NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.DetailsToBeChecked, s.EnrollmentStatus)) },
                    new EnrolmentStatusModel { Name = EnrolmentStatus.ReadyToEnrol.GetDescription(),          Type = EnrolmentStatus.ReadyToEnrol,        IsChecked = false, NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.ReadyToEnrol, s.EnrollmentStatus)) },
                    new EnrolmentStatusModel { Name = EnrolmentStatus.Enrolled.GetDescription(),              Type = EnrolmentStatus.Enrolled,            IsChecked = false, NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.Enrolled, s.EnrollmentStatus)) },
                    new EnrolmentStatusModel { Name = EnrolmentStatus.EnrolmentWaiting.GetDescription(),      Type = EnrolmentStatus.EnrolmentWaiting,    IsChecked = false, NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.EnrolmentWaiting, s.EnrollmentStatus)) },
                    new EnrolmentStatusModel { Name = EnrolmentStatus.EnrolmentDeclined.GetDescription(),     Type = EnrolmentStatus.EnrolmentDeclined,   IsChecked = false, NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.EnrolmentDeclined, s.EnrollmentStatus)) }
                };
            }
            else
            {
                // The update path keeps the existing entry objects and their IsChecked state and
                // only refreshes NumberOfStudents. An entry type that is missing is skipped by the
                // null checks below.
                var all                       = EnrolmentStatuses.FirstOrDefault(s => s.Type == EnrolmentStatus.All);
                var pending                   = EnrolmentStatuses.FirstOrDefault(s => s.Type == EnrolmentStatus.Pending);
                var detailsToBeChecked        = EnrolmentStatuses.FirstOrDefault(s => s.Type == EnrolmentStatus.DetailsToBeChecked);
                var readyToEnrol              = EnrolmentStatuses.FirstOrDefault(s => s.Type == EnrolmentStatus.ReadyToEnrol);
                var enrolled                  = EnrolmentStatuses.FirstOrDefault(s => s.Type == EnrolmentStatus.Enrolled);
                var enrolmentWaiting          = EnrolmentStatuses.FirstOrDefault(s => s.Type == EnrolmentStatus.EnrolmentWaiting);
                var enrolmentDeclined         = EnrolmentStatuses.FirstOrDefault(s => s.Type == EnrolmentStatus.EnrolmentDeclined);

                // All counts every loaded student. For example, with 10 students of which 3 are
                // Pending, All shows 10 and Pending shows 3. All can exceed the sum of the other
                // entries when some statuses match none of them.
                if (all != null) all.NumberOfStudents = AllStudents.Count;
                if (pending != null) pending.NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.Pending, s.EnrollmentStatus));
                if (detailsToBeChecked != null) detailsToBeChecked.NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.DetailsToBeChecked, s.EnrollmentStatus));
                if (readyToEnrol != null) readyToEnrol.NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.ReadyToEnrol, s.EnrollmentStatus));
                if (enrolled != null) enrolled.NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.Enrolled, s.EnrollmentStatus));
                if (enrolmentWaiting != null) enrolmentWaiting.NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.EnrolmentWaiting, s.EnrollmentStatus));
                if (enrolmentDeclined != null) enrolmentDeclined.NumberOfStudents = AllStudents.Count(s => Extensions.IsSameStatus(EnrolmentStatus.EnrolmentDeclined, s.EnrollmentStatus));
            }
        }

        #endregion

        #region Re-upload data
        /// <summary>
        /// Returns true when the session flag is not set, which counts as nothing to do rather than
        /// as a failure.
        /// </summary>
        public bool ReUploadStudentData()
        {
            if (!Session.IsReUploadStudentData)
                return true;

            try
            {
                
                // One context serves the whole loop, so the entities changed below are tracked and
                // saved through it.
                using (var dbContext = new DbContext())
                {
                    // lấy ra ds st cần upload lại
                    var studentsNeedReUploadData = dbContext.Set<Student>().Where(st => st.NeedReUploadData != null && st.NeedReUploadData == true).ToList();

                    // Each flagged student is sent as the clone cmsStudent to the view models.
                    // theStudent, the tracked row, is changed only from their results.
                    foreach (var theStudent in studentsNeedReUploadData)
                    {
                        var cmsStudent = theStudent.Clone();

                        // upload pls dk website
                        if (cmsStudent.AdmissionsPlusId == null && cmsStudent.LiveSyncStudentId == null)
                        {
                            // A student with neither an AdmissionsPlusId nor a LiveSyncStudentId
                            // has not been created remotely yet, so it is created through
                            // AddNewStudentViewModel first.
                            AddNewStudentViewModel addStudentViewModel = new AddNewStudentViewModel()
                            {
                                Student = cmsStudent,
                            };

                            addStudentViewModel.SaveNewStudentToLiveSync();

                            var syncedStudent = addStudentViewModel.Student;

                            // The creation counts as successful only when the returned student has
                            // NeedReUploadData set to false. Only in that case are the remote id
                            // and timestamps copied back.
                            if(syncedStudent.NeedReUploadData == false)
                            {
                                if (syncedStudent.LiveSyncStudentId != null)
                                    theStudent.LiveSyncStudentId = syncedStudent.LiveSyncStudentId;
                                // A null or DateTime.MinValue timestamp is treated as having no
                                // value. Otherwise the remote UpdatedAt is also used as CreatedAt.
                                if (syncedStudent.UpdatedAt != null && syncedStudent.UpdatedAt != DateTime.MinValue)
                                {
                                    theStudent.UpdatedAt = syncedStudent.UpdatedAt;
                                    theStudent.CreatedAt = syncedStudent.UpdatedAt;
                                }

                                // This saves the new id, but theStudent stays flagged until the
                                // enrolment upload below also succeeds.
                                dbContext.SaveChanges();
                            }

                        }

                        // upload pls enrolment
                        EnrolmentProcessViewModel enrolmentProcessViewModel = new EnrolmentProcessViewModel(cmsStudent);
                        // The enrolment status is pushed only when the clone's status string
                        // equals the name of EnrolmentStatus.Enrolled.
                        var IsUpdateStudentEnrollmentStatusToLiveSync = cmsStudent.EnrollmentStatus == AdmissionsPlus.Helpers.Enums.EnrolmentStatus.Enrolled.ToString();// only upload if status is enrolled
                        enrolmentProcessViewModel.SaveStudentDataToLiveSync(isUpdateStudentToLiveSync: IsUpdateStudentEnrollmentStatusToLiveSync);

                        var liveSyncStudentViewModel = enrolmentProcessViewModel.Student;

                        // The flag is cleared only when the enrolment upload reports success. A
                        // student that fails stays flagged and is tried again on the next run.
                        if (liveSyncStudentViewModel.NeedReUploadData == false)
                        {
                            // Stores the uploaded ids before the student's own row is updated and
                            // saved.
                            enrolmentProcessViewModel.SaveUploadedIds();
                            theStudent.NeedReUploadData = false;

                            if (liveSyncStudentViewModel.LiveSyncStudentId != null)
                                theStudent.LiveSyncStudentId = liveSyncStudentViewModel.LiveSyncStudentId;
                            if (liveSyncStudentViewModel.UpdatedAt != null && liveSyncStudentViewModel.UpdatedAt != DateTime.MinValue)
                                theStudent.UpdatedAt = liveSyncStudentViewModel.UpdatedAt;

                            // Saving once per student keeps the progress of earlier students if a
                            // later one throws.
                            dbContext.SaveChanges();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception stops the loop for every remaining student and yields false.
                // Students already saved stay cleared.
                ErrorMessage = "Cannot ReUpload student data";
                Log.Event(ErrorMessage, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when this call sets the session flag and the database holds at least
        /// one row with NeedReUploadData true.
        /// </summary>
        public bool CheckNeedReUploadStudentDataStatus()
        {
            // Once the flag is set, later calls return false without querying.
            if(Session.IsReUploadStudentData)
                return false;

            // The flag is set before the query, so it stays true even when the count is zero or
            // the query fails. That lets ReUploadStudentData proceed afterwards.
            Session.IsReUploadStudentData = true;
            ErrorMessage = string.Empty;

            try
            {
                using (var dbContext = new DbContext())
                {
                    var studentCountNeedReUpload = dbContext.Set<Student>().Count(st => st.NeedReUploadData != null && st.NeedReUploadData == true);

                    // Zero flagged rows means there is nothing to re-upload.
                    if (studentCountNeedReUpload <= 0)
                        return false;
                }
            }
            catch (Exception ex)
            {
                // A failed query is reported as false, the same as having nothing to re-upload.
                // Only ErrorMessage tells the two cases apart.
                ErrorMessage ="Cannot check student need ReUpload data status";
                Log.Event(ErrorMessage, ex);
                return false;
            }
            
            return true;
        }
        #endregion
    }
}
