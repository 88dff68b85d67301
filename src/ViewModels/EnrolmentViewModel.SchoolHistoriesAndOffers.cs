/*
 * Copies records pulled from the live Admissions+ service into the local database while a sync
 * session runs, and turns live offer status keys into display names. School histories are replaced
 * wholesale: every local row is deleted and rebuilt from the incoming list, keeping only histories
 * whose student already exists locally. Admission offers are merged instead. Each live offer sets
 * its student's offer status and either updates the local offer with the same Admissions+ id or
 * inserts a new one. The last-sync settings are then saved and the on-screen enrolment lists
 * refreshed. Both sync methods recheck Session.IsSyncing between steps, and a failed check before
 * SaveChanges leaves the database untouched.
 */
using AdmissionsPlus.Helpers;
using static AdmissionsPlus.Helpers.Enums;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using AdmissionsPlus.Views;
using AdmissionsPlus.Views.Dialogs;
using Common;
using Common.Extensions;
using Common.Models;
using Common.ViewModels;
using MaterialDesignThemes.Wpf;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Process = System.Diagnostics.Process;
using Student = AdmissionsPlus.Models.Databases.Student;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Rebuilds the whole local SchoolHistory table from the given live histories, linking each
        /// one to a local student through the student's Admissions+ id.
        /// </summary>
        public void SyncSchoolHistoryData(List<LiveSchoolHistory> updatedLiveSchoolHistories)
        {
            // Nothing is deleted when the list is empty or syncing has stopped, so an empty batch
            // never wipes the local histories.
            if (updatedLiveSchoolHistories.IsEmpty() || !Session.IsSyncing)
            {
                return;
            }

            var updatedSchoolHistories = new List<SchoolHistory>();
            try
            {
                using (var context = new DbContext())
                {
                    // Loaded before the loop so that every existing row can be removed at the end.
                    var currentLocalSchoolHistories = context.Set<SchoolHistory>().ToList();
                    // ToList runs first, so the blank-id filter and the dictionary are built in
                    // memory. Students with blank Admissions+ ids can never be matched. If two
                    // students share an id, ToDictionary throws, the outer catch logs it and
                    // nothing is saved.
                    var students = context.Set<Student>()
                        .ToList()
                        .Where(studentModel => !studentModel.AdmissionsPlusId.IsNullOrWhiteSpace())
                        .ToDictionary(
                            studentModel => studentModel.AdmissionsPlusId,
                            studentModel => studentModel
                        );

                    foreach (var updatedLiveSchoolHistory in updatedLiveSchoolHistories)
                    {
                        try
                        {
                            // Returning here disposes the context without SaveChanges, so the
                            // local table keeps its previous contents.
                            if (!Session.IsSyncing)
                            {
                                return;
                            }

                            var liveSchoolHistoryAdmissionsPlusId = updatedLiveSchoolHistory.AdmissionsPlusSchoolHistoryId;
                            var liveSchoolHistoryAdmissionsPlusStudentId = updatedLiveSchoolHistory.AdmissionsPlusStudentId;

                            // A history with a blank id, or whose student is not stored locally,
                            // is dropped. Because all old rows are removed below, such a history
                            // also disappears from the local table.
                            if (liveSchoolHistoryAdmissionsPlusId.IsNullOrWhiteSpace() ||
                                liveSchoolHistoryAdmissionsPlusStudentId.IsNullOrWhiteSpace() ||
                                !students.TryGetValue(liveSchoolHistoryAdmissionsPlusStudentId, out Student matchedStudentModel))
                            {
                                continue;
                            }

                            // StudentId links the row to the local student's AppId. All other
                            // fields are copied unchanged from the live record.
                            var newLocalSchoolHistory = new SchoolHistory
                            {
                                AdmissionsPlusId = liveSchoolHistoryAdmissionsPlusId,
                                AdmissionsPlusStudentId = liveSchoolHistoryAdmissionsPlusStudentId,
                                StudentId = matchedStudentModel?.AppId,
                                StartDate = updatedLiveSchoolHistory.StartDate,
                                EndDate = updatedLiveSchoolHistory.EndDate,
                                IsCurrent = updatedLiveSchoolHistory.IsCurrent,
                                Name = updatedLiveSchoolHistory.Name,
                                ReasonForLeaving = updatedLiveSchoolHistory.ReasonForLeaving,
                                
                                EstablishmentNumber = updatedLiveSchoolHistory.EstablishmentNumber,
                                Urn = updatedLiveSchoolHistory.Urn,
                                LaCode = updatedLiveSchoolHistory.LaCode,
                                LaName = updatedLiveSchoolHistory.LaName,
                                Postcode = updatedLiveSchoolHistory.Postcode,
                                SchoolOutsideUk = updatedLiveSchoolHistory.SchoolOutsideUk,
                                City = updatedLiveSchoolHistory.City,
                                OtherSchoolName = updatedLiveSchoolHistory.OtherSchoolName,
                                SchoolNameNotInList = updatedLiveSchoolHistory.SchoolNameNotInList,
                                
                                CreatedAt = updatedLiveSchoolHistory.CreatedAt,
                                UpdatedAt = updatedLiveSchoolHistory.UpdatedAt
                            };
                            updatedSchoolHistories.Add(newLocalSchoolHistory);
                        }
                        catch (Exception exception)
                        {
                            // A failure on one history is logged and the loop goes on, so that
                            // history is simply absent from the rebuilt table.
                            Log.Event($"Cannot sync live school history Admissions+ Id '{updatedLiveSchoolHistory.AdmissionsPlusSchoolHistoryId}'", exception);
                        }
                    }

                    // The removal and the insert are staged together and written by one
                    // SaveChanges. For example, with 10 local rows and 8 incoming histories of
                    // which 2 match no student, the table holds 6 rows afterwards.
                    context.Set<SchoolHistory>().RemoveRange(currentLocalSchoolHistories);
                    context.Set<SchoolHistory>().AddRange(updatedSchoolHistories);

                    // Last chance to abandon the pass before anything is written.
                    if (!Session.IsSyncing)
                    {
                        return;
                    }
                    context.SaveChanges();
                }
            }
            catch (Exception exception)
            {
                // Covers failures in loading, building the dictionary or saving. Any such failure
                // leaves the table as it was.
                Log.Event($"Cannot update live school history data back to the local database", exception);
            }
        }

        /// <summary>
        /// Applies live offer updates to local students and AdmissionOffer rows, saves the
        /// last-sync timestamps, then refreshes the student lists on the UI thread.
        /// </summary>
        private void SyncAdmissionOfferData(List<LiveAdmissionOffer> updatedLiveAdmissionOffers)
        {
            if (!Session.IsSyncing)
            {
                return;
            }

            if (updatedLiveAdmissionOffers.IsEmpty())
            {
                return;
            }

            var updatedStudents = new List<Student>();
            var newAdmissionOffers = new List<AdmissionOffer>();
            try
            {
                using (var context = new DbContext())
                {
                    // These entities are tracked by the context, so the property changes made
                    // below are saved by SaveChanges without any explicit update call.
                    var currentStudents = context.Set<Student>().ToList();
                    var currentAdmissionOffers = context.Set<AdmissionOffer>().ToList();
                    
                    foreach (var studentModel in currentStudents)
                    {
                        // Blank statuses get the same text that GetOfferStatusName gives for
                        // "no_offer" in the current mode: "No Offer" with offer contracts enabled,
                        // "Pending" without.
                        if (studentModel.OfferStatus.IsNullOrWhiteSpace())
                        {
                            if (App.MainWindow.EnableOfferContract)
                            {
                                studentModel.OfferStatus = "No Offer";
                            }
                            else
                            {
                                studentModel.OfferStatus = "Pending";
                            }
                        }
                    }

                    // Offers are applied in list order, so when several live offers belong to one
                    // student, the last one's status wins. That student is also added to
                    // updatedStudents once per offer.
                    foreach (var updatedLiveAdmissionOffer in updatedLiveAdmissionOffers)
                    {
                        // Returning mid-loop discards every change made so far, including the
                        // default statuses above.
                        if (!Session.IsSyncing)
                        {
                            return;
                        }

                        // Offers without a student id are skipped. The student lookup is a linear
                        // search that takes the first match, and an offer with no matching local
                        // student is ignored.
                        if (updatedLiveAdmissionOffer.AdmissionsPlusStudentId == null)
                        {
                            continue;
                        }

                        var updatedStudent = currentStudents.FirstOrDefault(s => s.AdmissionsPlusId == updatedLiveAdmissionOffer.AdmissionsPlusStudentId);
                        if (updatedStudent != null)
                        {
                            updatedStudent.OfferStatus = GetOfferStatusName(updatedLiveAdmissionOffer.Status);

                            // The student's UpdatedAt only moves forward: if it is already later
                            // than the offer's, it is kept.
                            if (updatedStudent.UpdatedAt < updatedLiveAdmissionOffer.UpdatedAt)
                            {
                                updatedStudent.UpdatedAt = updatedLiveAdmissionOffer.UpdatedAt;
                            }
                            updatedStudents.Add(updatedStudent);

                                                        // Update studentModel.AdmissionOffer
                            var existingAdmissionOffer = currentAdmissionOffers.FirstOrDefault(ao => ao.AdmissionsPlusId != null && updatedLiveAdmissionOffer.AdmissionsPlusAdmissionOfferId != null && ao.AdmissionsPlusId == updatedLiveAdmissionOffer.AdmissionsPlusAdmissionOfferId);

                            // A match needs both ids to be non-null, so a live offer without its
                            // own Admissions+ id always creates a new row. New offers are not
                            // added to currentAdmissionOffers, so two live offers sharing an id in
                            // one batch both insert rows.
                            if (existingAdmissionOffer == null)
                            {
                                var newAdmissionOffer = new AdmissionOffer
                                {
                                    AdmissionsPlusStudentId = updatedLiveAdmissionOffer.AdmissionsPlusStudentId,
                                    AdmissionsPlusId = updatedLiveAdmissionOffer.AdmissionsPlusAdmissionOfferId,
                                    StudentId = updatedStudent.AppId,
                                    Status = GetOfferStatusName(updatedLiveAdmissionOffer.Status),
                                    CreatedAt = updatedLiveAdmissionOffer.CreatedAt,
                                    UpdatedAt = updatedLiveAdmissionOffer.UpdatedAt
                                };
                                newAdmissionOffers.Add(newAdmissionOffer);
                            }
                            else
                            {
                                // The tracked row is updated in place. Its CreatedAt is kept,
                                // unlike the new-row path, which copies CreatedAt from the live
                                // offer.
                                existingAdmissionOffer.AdmissionsPlusStudentId = updatedLiveAdmissionOffer.AdmissionsPlusStudentId;
                                existingAdmissionOffer.AdmissionsPlusId = updatedLiveAdmissionOffer.AdmissionsPlusAdmissionOfferId;
                                existingAdmissionOffer.StudentId = updatedStudent.AppId;
                                existingAdmissionOffer.Status = GetOfferStatusName(updatedLiveAdmissionOffer.Status);
                                existingAdmissionOffer.UpdatedAt = updatedLiveAdmissionOffer.UpdatedAt;
                            }
                        }
                    }

                    // Insert the new AdmissionOffer records
                    if (newAdmissionOffers.IsNotEmpty())
                    {
                        context.Set<AdmissionOffer>().AddRange(newAdmissionOffers);
                    }

                    // Update new syncs
                    var settings = context.Set<AppSetting>().ToList();
                    // The settings are looked up by exact key. A missing setting is not created,
                    // and its timestamp is simply not stored.
                    var appSettingAppAdmissionOfferLastSyncUpdatedAt = settings.FirstOrDefault(s => s.Key == "App Admission Offer Last Sync At");
                    var appSettingWebAdmissionOfferLastSyncUpdatedAt = settings.FirstOrDefault(s => s.Key == "Web Admission Offer Last Sync At");

                    if (appSettingAppAdmissionOfferLastSyncUpdatedAt != null)
                    {
                        // The format gives year-month-day hours:minutes:seconds.milliseconds with
                        // a literal Z appended. ToString does not convert the time zone. A null
                        // field writes a null value.
                        appSettingAppAdmissionOfferLastSyncUpdatedAt.Value = _appAdmissionOfferLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }

                    if (appSettingWebAdmissionOfferLastSyncUpdatedAt != null)
                    {
                        appSettingWebAdmissionOfferLastSyncUpdatedAt.Value = _webAdmissionOfferLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");
                    }

                    if (!Session.IsSyncing)
                    {
                        return;
                    }
                    // The default statuses, offer changes, inserts and timestamps are all written
                    // together here.
                    context.SaveChanges();

                    // Cleared only after a successful save, so a pass that aborted or failed keeps
                    // the flag set.
                    _isInitialAdmissionOfferSync = false;
                }

                // UI updates
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Dispatcher.Invoke runs this block synchronously on the UI thread after the
                    // context has been disposed. It is reached only when the save above has run.
                    foreach (var updatedStudent in updatedStudents)
                    {
                        // This return leaves only the lambda. The database is already saved, but
                        // the remaining students are not pushed to the lists.
                        if (!Session.IsSyncing)
                        {
                            return;
                        }

                        // Each updated student is offered to every list together with that list's
                        // status, including the combined All list.
                        UpdateExistingStudent(updatedStudent, PendingStudents, EnrolmentStatus.Pending);
                        UpdateExistingStudent(updatedStudent, DetailsToBeCheckedStudents, EnrolmentStatus.DetailsToBeChecked);
                        UpdateExistingStudent(updatedStudent, ReadyToEnrolStudents, EnrolmentStatus.ReadyToEnrol);
                        UpdateExistingStudent(updatedStudent, EnrolledStudents, EnrolmentStatus.Enrolled);
                        UpdateExistingStudent(updatedStudent, EnrolmentWaitingStudents, EnrolmentStatus.EnrolmentWaiting);
                        UpdateExistingStudent(updatedStudent, EnrolmentDeclinedStudents, EnrolmentStatus.EnrolmentDeclined);
                        UpdateExistingStudent(updatedStudent, AllStudents, EnrolmentStatus.All);
                    }
                });
            }
            catch (Exception exception)
            {
                // Also catches failures in the UI pass. Those occur after SaveChanges, so the
                // saved data stays in place.
                Log.Event($"Cannot update live admission offer data back to the local database", exception);
            }
        }

        /// <summary>
        /// Translates a live status key into display text using a table chosen from the current
        /// offer-contract setting, and returns unknown keys unchanged.
        /// </summary>
        public static string GetOfferStatusName(string statusKey)
        {
            Dictionary<string, string> statusTranslations;
            // The table is rebuilt on every call, so a change to EnableOfferContract takes effect
            // on the next call.
            if (App.MainWindow.EnableOfferContract)
            {
                statusTranslations = new Dictionary<string, string>
                {
                    { "", "Pending" },
                    { "no_offer", "No Offer" },
                    { "offer_created", "Offer Created" },
                    { "offer_approved", "Offer Approved" },
                    { "pending", "Offer Made" },
                    { "accepted", "Accepted" },
                    { "declined", "Declined" },
                    { "withdrawn", "Offer Withdrawn" }
                };
            }
            else
            {
                // Without offer contracts, "no_offer" becomes "Pending" and the contract-only keys
                // are absent. For example, "offer_created" is returned as "offer_created", while
                // "pending" gives "Offer Made" in both modes.
                statusTranslations = new Dictionary<string, string>
                {
                    { "no_offer", "Pending" },
                    { "pending", "Offer Made" },
                    { "accepted", "Accepted" },
                    { "declined", "Declined" },
                    { "withdrawn", "Offer Withdrawn" }
                };
            }

            // Null or whitespace keys are looked up as "". With contracts enabled that gives
            // "Pending". Otherwise there is no such entry, so "" itself is returned.
            if (statusKey.IsNullOrWhiteSpace())
            {
                statusKey = "";
            }

            // Return the display name if the status is found, otherwise return the original statusKey
            return statusTranslations.TryGetValue(statusKey, out var displayName) ? displayName : statusKey;
        }
    }
}
