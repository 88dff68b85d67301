/*
 * Pages through two live-sync endpoints, one for classes and one for deleted objects, and gathers
 * their records into lists. Both methods follow the same pattern. Each request blocks on a
 * thread-pool call, and the page count in each response sets how many passes the loop makes. A
 * stopped sync, a failed page or an exception gives an empty list rather than a partial one. Only
 * that overall failure sets ErrorMessage; problems with single pages are only logged.
 */
using Common;
using Common.Extensions;
using Common.Shared;
using Common.ViewModels;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.LiveSync;
using AdmissionsPlus.Views;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AdmissionsPlus.Controls;
using Newtonsoft.Json;
using Microsoft.VisualBasic;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Returns an empty list both when syncing is off and when a step fails, so callers cannot
        /// tell a failed download from an empty one.
        /// </summary>
        private List<LiveClass> DownloadClassData()
        {
            if (!Session.IsSyncing)
            {
                return new List<LiveClass>();
            }

            // Starts at 1 so the loop makes at least one request. Each response's TotalPages then
            // replaces it, so the loop runs for as many pages as the server reports.
            int totalPages = 1;
            List<LiveClass> allCreatedAndUpdatedClasses = new List<LiveClass>();

            List<LiveClass> createdAndUpdatedClasses = new List<LiveClass>();
            int page = 1;

            try
            {
                for (int i = 0; i < totalPages; i++)
                {
                    // Checked before every page, so a sync stopped partway through throws away the
                    // pages already fetched.
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveClass>();
                    }

                    if (page <= totalPages)
                    {
                        var queryParams = new { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret, page = page, per_list = Helpers.Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE };

                        // Task.Run puts the async request on the thread pool, so blocking on
                        // Result does not wait on the calling thread's synchronization context.
                        var result = Task.Run(() => ApiExtensions.Get<LiveClasses>(Session.SchoolLiveSyncApiUrl, Helpers.Constants.API_LIVE_SYNC_CLASSES, queryParams)).Result;
                        var liveClasses = result.Item1;
                        if (liveClasses == null)
                        {
                            Log.Event("Something went wrong with the API", LogLevel.ERROR);
                            // A failed page still uses up a loop pass without moving page on. With
                            // TotalPages 1 and page 1 failing, the loop ends with page still at 1,
                            // and the check after the loop returns empty.
                            continue;
                        }

                        if (liveClasses.UpdatedClasses == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.ERROR);
                            continue;
                        }

                        createdAndUpdatedClasses = createdAndUpdatedClasses.Concat(liveClasses.UpdatedClasses.ToList()).ToList();
                        totalPages = liveClasses.TotalPages;
                        page++;
                    }
                }

                // Pages left unfetched after the loop mean a request failed, so the partial
                // results are dropped.
                if (page <= totalPages)
                {
                    ErrorMessage = "Cannot download live class data";
                    Log.Event(ErrorMessage, LogLevel.ERROR);

                    return new List<LiveClass>();
                }

                // Results reach the returned list only after the page check has passed.
                allCreatedAndUpdatedClasses.AddRange(createdAndUpdatedClasses);
            }
            catch (Exception ex)
            {
                ErrorMessage = "Cannot download live class data";
                Log.Event(ErrorMessage, ex, LogLevel.ERROR);

                return new List<LiveClass>();
            }

            return allCreatedAndUpdatedClasses;
        }

        /// <summary>
        /// Works like DownloadClassData, but uses the session's own page size. After the initial
        /// sync it asks only for deletions recorded after the last sync time.
        /// </summary>
        private List<DeletedObject> DownloadDeletedObjectData()
        {
            if (!Session.IsSyncing)
            {
                return new List<DeletedObject>();
            }

            int totalPages = 1;
            List<DeletedObject> allDeletedObjects = new List<DeletedObject>();

            List<DeletedObject> deletedObjects = new List<DeletedObject>();
            int page = 1;

            try
            {
                for (int i = 0; i < totalPages; i++)
                {
                    if (!Session.IsSyncing)
                    {
                        return new List<DeletedObject>();
                    }

                    if (page <= totalPages)
                    {
                        // The last-sync time carries milliseconds and a literal Z suffix, and it
                        // is null on an initial sync or when no earlier sync time is held.
                        var queryParams = new { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret, page = page, per_list = Session.LiveSyncDeletedObjectsPaginationSize,
                            updated_after = _isInitialDeletedObjectsSync ? null : _deletedObjectsLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'") };

                        var result = Task.Run(() => ApiExtensions.Get<DeletedObjects>(Session.SchoolLiveSyncApiUrl, Helpers.Constants.API_LIVE_SYNC_DELETED_OBJECTS, queryParams)).Result;
                        var liveDeletedObjects = result.Item1;
                        if (liveDeletedObjects == null)
                        {
                            Log.Event("Something went wrong with the API", LogLevel.ERROR);
                            continue;
                        }

                        if (liveDeletedObjects.Records == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.ERROR);
                            continue;
                        }

                        deletedObjects = deletedObjects.Concat(liveDeletedObjects.Records.ToList()).ToList();
                        totalPages = liveDeletedObjects.TotalPages;
                        page++;
                    }
                }

                // Same rule as the class download: any page left unfetched discards all the
                // deletions gathered so far.
                if (page <= totalPages)
                {
                    ErrorMessage = "Cannot download live deleted objects data";
                    Log.Event(ErrorMessage, LogLevel.ERROR);

                    return new List<DeletedObject>();
                }

                allDeletedObjects.AddRange(deletedObjects);
            }
            catch (Exception ex)
            {
                ErrorMessage = "Cannot download live deleted objects data";
                Log.Event(ErrorMessage, ex, LogLevel.ERROR);

                return new List<DeletedObject>();
            }

            return allDeletedObjects;
        }
    }
}
