/*
 * Pulls seven sets of course-setup reference data from the school's live sync API, one method per
 * set, and returns each set as a flat list. Every method follows the same steps. It checks
 * Session.IsSyncing, then requests pages starting at 1 with the session's URL, key and secret,
 * appends each page's records, and lets each response's TotalPages set how many pages are fetched.
 * All of them share the view model's ErrorMessage, which they set on failure. Each stops with an
 * empty list when syncing is switched off, a page comes back null or unreadable, or a call throws.
 * No method reads another's result, so a caller gets either every fetched page or an empty list.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Returns every dependent course record across all pages, or an empty list when syncing is
        /// off, a page fails or an exception is thrown. The calling thread is blocked until each
        /// page has arrived, because each request is waited on through Result.
        /// </summary>
        public List<LiveDependentCourse> DownloadDependentCourseData()
        {
            // This is checked before any request, so no API call is made when syncing is not
            // active; ErrorMessage is left unchanged in this case.
            if (!Session.IsSyncing)
            {
                return new List<LiveDependentCourse>();
            }

            int totalPages = 1; // We know there's at least one "page".

            // results gathers records page by page, and OutDependentCourses is filled only after
            // the loop ends, so each early return hands back a new empty list rather than the
            // pages gathered so far.
            List<LiveDependentCourse> OutDependentCourses = new List<LiveDependentCourse>();
            List<LiveDependentCourse> results = new List<LiveDependentCourse>();
            int pageNumber = 1;

            try
            {
                // The bound is read again on each pass, so it follows the TotalPages of the latest
                // response. For example, if the first page reports TotalPages = 3, the loop runs
                // three times and asks for pages 1, 2 and 3, up to 3000 records. If the first page
                // reports 0, the loop ends after that page. A failed page ends the download with
                // an empty list and sets ErrorMessage.
                for (int i = 0; i < totalPages; i++)
                {
                    // This is checked again before each page, so turning syncing off mid-download
                    // drops the pages already fetched and returns an empty list without setting
                    // ErrorMessage.
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveDependentCourse>();
                    }

                    LiveDependentCourses DependentCoursesData;

                    // pageNumber is incremented together with i on each completed pass, so it
                    // stays at i + 1 and this check matches the loop condition.
                    if (pageNumber <= totalPages)
                    {
                        // The key and secret go with every page request as query values; page
                        // selects which page is returned, starting at 1, and per_list sets the
                        // page size.
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = pageNumber,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
                        };
                        // Task.Run moves the request onto a thread-pool thread and Result blocks
                        // until it ends. Only Item1 of the returned tuple is used. An exception
                        // raised by the request surfaces through Result and is handled by the
                        // catch below.
                        DependentCoursesData = Task.Run(() => ApiExtensions.Get<LiveDependentCourses>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_DEPENDENT_COURSES, queryParams)).Result.Item1;

                        // A null result means no usable response. The download ends and no
                        // partial list is returned.
                        if (DependentCoursesData == null)
                        {
                            Log.Event("Something went wrong with the API", LogLevel.Error);
                            ErrorMessage = "Cannot download live dependent course data";
                            return new List<LiveDependentCourse>();
                        }

                        // The response arrived but the record list could not be read. It is
                        // handled like a failed call.
                        if (DependentCoursesData.UpdatedDependentCourses == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.Error);
                            ErrorMessage = "Cannot download live dependent course data";
                            return new List<LiveDependentCourse>();
                        }
                        // Concat followed by ToList builds a new list holding the earlier pages
                        // and then this page, so records keep the server's page order and any
                        // record repeated across pages is kept twice.
                        results = results.Concat(DependentCoursesData.UpdatedDependentCourses.ToList()).ToList();
                        // The bound is overwritten by every page, not only the first. If page 1
                        // reports 2 and page 2 reports 4, the loop goes on to pages 3 and 4 (as
                        // long as those pages still report 4); if page 2 reports 1, the loop stops
                        // after page 2.
                        totalPages = DependentCoursesData.TotalPages;
                        pageNumber++;
                    }
                }

                // This is reached only when every requested page was read, so the output holds all
                // gathered records in page order.
                OutDependentCourses.AddRange(results);
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while waiting on a request, is logged with
                // its details and replaces whatever was collected with an empty list.
                ErrorMessage = "Cannot download live dependent course data";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
                return new List<LiveDependentCourse>();
            }

            return OutDependentCourses;
        }

        /// <summary>
        /// Returns every specific requirement record across all pages. It follows the same paging
        /// and failure rules as DownloadDependentCourseData, differing only in endpoint, response
        /// type and error text.
        /// </summary>
        public List<LiveSpecificRequirement> DownloadSpecificRequirementData()
        {
            if (!Session.IsSyncing)
            {
                return new List<LiveSpecificRequirement>();
            }

            int totalPages = 1; // We know there's at least one "page".

            List<LiveSpecificRequirement> OutSpecificRequirements = new List<LiveSpecificRequirement>();
            List<LiveSpecificRequirement> results = new List<LiveSpecificRequirement>();
            int pageNumber = 1;

            try
            {
                // A page that fails or cannot be read ends the download with an empty list.
                for (int i = 0; i < totalPages; i++)
                {
                    // If syncing is switched off between pages, the download ends with an empty
                    // list and ErrorMessage is left unchanged.
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveSpecificRequirement>();
                    }

                    LiveSpecificRequirements SpecificRequirementsData;

                    if (pageNumber <= totalPages)
                    {
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = pageNumber,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
                        };

                        // The call blocks on the thread-pool request, and Item1 holds the parsed
                        // page, which may be null.
                        SpecificRequirementsData = Task.Run(() => ApiExtensions.Get<LiveSpecificRequirements>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_SPECIFIC_REQUIREMENTS, queryParams)).Result.Item1;

                        // A null page means there was no usable response, and the pages already
                        // gathered are dropped.
                        if (SpecificRequirementsData == null)
                        {
                            Log.Event("Something went wrong with the API", LogLevel.Error);
                            ErrorMessage = "Cannot download live specific requirement data";
                            return new List<LiveSpecificRequirement>();
                        }

                        // A response whose record list is null is treated as unreadable and fails
                        // the whole download. An empty but non-null list passes and simply adds
                        // nothing.
                        if (SpecificRequirementsData.UpdatedSpecificRequirements == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.Error);
                            ErrorMessage = "Cannot download live specific requirement data";
                            return new List<LiveSpecificRequirement>();
                        }
                        results = results.Concat(SpecificRequirementsData.UpdatedSpecificRequirements.ToList()).ToList();
                        // This page's TotalPages becomes the new loop bound, so a value of 0 or
                        // less on page 1 stops the loop after that single page.
                        totalPages = SpecificRequirementsData.TotalPages;
                        pageNumber++;
                    }
                }

                OutSpecificRequirements.AddRange(results);
            }
            catch (Exception ex)
            {
                // The message is set before logging, so the log entry and the value shown through
                // ErrorMessage carry the same text.
                ErrorMessage = "Cannot download live specific requirement data";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
                return new List<LiveSpecificRequirement>();
            }

            return OutSpecificRequirements;
        }

        /// <summary>
        /// Returns every specific requirement group record across all pages, with the same paging,
        /// cancellation and failure handling as the two methods above.
        /// </summary>
        public List<LiveSpecificRequirementGroup> DownloadSpecificRequirementGroupData()
        {
            if (!Session.IsSyncing)
            {
                return new List<LiveSpecificRequirementGroup>();
            }

            int totalPages = 1; // We know there's at least one "page".

            List<LiveSpecificRequirementGroup> OutSpecificRequirementGroup = new List<LiveSpecificRequirementGroup>();
            List<LiveSpecificRequirementGroup> results = new List<LiveSpecificRequirementGroup>();
            int pageNumber = 1;

            try
            {
                // The loop bound follows the TotalPages of the most recent readable response. A
                // failed page ends the download with an empty list.
                for (int i = 0; i < totalPages; i++)
                {
                    // A sync switched off between pages returns an empty list, and ErrorMessage
                    // keeps its earlier value.
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveSpecificRequirementGroup>();
                    }

                    LiveSpecificRequirementGroups SpecificRequirementsGroupData;

                    if (pageNumber <= totalPages)
                    {
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = pageNumber,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
                        };

                        // Item1 is the parsed page; the rest of the returned tuple is not read.
                        SpecificRequirementsGroupData = Task.Run(() => ApiExtensions.Get<LiveSpecificRequirementGroups>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_SPECIFIC_REQUIREMENT_GROUPS, queryParams)).Result.Item1;

                        if (SpecificRequirementsGroupData == null)
                        {
                            Log.Event("Something went wrong with the API", LogLevel.Error);
                            ErrorMessage = "Cannot download live specific requirement group data";
                            return new List<LiveSpecificRequirementGroup>();
                        }

                        // An empty but non-null group list passes this check and adds nothing,
                        // while a null list ends the download.
                        if (SpecificRequirementsGroupData.UpdatedSpecificRequirementGroups == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.Error);
                            ErrorMessage = "Cannot download live specific requirement group data";
                            return new List<LiveSpecificRequirementGroup>();
                        }
                        results = results.Concat(SpecificRequirementsGroupData.UpdatedSpecificRequirementGroups.ToList()).ToList();
                        // For example, with every page reporting TotalPages 3, the method requests
                        // pages 1 to 3 and returns the three pages' groups in order.
                        totalPages = SpecificRequirementsGroupData.TotalPages;
                        pageNumber++;
                    }
                }

                OutSpecificRequirementGroup.AddRange(results);
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the loop ends here, and the groups already gathered
                // are dropped.
                ErrorMessage = "Cannot download live specific requirement group data";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
                return new List<LiveSpecificRequirementGroup>();
            }

            return OutSpecificRequirementGroup;
        }

        /// <summary>
        /// Returns every conversion grade record across all pages, using the same paging loop and
        /// the same all-or-nothing result as the other download methods.
        /// </summary>
        public List<LiveConversionGrade> DownloadConversionGradeData()
        {
            if (!Session.IsSyncing)
            {
                return new List<LiveConversionGrade>();
            }

            int totalPages = 1; // We know there's at least one "page".

            List<LiveConversionGrade> OutConversionGrades = new List<LiveConversionGrade>();
            List<LiveConversionGrade> results = new List<LiveConversionGrade>();
            int pageNumber = 1;

            try
            {
                // The loop bound follows the TotalPages of the most recent readable response. A
                // failed page ends the download with an empty list.
                for (int i = 0; i < totalPages; i++)
                {
                    // Cancelling between pages gives an empty list without a logged error.
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveConversionGrade>();
                    }

                    LiveConversionGrades ConversionGradeData;

                    if (pageNumber <= totalPages)
                    {
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = pageNumber,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
                        };

                        // The blocking wait through Result means a request that throws is reported
                        // by the catch below, not by the null checks.
                        ConversionGradeData = Task.Run(() => ApiExtensions.Get<LiveConversionGrades>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_CONVERSION_GRADES, queryParams)).Result.Item1;

                        if (ConversionGradeData == null)
                        {
                            Log.Event("Something went wrong with the API", LogLevel.Error);
                            ErrorMessage = "Cannot download live conversion grade data";
                            return new List<LiveConversionGrade>();
                        }

                        // A null grade list is handled as a parse failure, not as an empty page.
                        if (ConversionGradeData.UpdatedConversionGrades == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.Error);
                            ErrorMessage = "Cannot download live conversion grade data";
                            return new List<LiveConversionGrade>();
                        }
                        results = results.Concat(ConversionGradeData.UpdatedConversionGrades.ToList()).ToList();
                        // The loop keeps fetching while i is below the latest reported TotalPages,
                        // so a bound that shrinks on a later page ends the loop early.
                        totalPages = ConversionGradeData.TotalPages;
                        pageNumber++;
                    }
                }

                OutConversionGrades.AddRange(results);
            }
            catch (Exception ex)
            {
                // The error text is shared with the two null-page cases above, so the message
                // alone does not say which failure occurred; the log entry does.
                ErrorMessage = "Cannot download live conversion grade data";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
                return new List<LiveConversionGrade>();
            }

            return OutConversionGrades;
        }

        /// <summary>
        /// Returns every form group record across all pages, with the same paging, cancellation and
        /// failure rules as the other download methods.
        /// </summary>
        public List<LiveFormGroup> DownloadFormGroupData()
        {
            if (!Session.IsSyncing)
            {
                return new List<LiveFormGroup>();
            }

            int totalPages = 1; // We know there's at least one "page".

            List<LiveFormGroup> OutFormGroups = new List<LiveFormGroup>();
            List<LiveFormGroup> results = new List<LiveFormGroup>();
            int pageNumber = 1;

            try
            {
                // The loop bound follows the TotalPages of the most recent readable response. A
                // failed page ends the download with an empty list.
                for (int i = 0; i < totalPages; i++)
                {
                    // Turning syncing off between pages drops the form groups already fetched.
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveFormGroup>();
                    }

                    LiveFormGroups FormGroupData;

                    if (pageNumber <= totalPages)
                    {
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = pageNumber,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
                        };

                        // Each page is fetched in turn, and the next request starts only after
                        // this one has been waited on.
                        FormGroupData = Task.Run(() => ApiExtensions.Get<LiveFormGroups>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_FORM_GROUPS, queryParams)).Result.Item1;

                        if (FormGroupData == null)
                        {
                            Log.Event("Something went wrong with the API", LogLevel.Error);
                            ErrorMessage = "Cannot download live form group data";
                            return new List<LiveFormGroup>();
                        }

                        // A null list ends the download with an empty result, even if earlier
                        // pages were read.
                        if (FormGroupData.UpdatedFormGroups == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.Error);
                            ErrorMessage = "Cannot download live form group data";
                            return new List<LiveFormGroup>();
                        }
                        // If page 1 holds 5 groups and page 2 holds 2, results holds 5 after the
                        // first pass and 7 after the second.
                        results = results.Concat(FormGroupData.UpdatedFormGroups.ToList()).ToList();
                        totalPages = FormGroupData.TotalPages;
                        pageNumber++;
                    }
                }

                OutFormGroups.AddRange(results);
            }
            catch (Exception ex)
            {
                // An exception anywhere in the loop, including in the Concat step, gives an empty
                // list here.
                ErrorMessage = "Cannot download live form group data";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
                return new List<LiveFormGroup>();
            }

            return OutFormGroups;
        }

        /// <summary>
        /// Returns every block record across all pages, fetched and validated the same way as the
        /// other download methods.
        /// </summary>
        public List<LiveBlock> DownloadBlockData()
        {
            if (!Session.IsSyncing)
            {
                return new List<LiveBlock>();
            }

            int totalPages = 1; // We know there's at least one "page".

            List<LiveBlock> OutBlocks = new List<LiveBlock>();
            List<LiveBlock> results = new List<LiveBlock>();
            int pageNumber = 1;

            try
            {
                // The loop bound follows the TotalPages of the most recent readable response. A
                // failed page ends the download with an empty list.
                for (int i = 0; i < totalPages; i++)
                {
                    // Cancelling between pages gives an empty list and leaves ErrorMessage
                    // unchanged.
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveBlock>();
                    }

                    LiveBlocks BlockData;

                    if (pageNumber <= totalPages)
                    {
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = pageNumber,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
                        };

                        // Item1 carries the parsed page, or null when no usable body came back.
                        BlockData = Task.Run(() => ApiExtensions.Get<LiveBlocks>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_BLOCKS, queryParams)).Result.Item1;

                        if (BlockData == null)
                        {
                            Log.Event("Something went wrong with the API", LogLevel.Error);
                            ErrorMessage = "Cannot download live block data";
                            return new List<LiveBlock>();
                        }

                        // An empty but non-null block list is accepted and adds nothing; only a
                        // null list counts as a failure.
                        if (BlockData.UpdatedBlocks == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.Error);
                            ErrorMessage = "Cannot download live block data";
                            return new List<LiveBlock>();
                        }
                        results = results.Concat(BlockData.UpdatedBlocks.ToList()).ToList();
                        // A page reporting TotalPages 1 stops the loop after it, however many
                        // pages an earlier response reported.
                        totalPages = BlockData.TotalPages;
                        pageNumber++;
                    }
                }

                OutBlocks.AddRange(results);
            }
            catch (Exception ex)
            {
                // Any exception is logged with its details and yields an empty list, so no partial
                // set of blocks reaches the caller.
                ErrorMessage = "Cannot download live block data";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
                return new List<LiveBlock>();
            }

            return OutBlocks;
        }

        /// <summary>
        /// Returns every class block record across all pages, under the same paging and
        /// all-or-nothing rules as the other download methods.
        /// </summary>
        public List<LiveClassBlock> DownloadClassBlockData()
        {
            if (!Session.IsSyncing)
            {
                return new List<LiveClassBlock>();
            }

            int totalPages = 1; // We know there's at least one "page".

            List<LiveClassBlock> OutClassBlocks = new List<LiveClassBlock>();
            List<LiveClassBlock> results = new List<LiveClassBlock>();
            int pageNumber = 1;

            try
            {
                // The loop bound follows the TotalPages of the most recent readable response. A
                // failed page ends the download with an empty list.
                for (int i = 0; i < totalPages; i++)
                {
                    // Cancelling between pages gives an empty list without an error message.
                    if (!Session.IsSyncing)
                    {
                        return new List<LiveClassBlock>();
                    }

                    LiveClassBlocks ClassBlockData;

                    if (pageNumber <= totalPages)
                    {
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = pageNumber,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE
                        };

                        // The request runs on a thread-pool thread while this thread waits on
                        // Result for it.
                        ClassBlockData = Task.Run(() => ApiExtensions.Get<LiveClassBlocks>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_CLASS_BLOCKS, queryParams)).Result.Item1;

                        if (ClassBlockData == null)
                        {
                            Log.Event("Something went wrong with the API", LogLevel.Error);
                            ErrorMessage = "Cannot download live class block data";
                            return new List<LiveClassBlock>();
                        }

                        // A null class block list is treated as unreadable data and ends the
                        // download.
                        if (ClassBlockData.UpdatedClassBlocks == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", LogLevel.Error);
                            ErrorMessage = "Cannot download live class block data";
                            return new List<LiveClassBlock>();
                        }
                        results = results.Concat(ClassBlockData.UpdatedClassBlocks.ToList()).ToList();
                        // This response's TotalPages sets whether another page is requested on the
                        // next pass.
                        totalPages = ClassBlockData.TotalPages;
                        pageNumber++;
                    }
                }

                OutClassBlocks.AddRange(results);
            }
            catch (Exception ex)
            {
                // Exceptions from the request or the merge are logged here, and an empty list is
                // returned.
                ErrorMessage = "Cannot download live class block data";
                Log.Event(ErrorMessage, ex, LogLevel.Error);
                return new List<LiveClassBlock>();
            }

            // This is reached only when every requested page was read without error.
            return OutClassBlocks;
        }
    }
}
