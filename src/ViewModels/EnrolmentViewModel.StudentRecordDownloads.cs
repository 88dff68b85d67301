/*
 * Pulls seven kinds of record from the school's liveSync endpoint into lists for the enrolment
 * view model, with one method per kind and all of them built the same way. Each method checks
 * Session.IsSyncing, then asks for pages one at a time using the session's API key and secret,
 * blocking on each request. It grows its loop bound from the TotalPages value that each response
 * reports. Every failure path logs, sets the shared ErrorMessage property and returns a new empty
 * list in place of any partial result. Only the admission offer download reads extra view model
 * state: the initial-sync flag and the last-sync time.
 */
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Common.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.CSharp.RuntimeBinder;
using System.IO;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Policy;
using System.Data.SQLite;
using System.Security.Claims;
using System.ServiceModel;
using System.Net.Mail;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models;
using AdmissionsPlus.Models.LiveSync;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        #region Public Members

        /// <summary>
        /// Downloads every page of live school history through the liveSync API and returns the
        /// records in page order. It returns an empty list, never null, when syncing is off at the
        /// start or before any page, when a page request fails, or when any exception is thrown.
        /// </summary>
        public List<LiveSchoolHistory> DownloadSchoolHistoryData()
        {
            try 
            {
                // Checked before any request, so no call is made when syncing is already off;
                // ErrorMessage is left as it was on this path.
                if (!Session.IsSyncing) return new List<LiveSchoolHistory>();

                // Starts at 1 so the loop runs at least once; the real count is only known once
                // the first response arrives and replaces this value.
                int totalPagesToPage = 1;
                var LiveSchoolHistoryResult = new List<LiveSchoolHistory>();
                var ReturnFinalLiveSchoolHistoryResult = new List<LiveSchoolHistory>();
                // Server pages are numbered from 1 while the loop index starts at 0, so at the
                // start of each pass this counter equals the loop index plus one.
                int currentPageCounter = 1;
                // The bound is read again on each pass, so it follows the latest TotalPages. For
                // example, if the first response reports TotalPages 3, pages 1, 2 and 3 are
                // requested, then page reaches 3 and the loop ends. If the response reports 0 or
                // 1, the loop ends after the first page.
                for (int page = 0; page < totalPagesToPage; page++)
                {
                    // Rechecked before every page so that a sync switched off partway stops
                    // further requests; records already gathered are dropped and an empty list is
                    // returned without setting ErrorMessage.
                    if (!Session.IsSyncing) return new List<LiveSchoolHistory>();

                    // NOTE // WE CHAIN THE CALL HERE TO ENSURE THAT IT IS ALWAYS RUN ASYNCHRONOUSLY BUT ALSO INLINE WITH THIS SYNCHRONOUS FUNCTION HERE
                    if (currentPageCounter <= totalPagesToPage)
                    {
                        // The anonymous object carries the query values by property name; the page
                        // size here comes from the shared default constant.
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = currentPageCounter,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE,
                        };
                        // Task.Run starts the Get on a thread-pool thread and .Result blocks this
                        // thread until it finishes, so pages are fetched strictly one after
                        // another. A fault inside the task surfaces here as an AggregateException,
                        // which the catch below handles.
                        var callToBackendServer = Task.Run(() => ApiExtensions.Get<LiveSchoolHistories>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_SCHOOL_HISTORIES, queryParams)).Result;
                        // Item1 holds the parsed response; the tuple's other member is not read
                        // here.
                        var liveSchoolHistory = callToBackendServer.Item1;

                        // A null response and a response whose list is null are logged with
                        // different messages. Both set ErrorMessage and return an empty list.
                        if (liveSchoolHistory == null)
                        {
                            Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live school history data";
                            return new List<LiveSchoolHistory>();
                        }
                        else if (liveSchoolHistory.UpdatedSchoolHistories == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live school history data";
                            return new List<LiveSchoolHistory>();
                        }
                        else
                        {
                            // Each page's records go after those already held, so the final order
                            // is page 1, then page 2 and so on, with each page's own order kept.
                            LiveSchoolHistoryResult = LiveSchoolHistoryResult.Concat(liveSchoolHistory.UpdatedSchoolHistories.ToList()).ToList();
                            // The total is taken from every response and not just the first, so a
                            // change in the server's count between pages moves the loop's end. If
                            // page 2 of an expected 5 reports TotalPages 2, the loop stops after
                            // page 2.
                            totalPagesToPage = liveSchoolHistory.TotalPages;
                            // The page number advances only on success; a failed request ends
                            // the download before the next pass.
                            currentPageCounter++;
                        }
                    }
                }
                // The gathered records are copied into a second list, and that list is what the
                // caller receives.
                ReturnFinalLiveSchoolHistoryResult.AddRange(LiveSchoolHistoryResult);
                return ReturnFinalLiveSchoolHistoryResult;
            }
            catch (Exception e)
            {
                // ErrorMessage is set here for exceptions, and inside the loop for failed pages.
                ErrorMessage = "Cannot download live school history data";
                // The exception is passed along with the message so that the log keeps its
                // details.
                Log.Event(ErrorMessage, e, SharedEnums.LogLevel.Error);
                return new List<LiveSchoolHistory>();
            }
        }

        /// <summary>
        /// Download the Admission Offer through the liveSync API in the backend
        /// </summary>
        List<LiveAdmissionOffer> DownloadAdmissionOfferData()
        {
            // This uses the same paging, syncing checks and error handling as
            // DownloadSchoolHistoryData. Only this download takes its page size from Session and
            // sends the last-sync time with each request (none on an initial sync).
            try 
            {
                // Same early stop as the other downloads: no request is made and ErrorMessage is
                // not set when syncing is off.
                if (!Session.IsSyncing) return new List<LiveAdmissionOffer>();

                int totalPagesToPage = 1;
                var LiveAdmissionOfferResult = new List<LiveAdmissionOffer>();
                var ReturnFinalLiveAdmissionOfferResult = new List<LiveAdmissionOffer>();
                int currentPageCounter = 1;
                // Paging runs as in DownloadSchoolHistoryData, with one blocking request per page
                // and the bound refreshed from each response's TotalPages.
                for (int page = 0; page < totalPagesToPage; page++)
                {
                    if (!Session.IsSyncing) return new List<LiveAdmissionOffer>();

                    // NOTE // WE CHAIN THE CALL HERE TO ENSURE THAT IT IS ALWAYS RUN ASYNCHRONOUSLY BUT ALSO INLINE WITH THIS SYNCHRONOUS FUNCTION HERE
                    if (currentPageCounter <= totalPagesToPage)
                    {
                        // per_list comes from Session.LiveSyncAdmissionOfferPaginationSize.
                        // updated_after is null when _isInitialAdmissionOfferSync is set or when
                        // _admissionOfferLastSyncAt has no value. Otherwise the stored time is
                        // formatted with milliseconds and a literal Z appended by the format
                        // string, which does no time-zone conversion of its own.
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = currentPageCounter,
                            per_list = Session.LiveSyncAdmissionOfferPaginationSize,
                            updated_after = _isInitialAdmissionOfferSync ? null : _admissionOfferLastSyncAt?.ToString("yyyy-MM-dd HH:mm:ss.fff'Z'")
                        };
                        // Every page sends the same updated_after value, because neither field it
                        // reads is changed inside this method.
                        var callToBackendServer = Task.Run(() => ApiExtensions.Get<LiveAdmissionOffers>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_ADMISSION_OFFERS, queryParams)).Result;
                        var liveAdmissionOffer = callToBackendServer.Item1;

                        // A null response and a null offer list are logged differently, but both
                        // give the same ErrorMessage and an empty result, which drops any pages
                        // already fetched.
                        if (liveAdmissionOffer == null)
                        {
                            Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live admission offer data";
                            return new List<LiveAdmissionOffer>();
                        }
                        else if (liveAdmissionOffer.UpdatedAdmissionOffers == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live admission offer data";
                            return new List<LiveAdmissionOffer>();
                        }
                        else
                        {
                            // Records are appended in the order the pages arrive.
                            LiveAdmissionOfferResult = LiveAdmissionOfferResult.Concat(liveAdmissionOffer.UpdatedAdmissionOffers.ToList()).ToList();
                            // A later page can change the expected total. Once the counter passes
                            // it, the loop condition ends the download.
                            totalPagesToPage = liveAdmissionOffer.TotalPages;
                            currentPageCounter++;
                        }
                    }
                }
                // Only reached when every requested page succeeded and syncing stayed on
                // throughout.
                ReturnFinalLiveAdmissionOfferResult.AddRange(LiveAdmissionOfferResult);
                return ReturnFinalLiveAdmissionOfferResult;
            }
            catch (Exception e)
            {
                // Covers faults from the blocked request and from reading the response, such as an
                // exception rethrown by Result.
                ErrorMessage = "Cannot download live admission offer data";
                Log.Event(ErrorMessage, e, SharedEnums.LogLevel.Error);
                return new List<LiveAdmissionOffer>();
            }
        }

        /// <summary>
        /// Download the Student Detail through the liveSync API in the backend
        /// </summary>
        public List<LiveStudentDetail> DownloadStudentDetailData()
        {
            try 
            {
                // Returns at once without touching ErrorMessage when syncing is off, matching the
                // other downloads.
                if (!Session.IsSyncing) return new List<LiveStudentDetail>();

                int totalPagesToPage = 1;
                var liveStudentDetailResult = new List<LiveStudentDetail>();
                var returnFinalLiveStudentDetailResult = new List<LiveStudentDetail>();
                int currentPageCounter = 1;
                // Runs once, then as many times as the latest TotalPages allows; a first response
                // with TotalPages 4 yields requests for pages 1 through 4.
                for (int page = 0; page < totalPagesToPage; page++)
                {
                    if (!Session.IsSyncing) return new List<LiveStudentDetail>();

                    // NOTE // WE CHAIN THE CALL HERE TO ENSURE THAT IT IS ALWAYS RUN ASYNCHRONOUSLY BUT ALSO INLINE WITH THIS SYNCHRONOUS FUNCTION HERE
                    if (currentPageCounter <= totalPagesToPage)
                    {
                        // Uses the default page size constant and sends no updated_after filter,
                        // so each run asks for every page the server reports.
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = currentPageCounter,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE,
                        };
                        // Blocks until this page's request completes before deciding whether
                        // another page is needed.
                        var callToBackendServer = Task.Run(() => ApiExtensions.Get<LiveStudentDetails>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_STUDENT_DETAILS, queryParams)).Result;
                        var liveStudentDetail = callToBackendServer.Item1;

                        // Any failed page discards the details gathered from earlier pages, so the
                        // caller gets either all pages or none.
                        if (liveStudentDetail == null)
                        {
                            Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live student detail data";
                            return new List<LiveStudentDetail>();
                        }
                        else if (liveStudentDetail.UpdatedStudentDetails == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live student detail data";
                            return new List<LiveStudentDetail>();
                        }
                        else
                        {
                            // Appends this page's details after the earlier ones, keeping page
                            // order.
                            liveStudentDetailResult = liveStudentDetailResult.Concat(liveStudentDetail.UpdatedStudentDetails.ToList()).ToList();
                            // A smaller total on a later page ends the loop early; a larger one
                            // extends it.
                            totalPagesToPage = liveStudentDetail.TotalPages;
                            currentPageCounter++;
                        }
                    }
                }
                // The copy in the result list keeps the same record order as the accumulated list.
                returnFinalLiveStudentDetailResult.AddRange(liveStudentDetailResult);
                return returnFinalLiveStudentDetailResult;
            }
            catch (Exception e)
            {
                // ErrorMessage names the student detail download so the user message tells which
                // kind of data failed.
                ErrorMessage = "Cannot download live student detail data";
                Log.Event(ErrorMessage, e, SharedEnums.LogLevel.Error);
                return new List<LiveStudentDetail>();
            }
        }

        /// <summary>
        /// Download the Course Specific Requirements through the liveSync API in the backend
        /// </summary>
        public List<LiveCourseSpecificRequirement> DownloadCourseSpecificRequirementData()
        {
            try
            {
                // No request is made while syncing is off; the result is a new empty list.
                if (!Session.IsSyncing) return new List<LiveCourseSpecificRequirement>();

                int totalPagesToPage = 1;
                var liveCourseSpecificRequirementResult = new List<LiveCourseSpecificRequirement>();
                var returnFinalLiveCourseSpecificRequirementResult = new List<LiveCourseSpecificRequirement>();
                int currentPageCounter = 1;
                // The loop bound is refreshed from each response, as in the other downloads.
                for (int page = 0; page < totalPagesToPage; page++)
                {
                    if (!Session.IsSyncing) return new List<LiveCourseSpecificRequirement>();

                    // NOTE // WE CHAIN THE CALL HERE TO ENSURE THAT IT IS ALWAYS RUN ASYNCHRONOUSLY BUT ALSO INLINE WITH THIS SYNCHRONOUS FUNCTION HERE
                    if (currentPageCounter <= totalPagesToPage)
                    {
                        // Same query shape as the other default-size downloads: key, secret, page
                        // number starting at 1, and the shared page size.
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = currentPageCounter,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE,
                        };
                        // The call targets the course specific requirements endpoint and blocks
                        // this thread until the page arrives.
                        var callToBackendServer = Task.Run(() => ApiExtensions.Get<LiveCourseSpecificRequirements>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_COURSE_SPECIFIC_REQUIREMENTS, queryParams)).Result;
                        var liveCourseSpecificRequirement= callToBackendServer.Item1;

                        // A missing response and a missing requirement list both end the whole
                        // download with an empty list.
                        if (liveCourseSpecificRequirement == null)
                        {
                            Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live course specific requirement data";
                            return new List<LiveCourseSpecificRequirement>();
                        }
                        else if (liveCourseSpecificRequirement.UpdatedCourseSpecificRequirements == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live course specific requirement data";
                            return new List<LiveCourseSpecificRequirement>();
                        }
                        else
                        {
                            // Requirements from this page are added after those from earlier
                            // pages.
                            liveCourseSpecificRequirementResult = liveCourseSpecificRequirementResult.Concat(liveCourseSpecificRequirement.UpdatedCourseSpecificRequirements.ToList()).ToList();
                            totalPagesToPage = liveCourseSpecificRequirement.TotalPages;
                            currentPageCounter++;
                        }
                    }
                }
                // Reached only after the last reported page has been added.
                returnFinalLiveCourseSpecificRequirementResult.AddRange(liveCourseSpecificRequirementResult);
                return returnFinalLiveCourseSpecificRequirementResult;
            }
            catch (Exception e)
            {
                // Any exception during paging gives an empty list and a logged error that includes
                // the exception.
                ErrorMessage = "Cannot download live course specific requirement data";
                Log.Event(ErrorMessage, e, SharedEnums.LogLevel.Error);
                return new List<LiveCourseSpecificRequirement>();
            }
        }

        /// <summary>
        /// Download the Student Reference records through the liveSync API in the backend
        /// </summary>
        public List<LiveStudentReferenceRecord> DownloadStudentReferenceRecordData()
        {
            try 
            {
                // Checked before the first request; switching sync off later is caught by the
                // per-page check inside the loop.
                if (!Session.IsSyncing) return new List<LiveStudentReferenceRecord>();

                int totalPagesToPage = 1;
                var liveStudentReferenceRecordResult = new List<LiveStudentReferenceRecord>();
                var returnFinalLiveStudentReferenceRecordResult = new List<LiveStudentReferenceRecord>();
                int currentPageCounter = 1;
                // With TotalPages 2 from the first response, pages 1 and 2 are fetched and the
                // loop then ends.
                for (int page = 0; page < totalPagesToPage; page++)
                {
                    if (!Session.IsSyncing) return new List<LiveStudentReferenceRecord>();

                    // NOTE // WE CHAIN THE CALL HERE TO ENSURE THAT IT IS ALWAYS RUN ASYNCHRONOUSLY BUT ALSO INLINE WITH THIS SYNCHRONOUS FUNCTION HERE
                    if (currentPageCounter <= totalPagesToPage)
                    {
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = currentPageCounter,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE,
                        };
                        // Blocks on the reference records endpoint for this page only.
                        var callToBackendServer = Task.Run(() => ApiExtensions.Get<LiveStudentReferenceRecords>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_STUDENT_REFERENCE_RECORDS, queryParams)).Result;
                        var liveStudentReferenceRecord = callToBackendServer.Item1;

                        // Either failure branch returns at once, so later pages are never
                        // requested.
                        if (liveStudentReferenceRecord == null)
                        {
                            Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live student reference record data";
                            return new List<LiveStudentReferenceRecord>();
                        }
                        else if (liveStudentReferenceRecord.UpdatedStudentReferenceRecords == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live student reference record data";
                            return new List<LiveStudentReferenceRecord>();
                        }
                        else
                        {
                            // Keeps the server's order within each page and across pages.
                            liveStudentReferenceRecordResult = liveStudentReferenceRecordResult.Concat(liveStudentReferenceRecord.UpdatedStudentReferenceRecords.ToList()).ToList();
                            totalPagesToPage = liveStudentReferenceRecord.TotalPages;
                            currentPageCounter++;
                        }
                    }
                }
                // The returned list holds every record from every page in the order received.
                returnFinalLiveStudentReferenceRecordResult.AddRange(liveStudentReferenceRecordResult);
                return returnFinalLiveStudentReferenceRecordResult;
            }
            catch (Exception e)
            {
                // Logged with the exception attached, and the caller sees only an empty list.
                ErrorMessage = "Cannot download live student reference record data";
                Log.Event(ErrorMessage, e, SharedEnums.LogLevel.Error);
                return new List<LiveStudentReferenceRecord>();
            }
        }

        /// <summary>
        /// Download the Student References through the liveSync API in the backend
        /// </summary>
        public List<LiveStudentReference> DownloadStudentReferenceData()
        {
            try 
            {
                // Returns an empty list without logging when syncing is off.
                if (!Session.IsSyncing) return new List<LiveStudentReference>();

                int totalPagesToPage = 1;
                var liveStudentReferenceResult = new List<LiveStudentReference>();
                var returnFinalLiveStudentReferenceResult= new List<LiveStudentReference>();
                int currentPageCounter = 1;
                // The loop runs at least once and continues while the page index is below the
                // latest reported total.
                for (int page = 0; page < totalPagesToPage; page++)
                {
                    if (!Session.IsSyncing) return new List<LiveStudentReference>();

                    // NOTE // WE CHAIN THE CALL HERE TO ENSURE THAT IT IS ALWAYS RUN ASYNCHRONOUSLY BUT ALSO INLINE WITH THIS SYNCHRONOUS FUNCTION HERE
                    if (currentPageCounter <= totalPagesToPage)
                    {
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = currentPageCounter,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE,
                        };
                        // Requests the student references endpoint and waits for the page on this
                        // thread.
                        var callToBackendServer = Task.Run(() => ApiExtensions.Get<LiveStudentReferences>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_STUDENT_REFERENCES, queryParams)).Result;
                        var liveStudentReference = callToBackendServer.Item1;

                        // A null response and a null list are logged differently so the two causes
                        // can be told apart in the log.
                        if (liveStudentReference == null)
                        {
                            Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live student reference data";
                            return new List<LiveStudentReference>();
                        }
                        else if (liveStudentReference.UpdatedStudentReferences == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live student reference data";
                            return new List<LiveStudentReference>();
                        }
                        else
                        {
                            // Adds this page's references after those already collected.
                            liveStudentReferenceResult = liveStudentReferenceResult.Concat(liveStudentReference.UpdatedStudentReferences.ToList()).ToList();
                            totalPagesToPage = liveStudentReference.TotalPages;
                            currentPageCounter++;
                        }
                    }
                }
                // Copies the collected references into the list handed back to the caller.
                returnFinalLiveStudentReferenceResult.AddRange(liveStudentReferenceResult);
                return returnFinalLiveStudentReferenceResult;
            }
            catch (Exception e)
            {
                // Sets the reference-specific message before logging it with the exception.
                ErrorMessage = "Cannot download live student reference data";
                Log.Event(ErrorMessage, e, SharedEnums.LogLevel.Error);
                return new List<LiveStudentReference>();
            }
        }
        

        /// <summary>
        /// Download the Qualifications through the liveSync API in the backend
        /// </summary>
        public List<LiveQualification> DownloadQualificationData()
        {
            try 
            {
                // A sync that is not running gives an empty list with no request and no error
                // message.
                if (!Session.IsSyncing) return new List<LiveQualification>();

                int totalPagesToPage = 1;
                var liveQualificationResult = new List<LiveQualification>();
                var returnFinalLiveQualificationResult = new List<LiveQualification>();
                int currentPageCounter = 1;
                // TotalPages from each response decides whether another pass follows; a value of 0
                // stops after the first page.
                for (int page = 0; page < totalPagesToPage; page++)
                {
                    if (!Session.IsSyncing) return new List<LiveQualification>();

                    // NOTE // WE CHAIN THE CALL HERE TO ENSURE THAT IT IS ALWAYS RUN ASYNCHRONOUSLY BUT ALSO INLINE WITH THIS SYNCHRONOUS FUNCTION HERE
                    if (currentPageCounter <= totalPagesToPage)
                    {
                        var queryParams = new
                        {
                            api_key = Session.LiveSyncApiKey,
                            api_secret = Session.LiveSyncApiSecret,
                            page = currentPageCounter,
                            per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE,
                        };
                        // Requests the qualifications endpoint and blocks until this page is
                        // returned.
                        var callToBackendServer = Task.Run(() => ApiExtensions.Get<LiveQualifications>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_QUALIFICATIONS, queryParams)).Result;
                        var liveQualification = callToBackendServer.Item1;

                        // Failure on any page drops qualifications already gathered and returns an
                        // empty list.
                        if (liveQualification == null)
                        {
                            Log.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live qualification data";
                            return new List<LiveQualification>();
                        }
                        else if (liveQualification.UpdatedQualifications == null)
                        {
                            Log.Event("Something went wrong with the API - The system can not parse the data", SharedEnums.LogLevel.Error);
                            ErrorMessage = "Cannot download live qualification data";
                            return new List<LiveQualification>();
                        }
                        else
                        {
                            // Qualifications are appended in page order.
                            liveQualificationResult = liveQualificationResult.Concat(liveQualification.UpdatedQualifications.ToList()).ToList();
                            // The latest reported total sets the loop's end for the next check.
                            totalPagesToPage = liveQualification.TotalPages;
                            currentPageCounter++;
                        }
                    }
                }
                // Reached only when every page succeeded and syncing stayed on.
                returnFinalLiveQualificationResult.AddRange(liveQualificationResult);
                return returnFinalLiveQualificationResult;
            }
            catch (Exception e)
            {
                // Exceptions from the request or from reading the response end up here with a
                // qualification-specific message.
                ErrorMessage = "Cannot download live qualification data";
                Log.Event(ErrorMessage, e, SharedEnums.LogLevel.Error);
                return new List<LiveQualification>();
            }
        }

        #endregion


    }
}
