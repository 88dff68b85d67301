/*
 * Pulls the school's staff list from the live sync API page by page and merges it into the local
 * Staff table. DownloadStaffData returns either every page or an empty list. SyncStaffData takes
 * that list, updates local rows matched by either id, and inserts the rest in one save. Both
 * methods check Session.IsSyncing between steps, so clearing that flag stops the work early with
 * nothing returned or saved. An empty download result makes SyncStaffData return without touching
 * the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.Shared;
using static Common.Shared.SharedEnums;
using Staff = AdmissionsPlus.Models.Databases.Staff;

namespace AdmissionsPlus.Helpers
{
    /// <summary>
    /// Holds no state; its public methods are static and share data only through the list one
    /// returns and the other takes.
    /// </summary>
    public class StaffSyncHelper
    {
        #region Sync

        /// <summary>
        ///     Handle pagination data
        /// </summary>
        /// <returns></returns>
        public static List<LiveStaff> DownloadStaffData()
        {
            //Verify status
            if (!Session.IsSyncing)
            {
                // An empty list, not null, comes back on every early exit, and SyncStaffData
                // treats an empty list as nothing to do.
                return new List<LiveStaff>();
            }

            //Init list variable
            var totalPages = 1;
            var liveStaffs = new List<LiveStaff>();
            // Pages are gathered here first and copied into liveStaffs only after every page has
            // arrived, so a partial download is never returned.
            var updatedLiveStaffs = new List<LiveStaff>();
            var currentPage = 1;

            //Handle API and pagination data
            try
            {
                // The bound is re-read on each pass because each response's TotalPages replaces
                // totalPages; with 3 pages and no failures, passes 0, 1 and 2 fetch pages 1, 2 and
                // 3 and leave currentPage at 4.
                for (var i = 0; i < totalPages; i++)
                {
                    //Verify status
                    if (!Session.IsSyncing)
                    {
                        // Stopping mid-download discards the pages already fetched.
                        return new List<LiveStaff>
                            ();
                    }

                    //Get data from API
                    if (currentPage <= totalPages)
                    {
                        //Prepare the query parameters
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = currentPage,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_STAFF_PER_PAGE
                        };

                        //Call API
                        var liveStaffsInfo =
                            Task.Run(() => ApiExtensions.Get<LiveStaffs>(Session.SchoolLiveSyncApiUrl, "staffs",
                                queryParams)).Result.Item1;

                        //Check status
                        if (liveStaffsInfo == null)
                        {
                            // A failed page leaves currentPage unchanged, so the next pass asks
                            // for the same page again. That retry still uses up one of the
                            // totalPages passes; a page left unread empties the result below.
                            Log.Event("Something went wrong with the API", LogLevel.ERROR);
                        }
                        else
                        {
                            // A response without a staff list is treated like a failed call: the
                            // page is not counted, and the same page is requested on the next
                            // pass.
                            if (liveStaffsInfo.UpdatedStaffs == null)
                            {
                                Log.Event("Something went wrong with the API - The system can not parse the data",
                                    LogLevel.ERROR);
                            }
                            else
                            {
                                //Concat data
                                updatedLiveStaffs = updatedLiveStaffs.Concat(liveStaffsInfo.UpdatedStaffs.ToList()).ToList();

                                //Get total pages
                                totalPages = liveStaffsInfo.TotalPages;

                                //Next page
                                currentPage += 1;
                            }
                        }
                    }
                }

                //Verify that every page was downloaded
                if (currentPage <= totalPages)
                {
                    // Example: with 3 pages and page 2 failing once, the passes fetch page 1,
                    // fail, then fetch page 2. That leaves currentPage at 3, which is not past
                    // totalPages, so everything is dropped.
                    Log.Event("Cannot download all pages of staff data", LogLevel.ERROR);
                    return new List<LiveStaff>();
                }

                //Store data
                liveStaffs.AddRange(updatedLiveStaffs);
            }
            catch (Exception ex)
            {
                // Any exception ends the download with an empty list, including an
                // AggregateException from waiting on the API task through .Result.
                Log.Event("Cannot download staff data", ex, LogLevel.ERROR);
                return new List<LiveStaff>();
            }

            //Return data
            return liveStaffs;
        }

        /// <summary>
        ///     This function is used to sync staff data
        /// </summary>
        /// <param name="updatedLiveStaffs"></param>
        public static void SyncStaffData(List<LiveStaff> updatedLiveStaffs)
        {
            //Verify source data
            if (updatedLiveStaffs.IsEmpty() ||
                !Session.IsSyncing)
            {
                // Nothing is read or written when the list is empty or syncing has stopped.
                return;
            }

            //Init variables
            var createdStaffs = new List<Staff>();

            //Sync data
            try
            {
                // All reads, in-place edits and inserts share this one context, so they reach the
                // database together through the single SaveChanges call at the end.
                using (var dbContext = new DbContext())
                {
                    //Read all data in database
                    var currentLocalStaffs = dbContext.Set<Staff>().ToList();

                    //Read live data
                    foreach (var updatedLiveStaff in updatedLiveStaffs)
                    {
                        // Each record has its own try, so one bad record is logged and skipped
                        // without stopping the rest of the batch.
                        try
                        {
                            //Verify status
                            if (!Session.IsSyncing)
                            {
                                // Returning here leaves the using block before SaveChanges, so
                                // edits and inserts already made for earlier records in this batch
                                // are not saved.
                                return;
                            }

                            //Verify required fields to sync
                            if (updatedLiveStaff.LiveSyncStaffId == null && updatedLiveStaff.AdmissionsPlusStaffId == null)
                            {
                                // A record with neither id is neither inserted nor used to update
                                // anything.
                                continue;
                            }

                            //Get staff data
                            var existingStaff =
                                currentLocalStaffs.FirstOrDefault(s =>
                                    (s.LiveSyncStaffId != null && updatedLiveStaff.LiveSyncStaffId != null &&
                                     s.LiveSyncStaffId == updatedLiveStaff.LiveSyncStaffId) ||
                                    (s.AdmissionsPlusId != null && updatedLiveStaff.AdmissionsPlusStaffId != null &&
                                     s.AdmissionsPlusId == updatedLiveStaff.AdmissionsPlusStaffId));

                            //Load data
                            if (existingStaff == null)
                            {
                                //Check data again with the live sync staff id
                                if (updatedLiveStaff.LiveSyncStaffId != null)
                                {
                                    // The in-memory lookup above matched on either id, with both
                                    // sides non-null, against the rows read at the start. This
                                    // second lookup asks the context again by LiveSyncStaffId
                                    // alone, and a row found only here is skipped rather than
                                    // updated.
                                    existingStaff =
                                        dbContext.Set<Staff>().FirstOrDefault(s =>
                                            s.LiveSyncStaffId == updatedLiveStaff.LiveSyncStaffId);
                                    if (existingStaff != null)
                                    {
                                        continue;
                                    }
                                }

                                //Create data model
                                var staff = new Staff
                                {
                                    LiveSyncStaffId = updatedLiveStaff.LiveSyncStaffId,
                                    AdmissionsPlusId = updatedLiveStaff.AdmissionsPlusStaffId,
                                    Email = updatedLiveStaff.Email,
                                    FirstName = updatedLiveStaff.FirstName,
                                    LastName = updatedLiveStaff.LastName,
                                    JobRoles = updatedLiveStaff.JobRoles.CleanList(),
                                    KeyContact = updatedLiveStaff.KeyContact,
                                    Role = updatedLiveStaff.Role,
                                    CreatedAt = updatedLiveStaff.CreatedAt,
                                    UpdatedAt = updatedLiveStaff.UpdatedAt
                                };

                                //Add data to context
                                createdStaffs.Add(staff);
                            }
                            else
                            {
                                // A matched row is edited in place and written only by the final
                                // SaveChanges.
                                UpdateStaffData(existingStaff, updatedLiveStaff);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Event("Cannot sync staff Admissions+ Id '" + updatedLiveStaff.AdmissionsPlusStaffId +
                                      "' (First Name '" + updatedLiveStaff.FirstName + "' - Last Name '" +
                                      updatedLiveStaff.LastName + "')", ex, LogLevel.ERROR);
                        }
                    }

                    //Insert new staffs
                    if (createdStaffs.IsNotEmpty())
                    {
                        // New rows are added only after the loop, and each record is matched
                        // against rows read before it, so two live records with the same unmatched
                        // id both become new rows.
                        dbContext.Set<Staff>().AddRange(createdStaffs);
                    }

                    //Save changes if any
                    if (!Session.IsSyncing)
                    {
                        // A stop at this point still discards the whole batch, because the edits
                        // and inserts are only staged in the context.
                        return;
                    }

                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // A failure while opening the context, reading the table or saving is logged here
                // and ends the sync without rethrowing.
                Log.Event("Cannot update live staff data back to the local database", ex, LogLevel.ERROR);
            }
        }

        /// <summary>
        ///     This function is used to update staff data
        /// </summary>
        /// <param name="existingStaff"></param>
        /// <param name="updatedLiveStaff"></param>
        private static void UpdateStaffData(Staff existingStaff, LiveStaff updatedLiveStaff)
        {
            //Update data
            existingStaff.LiveSyncStaffId = updatedLiveStaff.LiveSyncStaffId;
            // Both ids take the live values, so a row matched by one id gets a null for the other
            // when the live record lacks it.
            existingStaff.AdmissionsPlusId = updatedLiveStaff.AdmissionsPlusStaffId;
            existingStaff.Email = updatedLiveStaff.Email;
            existingStaff.FirstName = updatedLiveStaff.FirstName;
            existingStaff.LastName = updatedLiveStaff.LastName;
            existingStaff.JobRoles = updatedLiveStaff.JobRoles.CleanList();
            existingStaff.KeyContact = updatedLiveStaff.KeyContact;
            existingStaff.Role = updatedLiveStaff.Role;
            // CreatedAt keeps its stored value; only UpdatedAt comes from the live record.
            existingStaff.UpdatedAt = updatedLiveStaff.UpdatedAt;
        }

        #endregion
    }
}
