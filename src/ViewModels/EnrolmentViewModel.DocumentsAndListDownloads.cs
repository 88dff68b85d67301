/*
 * Merges live-synced documents into the local database and downloads paginated record lists from
 * the school's live sync API: telephones, application forms, general requirements, admission group
 * notes and admission groups. Every method checks Helpers.Session.IsSyncing before starting and
 * again inside its loop, and leaves early when syncing has stopped. The download methods block on
 * each HTTP call, add each page to a running list, and return an empty list if any page fails,
 * after setting ErrorMessage and logging. SyncDocumentData reads and updates instance fields that
 * hold the last document sync times and whether this is the first document sync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.Shared;
using Common.ViewModels;
using MaterialDesignThemes.Wpf;
using Telerik.Windows.Controls;
using Document = AdmissionsPlus.Models.Databases.Document;
using Log = Common.Log;

namespace AdmissionsPlus.ViewModels;

public partial class EnrolmentViewModel : BaseViewModel
{
    #region Sync

    /// <summary>
    /// Replaces each matched student's local documents with the incoming live ones. All removals
    /// and additions are only staged on one context and written by a single SaveChanges at the end.
    /// If the method returns early or throws, nothing is written.
    /// </summary>
    private void SyncDocumentData(List<LiveDocument> updatedLiveDocuments)
    {
        if (!Helpers.Session.IsSyncing) return;

        // An empty batch returns before any database work, so the sync-time settings and
        // _isInitialDocumentSync stay unchanged.
        if (updatedLiveDocuments.IsEmpty()) return;

        try
        {
            using var dbContext = new DbContext();

            // Every student and every document is loaded into memory once. Matching then runs as
            // LINQ to Objects rather than one query per student group.
            var enrolledStudents = dbContext.Set<Student>().ToList();
            var existingDocuments = dbContext.Set<Document>().ToList();

            // LINQ GroupBy accepts null keys, so all documents without a live student id fall into
            // a single group with a null key.
            var groupedLiveGeneralRequirements = updatedLiveDocuments
                .GroupBy(sc => sc.LiveSyncStudentId)
                .ToList();

            var documentsToAdd = new List<Document>();
            var documentsToRemove = new List<Document>();

            foreach (var studentGroup in groupedLiveGeneralRequirements)
            {
                // Returning here skips SaveChanges, so changes staged for earlier groups are
                // dropped when the context is disposed.
                if (!Helpers.Session.IsSyncing) return;

                // The null-key group is skipped as a whole, even when its documents carry an
                // AdmissionsPlusStudentId.
                if (studentGroup.Key == null) continue;

                var existingStudent = enrolledStudents.FirstOrDefault(s => s.LiveSyncStudentId == studentGroup.Key);

                if (existingStudent == null)
                {
                    // The fallback match uses only the first document's AdmissionsPlusStudentId
                    // and assumes the whole group belongs to the same student.
                    var document = studentGroup.FirstOrDefault();
                    if (document?.AdmissionsPlusStudentId != null)
                        existingStudent =
                            enrolledStudents.FirstOrDefault(s => s.AdmissionsPlusId == document.AdmissionsPlusStudentId);
                }

                // Groups with no matching local student are dropped without any log entry.
                if (existingStudent == null) continue;

                // Any existing document that matches the student by either id is removed. The null
                // checks stop a student whose id is null from matching every document whose id is
                // also null. Example: a student with LiveSyncStudentId 7 and a null
                // AdmissionsPlusId removes only documents with LiveSyncStudentId 7.
                documentsToRemove.AddRange(
                    existingDocuments
                        .Where(sc => (sc.LiveSyncStudentId == existingStudent.LiveSyncStudentId &&
                                      existingStudent.LiveSyncStudentId != null) ||
                                     (sc.AdmissionsPlusStudentId == existingStudent.AdmissionsPlusId &&
                                      existingStudent.AdmissionsPlusId != null))
                );

                // StudentId links each new row to the local student's AppId. The other fields are
                // copied unchanged from the live record.
                documentsToAdd.AddRange(studentGroup.Select(sg => new Document
                {
                    LiveSyncDocumentId = sg.LiveSyncDocumentId,
                    AdmissionsPlusStudentId = sg.AdmissionsPlusStudentId,
                    LiveSyncStudentId = sg.LiveSyncStudentId,
                    StudentId = existingStudent.AppId,
                    Name = sg.Name,
                    Type = sg.Type,
                    Summary = sg.Summary,
                    Url = sg.Url,
                    CreatedAt = sg.CreatedAt,
                    UpdatedAt = sg.UpdatedAt
                }));
            }

            // Removals are staged before additions on the same context. Neither reaches the
            // database until SaveChanges.
            dbContext.Set<Document>().RemoveRange(documentsToRemove);
            dbContext.Set<Document>().AddRange(documentsToAdd);

            var existingAppSettings = dbContext.Set<AppSetting>().ToList();

            // A setting is updated only if its row already exists. A missing key is not created,
            // so that timestamp is not stored.
            var lastAppDocumentSyncAt = existingAppSettings.FirstOrDefault(s => s.Key == "App Document Last Sync At");
            var lastWebDocumentSyncAt = existingAppSettings.FirstOrDefault(s => s.Key == "Web Document Last Sync At");

            // The format adds a literal Z and does not convert the value to UTC. A null field
            // stores null as the setting value.
            if (lastAppDocumentSyncAt != null)
                lastAppDocumentSyncAt.Value =
                    _appDocumentLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");

            if (lastWebDocumentSyncAt != null)
                lastWebDocumentSyncAt.Value =
                    _webDocumentLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'");

            // A stop requested at this point also discards the setting updates, because they are
            // saved in the same SaveChanges.
            if (!Helpers.Session.IsSyncing) return;

            dbContext.SaveChanges();

            // This flag is cleared only after a successful save. It stays set if the save throws
            // or the sync is stopped first.
            _isInitialDocumentSync = false;
        }
        catch (Exception error)
        {
            // Failures here are only logged. Unlike the download methods, this method does not set
            // ErrorMessage.
            Log.Event("Cannot update live document data back to the local database", error, SharedEnums.LogLevel.Error);
        }
    }

    /// <summary>
    /// Returns every updated telephone across all pages. An empty list can mean no updates, a
    /// stopped sync or a failure; only a failure sets ErrorMessage.
    /// </summary>
    private List<LiveTelephone> DownloadTelephoneData()
    {
        if (!Helpers.Session.IsSyncing) return new List<LiveTelephone>();

        // maximumPage starts at 1 so the first request always runs. After that it takes the
        // TotalPages value from the latest response.
        var maximumPage = 1;
        var liveTelephonesList = new List<LiveTelephone>();

        var updatedTelephoneList = new List<LiveTelephone>();
        var currentPage = 1;

        try
        {
            // The loop bound is checked again on every pass against the updated maximumPage.
            // Example: if the first page reports TotalPages 3, the counter runs 0, 1, 2 and pages
            // 1, 2, 3 are fetched. If it reports 0, the loop ends after page 1.
            for (var _ = 0; _ < maximumPage; _++)
            {
                if (!Helpers.Session.IsSyncing) return new List<LiveTelephone>();

                // Each pass advances the loop counter, but currentPage only moves after a page
                // that parses. A page that fails here ends the download with an empty list.
                if (currentPage <= maximumPage)
                {
                    // updated_after is null on the initial sync, so no date filter is sent. Later
                    // syncs send the last telephone sync time in the same millisecond format used
                    // for the document settings.
                    var queryParams = new
                    {
                        api_key = Helpers.Session.LiveSyncApiKey,
                        api_secret = Helpers.Session.LiveSyncApiSecret,
                        page = currentPage,
                        per_list = Helpers.Session.LiveSyncTelephonePaginationSize,
                        updated_after = _isInitialTelephoneSync ? null : _telephoneLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'")
                    };

                    // .Result blocks the calling thread until the request finishes. An exception
                    // from the request comes out wrapped in an AggregateException and is handled
                    // by the catch below. Only Item1 of the returned tuple is used.
                    var response = Task.Run(() => ApiExtensions.Get<LiveTelephones>(Helpers.Session.SchoolLiveSyncApiUrl, Helpers.Constants.API_LIVE_SYNC_TELEPHONES, queryParams))
                        .Result;
                    
                    var telephoneData = response.Item1;
                    
                    // A missing page is passed to the catch below, so no partial list is
                    // returned.
                    if (telephoneData == null)
                    {
                        Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                        throw new InvalidOperationException("Live telephone page returned no data");
                    }

                    // Only a null list counts as a parse failure. An empty page list is accepted
                    // and adds nothing.
                    if (telephoneData.UpdatedTelephones == null)
                    {
                        Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                        throw new InvalidOperationException("Live telephone page could not be parsed");
                    }

                    // Concat followed by ToList builds a new list on every page rather than adding
                    // to the existing one.
                    updatedTelephoneList = updatedTelephoneList.Concat(telephoneData.UpdatedTelephones.ToList())
                        .ToList();
                    // The TotalPages value from the most recent page always replaces the earlier
                    // bound, whether it grew or shrank.
                    maximumPage = telephoneData.TotalPages;
                    currentPage++;
                }
            }

            // Results are copied into the return list only after every page has succeeded.
            liveTelephonesList.AddRange(updatedTelephoneList);
        }
        catch (Exception ex)
        {
            // ErrorMessage receives the same text that is logged, so the failure can be shown to
            // the user.
            ErrorMessage = "Cannot download live telephone data";
            Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
            return new List<LiveTelephone>();
        }

        return liveTelephonesList;
    }

    /// <summary>
    /// Follows the same paging and failure pattern as DownloadTelephoneData. It uses the
    /// application form page size and its own initial-sync flag and last-sync time for
    /// updated_after.
    /// </summary>
    private List<LiveApplicationForm> DownloadApplicationFormData()
    {
        if (!Helpers.Session.IsSyncing) return new List<LiveApplicationForm>();

        var maximumPage = 1;
        var liveApplicationFormsList = new List<LiveApplicationForm>();

        var updatedApplicationFormsList = new List<LiveApplicationForm>();
        var currentPage = 1;

        try
        {
            for (var _ = 0; _ < maximumPage; _++)
            {
                if (!Helpers.Session.IsSyncing) return new List<LiveApplicationForm>();

                if (currentPage <= maximumPage)
                {
                    var queryParams = new
                    {
                        api_key = Helpers.Session.LiveSyncApiKey,
                        api_secret = Helpers.Session.LiveSyncApiSecret,
                        page = currentPage,
                        per_list = Helpers.Session.LiveSyncApplicationFormPaginationSize,
                        updated_after = _isInitialApplicationFormSync ? null :
                            _applicationFormLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'")
                    };

                    var response = Task.Run(() => ApiExtensions.Get<LiveApplicationForms>(Helpers.Session.SchoolLiveSyncApiUrl, Helpers.Constants.API_LIVE_SYNC_APPLICATION_FORMS, queryParams))
                        .Result;
                    
                    var applicationFormData = response.Item1;

                    if (applicationFormData == null)
                    {
                        Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                        throw new InvalidOperationException("Live application form page returned no data");
                    }

                    if (applicationFormData.UpdatedApplicationForms == null)
                    {
                        Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                        throw new InvalidOperationException("Live application form page could not be parsed");
                    }

                    updatedApplicationFormsList = updatedApplicationFormsList
                        .Concat(applicationFormData.UpdatedApplicationForms.ToList()).ToList();
                    // If a later page reports fewer total pages, the loop ends sooner.
                    maximumPage = applicationFormData.TotalPages;
                    currentPage++;
                }
            }

            liveApplicationFormsList.AddRange(updatedApplicationFormsList);
        }
        catch (Exception ex)
        {
            ErrorMessage = "Cannot download live application form data";
            Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
            return new List<LiveApplicationForm>();
        }

        return liveApplicationFormsList;
    }

    /// <summary>
    /// Unlike the telephone and application form downloads, no updated_after is sent, so each call
    /// fetches the full set using the default page size constant.
    /// </summary>
    public List<LiveGeneralRequirement> DownloadGeneralRequirementData()
    {
        if (!Helpers.Session.IsSyncing) return new List<LiveGeneralRequirement>();
        
        var maximumPage = 1;
        var liveGeneralRequirementsList = new List<LiveGeneralRequirement>();

        var updatedLiveScreeningCheckList = new List<LiveGeneralRequirement>();
        var currentPage = 1;

        try
        {
            for (var _ = 0; _ < maximumPage; _++)
            {
                // A stop during paging discards pages already fetched and returns an empty list.
                if (!Helpers.Session.IsSyncing) return new List<LiveGeneralRequirement>();

                if (currentPage <= maximumPage)
                {
                    var queryParams = new
                    {
                        api_key = Helpers.Session.LiveSyncApiKey,
                        api_secret = Helpers.Session.LiveSyncApiSecret,
                        page = currentPage,
                        per_list = Helpers.Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
                    };

                    var response = Task.Run(() => ApiExtensions.Get<LiveGeneralRequirements>(Helpers.Session.SchoolLiveSyncApiUrl, Helpers.Constants.API_LIVE_SYNC_GENERAL_REQUIREMENTS, queryParams))
                        .Result;
                    
                    var generalRequirementData = response.Item1;

                    if (generalRequirementData == null)
                    {
                        Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                        throw new InvalidOperationException("Live general requirement page returned no data");
                    }

                    if (generalRequirementData.UpdatedGeneralRequirements == null)
                    {
                        Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                        throw new InvalidOperationException("Live general requirement page could not be parsed");
                    }

                    updatedLiveScreeningCheckList = updatedLiveScreeningCheckList
                        .Concat(generalRequirementData.UpdatedGeneralRequirements.ToList()).ToList();
                    // TotalPages from each page sets how many passes the loop runs, as in the
                    // telephone download.
                    maximumPage = generalRequirementData.TotalPages;
                    currentPage++;
                }
            }

            liveGeneralRequirementsList.AddRange(updatedLiveScreeningCheckList);
        }
        catch (Exception ex)
        {
            // Any exception, including a failed request or either null check above, ends here with
            // an empty list.
            ErrorMessage = "Cannot download live general requirement data";
            Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
            return new List<LiveGeneralRequirement>();
        }

        return liveGeneralRequirementsList;
    }

    /// <summary>
    /// Downloads every admission group note with no date filter, using the same paging loop, null
    /// checks and empty-list-on-failure behaviour as the general requirement download.
    /// </summary>
    public List<LiveAdmissionGroupNote> DownloadAdmissionGroupNoteData()
    {
        if (!Helpers.Session.IsSyncing) return new List<LiveAdmissionGroupNote>();

        var maximumPage = 1;
        var liveAdmissionGroupNotesList = new List<LiveAdmissionGroupNote>();

        var updatedLiveAdmissionGroupNoteList = new List<LiveAdmissionGroupNote>();
        var currentPage = 1;

        try
        {
            for (var _ = 0; _ < maximumPage; _++)
            {
                if (!Helpers.Session.IsSyncing) return new List<LiveAdmissionGroupNote>();

                if (currentPage <= maximumPage)
                {
                    var queryParams = new
                    {
                        api_key = Helpers.Session.LiveSyncApiKey,
                        api_secret = Helpers.Session.LiveSyncApiSecret,
                        page = currentPage,
                        per_list = Helpers.Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
                    };

                    var response = Task.Run(() => ApiExtensions.Get<LiveAdmissionGroupNotes>(Helpers.Session.SchoolLiveSyncApiUrl, Helpers.Constants.API_LIVE_SYNC_ADMISSION_GROUP_NOTES, queryParams))
                        .Result;
                    
                    var admissionGroupNoteData = response.Item1;

                    if (admissionGroupNoteData == null)
                    {
                        Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                        throw new InvalidOperationException("Live admission group note page returned no data");
                    }

                    // A null notes collection is treated as an unreadable page and ends the whole
                    // download.
                    if (admissionGroupNoteData.UpdatedAdmissionGroupNotes == null)
                    {
                        Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                        throw new InvalidOperationException("Live admission group note page could not be parsed");
                    }

                    updatedLiveAdmissionGroupNoteList = updatedLiveAdmissionGroupNoteList
                        .Concat(admissionGroupNoteData.UpdatedAdmissionGroupNotes.ToList()).ToList();
                    maximumPage = admissionGroupNoteData.TotalPages;
                    currentPage++;
                }
            }

            liveAdmissionGroupNotesList.AddRange(updatedLiveAdmissionGroupNoteList);
        }
        catch (Exception ex)
        {
            // The returned list is empty here, so callers cannot tell a failure from an empty
            // result without checking ErrorMessage.
            ErrorMessage = "Cannot download live admission group note data";
            Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
            return new List<LiveAdmissionGroupNote>();
        }

        return liveAdmissionGroupNotesList;
    }

    /// <summary>
    /// Downloads every admission group with no date filter. The paging, the checks on IsSyncing and
    /// the failure handling match the other full downloads.
    /// </summary>
    public List<LiveAdmissionGroup> DownloadAdmissionGroupData()
    {
        if (!Helpers.Session.IsSyncing) return new List<LiveAdmissionGroup>();

        var maximumPage = 1;
        var liveAdmissionGroupList = new List<LiveAdmissionGroup>();

        var updatedLiveAdmissionGroupList = new List<LiveAdmissionGroup>();
        var currentPage = 1;

        try
        {
            for (var _ = 0; _ < maximumPage; _++)
            {
                if (!Helpers.Session.IsSyncing) return new List<LiveAdmissionGroup>();

                if (currentPage <= maximumPage)
                {
                    var queryParams = new
                    {
                        api_key = Helpers.Session.LiveSyncApiKey,
                        api_secret = Helpers.Session.LiveSyncApiSecret,
                        page = currentPage,
                        per_list = Helpers.Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
                    };

                    // The request blocks this thread for each page, so the total wait grows with
                    // the number of pages.
                    var response = Task.Run(() => ApiExtensions.Get<LiveAdmissionGroups>(Helpers.Session.SchoolLiveSyncApiUrl, Helpers.Constants.API_LIVE_SYNC_ADMISSION_GROUPS, queryParams))
                        .Result;
                    
                    var admissionGroupData = response.Item1;

                    if (admissionGroupData == null)
                    {
                        Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                        throw new InvalidOperationException("Live admission group page returned no data");
                    }

                    if (admissionGroupData.UpdatedAdmissionGroups == null)
                    {
                        Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                        throw new InvalidOperationException("Live admission group page could not be parsed");
                    }

                    // Pages are added in the order they were fetched, so the result keeps the
                    // API's page order.
                    updatedLiveAdmissionGroupList = updatedLiveAdmissionGroupList
                        .Concat(admissionGroupData.UpdatedAdmissionGroups.ToList()).ToList();
                    maximumPage = admissionGroupData.TotalPages;
                    currentPage++;
                }
            }

            // The result list is filled only after every page has succeeded, so a partial download
            // is never returned.
            liveAdmissionGroupList.AddRange(updatedLiveAdmissionGroupList);
        }
        catch (Exception ex)
        {
            ErrorMessage = "Cannot download live admission group data";
            Log.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
            return new List<LiveAdmissionGroup>();
        }

        return liveAdmissionGroupList;
    }

    #endregion
}
