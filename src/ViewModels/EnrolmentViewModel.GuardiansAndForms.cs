/*
 * Brings the local copies of guardians, steps, sections, properties and section properties in line
 * with the school's live sync API. Each Download method pages through one API endpoint, collecting
 * every page before returning, and returns an empty list if syncing stops, pages are missing or an
 * exception occurs. Each Sync method throws away every row of one local table and inserts new rows
 * mapped from the live objects it is given, saving only if syncing is still on. Session.IsSyncing
 * is read before each step, so turning it off mid-run discards pending work rather than leaving a
 * half-written table. Each table is handled on its own; nothing here orders the calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Databases;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.Shared;
using Common.ViewModels;
using Newtonsoft.Json;
using ExceptionLog = Common.Log;
using IOPath = System.IO.Path;

namespace AdmissionsPlus.ViewModels
{
    public partial class EnrolmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaces the whole local Guardian table with rows mapped from the given live guardians;
        /// the caller supplies the list, as no guardian download is made here.
        /// </summary>
        public void SyncGuardianData(List<LiveGuardian> updatedLiveGuardians)
        {
            // An empty batch or a stopped sync returns before the table is touched, so a failed or
            // cancelled download leaves the existing guardians in place instead of wiping them.
            if (updatedLiveGuardians.IsEmpty() || !Session.IsSyncing) return;
            try
            {
                // A fresh context per call scopes the change tracking to this replacement and is
                // disposed on every exit path, including the early return below.
                using var context = new Models.Databases.DbContext();
                // Every existing row is loaded so it can be marked for deletion; rows are not
                // matched or merged with the incoming ones.
                var originalGuardians = context.Set<Guardian>().ToList();
                // Select is lazy, so this mapping runs when AddRange enumerates it. Fields are
                // copied one to one, with AdmissionsPlusId taken from AdmissionsPlusGuardianId.
                var modifiedGuardian = updatedLiveGuardians.Select(lg => new Guardian
                {
                    AdmissionsPlusId = lg.AdmissionsPlusGuardianId,
                    AdmissionsPlusStudentId = lg.AdmissionsPlusStudentId,
                    LegalForename = lg.LegalForename,
                    LegalSurname = lg.LegalSurname,
                    Birthday = lg.Birthday,
                    Gender = lg.Gender,
                    Email = lg.Email,
                    Emergency = lg.Emergency,
                    IsReceiveParentalCommunication = lg.IsReceiveParentalCommunication,
                    IsLegalParentalResponsibility = lg.IsLegalParentalResponsibility,
                    HasLoginEnabled = lg.HasLoginEnabled,
                    ShouldReceivePupilReport = lg.ShouldReceivePupilReport,
                    ShouldReceiveCorrespondence = lg.ShouldReceiveCorrespondence,
                    HaveCourtOrder = lg.HaveCourtOrder,
                    Priority = lg.Priority,
                    IsMainContact = lg.IsMainContact,
                    IsTranslatorRequired = lg.IsTranslatorRequired,
                    IsAuthorizedToCollect = lg.IsAuthorizedToCollect,
                    IsPrimary = lg.IsPrimary,
                    Relationship = lg.Relationship,
                    Initial = lg.Initial,
                    Occupation = lg.Occupation,
                    Nationality = lg.Nationality,
                    JobTitle = lg.JobTitle,
                    NiNumber = lg.NiNumber,
                    CompanyName = lg.CompanyName,
                    Address1 = lg.Address1,
                    Address2 = lg.Address2,
                    Address3 = lg.Address3,
                    Postcode = lg.Postcode,
                    Street = lg.Street,
                    BuildingName = lg.BuildingName,
                    SubBuildingName = lg.SubBuildingName,
                    PostTown = lg.PostTown,
                    County = lg.County,
                    Country = lg.Country,
                    ContactFirstLanguage = lg.ContactFirstLanguage,
                    PlaceOfWork = lg.PlaceOfWork,
                    ParentalSalutation = lg.ParentalSalutation,
                    ParentalAddressee = lg.ParentalAddressee,
                    PotentialSimsEmails = lg.PotentialSimsEmails,
                    CreatedAt = lg.CreatedAt,
                    UpdatedAt = lg.UpdatedAt
                });

                // Removal and addition only stage changes in the context; nothing reaches the
                // database until SaveChanges, so both halves of the replacement are applied by the
                // same save.
                context.Set<Guardian>().RemoveRange(originalGuardians);
                context.Set<Guardian>().AddRange(modifiedGuardian);

                // Checked again after staging: if syncing was switched off meanwhile, returning
                // here drops the staged deletes and inserts when the context is disposed, and the
                // table stays as it was.
                if (!Session.IsSyncing) return;

                context.SaveChanges();
            }
            catch (Exception ex)
            {
                // Failures are only logged and not rethrown, and ErrorMessage is not set here, so
                // the caller gets no sign that the table was left unchanged.
                ExceptionLog.Event("Cannot update live guardian data back to the local database", ex, SharedEnums.LogLevel.Error);
            }
        }

        /// <summary>
        /// Returns the steps from every page of the steps endpoint, or an empty list when syncing
        /// is off, when a page is still missing after the loop, or when an exception is thrown;
        /// callers cannot tell these cases from a genuinely empty result.
        /// </summary>
        public List<LiveStep> DownloadStepData()
        {
            if (!Session.IsSyncing) return new List<LiveStep>();
            // Starts at 1 so the first request is always made; each successful page replaces it
            // with the server's TotalPages, which also moves the loop bound.
            var continuePage = 1;
            var updatedLiveSteps = new List<LiveStep>();
            // Pages are gathered here and copied to the returned list only after the loop proves
            // every page arrived, so partial results are never returned.
            var tempUpdatedLiveSteps = new List<LiveStep>();
            // The next one-based page number to request; it only advances after a page parses
            // successfully.
            var current = 1;
            try
            {
                // Each iteration makes at most one request. A failed page is not advanced past, so
                // it is retried on the next iteration, but that retry still uses up one of the
                // continuePage iterations. For example, with TotalPages 3, pages 1, 2 and 3 each
                // succeed on iterations 0, 1 and 2. If page 2 fails once, iteration 2 fetches page
                // 2 and the loop ends without requesting page 3, so an empty list is returned.
                for (var i = 0; i < continuePage; i++)
                {
                    // Checked before every request, so cancelling returns an empty list and throws
                    // away pages already fetched.
                    if (!Session.IsSyncing) return new List<LiveStep>();
                    // Skips the request once current has moved past the last page reported so far.
                    if (current <= continuePage)
                    {
                        // Rebuilt on each iteration because the page number changes; the API key,
                        // secret and page size are the same for every request.
                        var queryParams = new
                        { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret, page = current, per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE };
                        // Task.Run with Result blocks this thread until the request finishes; any
                        // exception it throws arrives wrapped in an AggregateException and is
                        // handled by the catch below. Only Item1 of the returned tuple is used.
                        var liveSteps = Task.Run(() => ApiExtensions.Get<LiveSteps>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_STEPS, queryParams)).Result.Item1;

                        if (liveSteps == null)
                        {
                            // A null response is logged and current is not advanced, so the same
                            // page is asked for again on the next iteration, if one remains.
                            ExceptionLog.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                        }
                        else if (liveSteps.UpdatedSteps == null)
                        {
                            // The response arrived but its step list is null; this is treated like
                            // a failed request and the page is not counted.
                            ExceptionLog.Event(
                                "Something went wrong with the API - The system can not parse the data",
                                SharedEnums.LogLevel.Error);
                        }
                        else
                        {
                            // Concat followed by ToList builds a new list on each successful page,
                            // keeping pages in the order they were fetched.
                            tempUpdatedLiveSteps = tempUpdatedLiveSteps.Concat(liveSteps.UpdatedSteps.ToList()).ToList();
                            // Taken from the latest page; for example, page 1 reporting TotalPages
                            // 4 lets the loop run four iterations in all.
                            continuePage = liveSteps.TotalPages;
                            current++;
                        }
                    }
                }

                // current passes continuePage only when the last reported page was fetched: with
                // TotalPages 3, three successes leave current at 4 and the steps are returned; one
                // failure leaves it at 3 and everything is discarded.
                if (current <= continuePage) return new List<LiveStep>();
                updatedLiveSteps.AddRange(tempUpdatedLiveSteps);
            }
            catch (Exception ex)
            {
                // Only exceptions set ErrorMessage; null or unparsable responses are just logged
                // and end in an empty list without it.
                ErrorMessage = "Cannot download live step data";
                ExceptionLog.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
                return new List<LiveStep>();
            }

            return updatedLiveSteps;
        }

        /// <summary>
        /// Replaces the local Step table with the given live steps, using the same staged remove,
        /// re-check and save sequence as SyncGuardianData.
        /// </summary>
        public void SyncStepData(List<LiveStep> updatedLiveSteps)
        {
            if (updatedLiveSteps.IsEmpty() || !Session.IsSyncing) return;
            try
            {
                using var context = new Models.Databases.DbContext();
                var originalSteps = context.Set<Step>().ToList();
                // A step with no Position is stored as int.MaxValue, so it sorts after every
                // positioned step when steps are ordered by ascending position.
                var modifiedSteps = updatedLiveSteps.Select(ls => new Step
                {
                    AdmissionsPlusId = ls.AdmissionsPlusStepId,
                    Code = ls.Code,
                    Name = ls.Name,
                    Position = ls.Position ?? int.MaxValue,
                    AdmissionsPlusApplicationFormId = ls.AdmissionsPlusApplicationFormId,
                    IsVisible = ls.IsVisible
                });

                context.Set<Step>().RemoveRange(originalSteps);
                context.Set<Step>().AddRange(modifiedSteps);

                // Returning here drops the staged replacement, so a cancelled sync leaves the
                // previous steps intact.
                if (!Session.IsSyncing) return;

                context.SaveChanges();
            }
            catch (Exception ex)
            {
                // Logged only; the caller is not told that the steps were not replaced.
                ExceptionLog.Event("Cannot update live step data back to the local database", ex, SharedEnums.LogLevel.Error);
            }
        }

        /// <summary>
        /// Same paging and all-or-nothing rules as DownloadStepData, against the sections endpoint.
        /// </summary>
        public List<LiveSection> DownloadSectionData()
        {
            if (!Session.IsSyncing) return new List<LiveSection>();
            var continuePage = 1;
            var updatedLiveSections = new List<LiveSection>();
            var tempUpdatedLiveSections = new List<LiveSection>();
            var current = 1;
            try
            {
                for (var i = 0; i < continuePage; i++)
                {
                    if (!Session.IsSyncing) return new List<LiveSection>();
                    if (current <= continuePage)
                    {
                        var queryParams = new
                        { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret, page = current, per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE };
                        // Blocks on the request; exceptions reach the catch wrapped in an
                        // AggregateException, and only Item1 is read.
                        var liveSections = Task.Run(() => ApiExtensions.Get<LiveSections>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_SECTIONS, queryParams)).Result.Item1;

                        if (liveSections == null)
                        {
                            ExceptionLog.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                        }
                        else if (liveSections.UpdatedSections == null)
                        {
                            ExceptionLog.Event(
                                "Something went wrong with the API - The system can not parse the data",
                                SharedEnums.LogLevel.Error);
                        }
                        else
                        {
                            tempUpdatedLiveSections = tempUpdatedLiveSections.Concat(liveSections.UpdatedSections.ToList()).ToList();
                            // The page count from the latest page sets both the loop bound and the
                            // check after the loop.
                            continuePage = liveSections.TotalPages;
                            current++;
                        }
                    }
                }

                // A missing page after the loop discards every section fetched, so the caller
                // either gets all sections or none.
                if (current <= continuePage) return new List<LiveSection>();
                updatedLiveSections.AddRange(tempUpdatedLiveSections);
            }
            catch (Exception ex)
            {
                // Set only on an exception, so it can be shown; API failures without an exception
                // leave it unchanged.
                ErrorMessage = "Cannot download live section data";
                ExceptionLog.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
                return new List<LiveSection>();
            }

            return updatedLiveSections;
        }

        /// <summary>
        /// Replaces the local Section table with the given live sections, staging deletes and
        /// inserts and saving them together.
        /// </summary>
        public void SyncSectionData(List<LiveSection> updatedLiveSections)
        {
            if (updatedLiveSections.IsEmpty() || !Session.IsSyncing) return;
            try
            {
                using var context = new Models.Databases.DbContext();
                var originalSections = context.Set<Section>().ToList();
                // IsConfirmVisible is always written as null because it is not part of the live
                // data; since rows are deleted and recreated, any earlier local value is lost.
                var modifiedSections = updatedLiveSections.Select(ls => new Section
                {
                    AdmissionsPlusId = ls.AdmissionsPlusSectionId,
                    Code = ls.Code,
                    Name = ls.Name,
                    IsConfirmVisible = null,
                    Position = ls.Position,
                    Model = ls.Model,
                    CustomName = ls.CustomName,
                    Description = ls.Description,
                    Instructions = ls.Instructions,
                    AdmissionsPlusStepId = ls.AdmissionsPlusStepId
                });

                context.Set<Section>().RemoveRange(originalSections);
                context.Set<Section>().AddRange(modifiedSections);

                // Cancelling between staging and saving leaves the old sections untouched.
                if (!Session.IsSyncing) return;

                context.SaveChanges();
            }
            catch (Exception ex)
            {
                ExceptionLog.Event("Cannot update live section data back to the local database", ex, SharedEnums.LogLevel.Error);
            }
        }

        /// <summary>
        /// Same paging and all-or-nothing rules as DownloadStepData, against the properties
        /// endpoint.
        /// </summary>
        public List<LiveProperty> DownloadPropertyData()
        {
            if (!Session.IsSyncing) return new List<LiveProperty>();
            var continuePage = 1;
            var updatedLiveProperties = new List<LiveProperty>();
            var tempUpdatedLiveProperties = new List<LiveProperty>();
            var current = 1;
            try
            {
                for (var i = 0; i < continuePage; i++)
                {
                    if (!Session.IsSyncing) return new List<LiveProperty>();
                    if (current <= continuePage)
                    {
                        var queryParams = new
                        { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret, page = current, per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE };
                        // Blocks until the page arrives; a thrown exception skips the remaining
                        // pages and lands in the catch.
                        var liveProperties = Task.Run(() => ApiExtensions.Get<LiveProperties>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_PROPERTIES, queryParams)).Result.Item1;

                        if (liveProperties == null)
                        {
                            ExceptionLog.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                        }
                        else if (liveProperties.UpdatedProperties == null)
                        {
                            ExceptionLog.Event(
                                "Something went wrong with the API - The system can not parse the data",
                                SharedEnums.LogLevel.Error);
                        }
                        else
                        {
                            tempUpdatedLiveProperties = tempUpdatedLiveProperties.Concat(liveProperties.UpdatedProperties.ToList()).ToList();
                            // TotalPages from the latest page decides how many iterations remain.
                            continuePage = liveProperties.TotalPages;
                            current++;
                        }
                    }
                }

                // Any page still unfetched after the loop discards the whole batch.
                if (current <= continuePage) return new List<LiveProperty>();
                updatedLiveProperties.AddRange(tempUpdatedLiveProperties);
            }
            catch (Exception ex)
            {
                ErrorMessage = "Cannot download live property data";
                ExceptionLog.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
                return new List<LiveProperty>();
            }

            return updatedLiveProperties;
        }

        /// <summary>
        /// Replaces the local Property table with the given live properties; an empty batch leaves
        /// the table alone.
        /// </summary>
        public void SyncPropertyData(List<LiveProperty> updatedLiveProperties)
        {
            if (updatedLiveProperties.IsEmpty() || !Session.IsSyncing) return;
            try
            {
                using var context = new Models.Databases.DbContext();
                var originalProperties = context.Set<Property>().ToList();
                // Fields are copied one to one, with AdmissionsPlusId taken from
                // AdmissionsPlusPropertyId.
                var modifiedProperty = updatedLiveProperties.Select(updatedLiveProperty => new Property
                {
                    AdmissionsPlusId = updatedLiveProperty.AdmissionsPlusPropertyId,
                    Code = updatedLiveProperty.Code,
                    Name = updatedLiveProperty.Name,
                    Type = updatedLiveProperty.Type,
                    Note = updatedLiveProperty.Note,
                    Description = updatedLiveProperty.Description,
                    TextFormat = updatedLiveProperty.TextFormat,
                    DefaultValue = updatedLiveProperty.DefaultValue,
                    WordLimit = updatedLiveProperty.WordLimit,
                    IsWordLimitEnabled = updatedLiveProperty.IsWordLimitEnabled,
                    CharactersLimit = updatedLiveProperty.CharactersLimit,
                    OpenDescription = updatedLiveProperty.OpenDescription
                });
                // Removal and addition are staged only; the save below applies both.
                context.Set<Property>().RemoveRange(originalProperties);
                context.Set<Property>().AddRange(modifiedProperty);

                // A stop between staging and saving leaves the old properties in place.
                if (!Session.IsSyncing) return;

                context.SaveChanges();
            }
            catch (Exception ex)
            {
                ExceptionLog.Event("Cannot update live property data back to the local database", ex, SharedEnums.LogLevel.Error);
            }
        }
        
        /// <summary>
        /// Same paging and all-or-nothing rules as DownloadStepData, against the section-properties
        /// endpoint.
        /// </summary>
        public List<LiveSectionProperty> DownloadSectionPropertyData()
        {
            if (!Session.IsSyncing) return new List<LiveSectionProperty>();
            var continuePage = 1;
            var updatedLiveSectionProperties = new List<LiveSectionProperty>();
            var tempUpdatedLiveSectionProperties = new List<LiveSectionProperty>();
            var current = 1;
            try
            {
                for (var i = 0; i < continuePage; i++)
                {
                    if (!Session.IsSyncing) return new List<LiveSectionProperty>();
                    if (current <= continuePage)
                    {
                        var queryParams = new
                        { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret, page = current, per_list = Constants.API_LIVE_SYNC_DEFAULT_PER_PAGE };
                        // Blocks on the request; only Item1 of the tuple is used, and exceptions
                        // end in the catch below.
                        var liveSectionProperties = Task.Run(() => ApiExtensions.Get<LiveSectionProperties>(Session.SchoolLiveSyncApiUrl, Constants.API_LIVE_SYNC_SECTIONS_PROPERTIES, queryParams)).Result.Item1;

                        if (liveSectionProperties == null)
                        {
                            ExceptionLog.Event("Something went wrong with the API", SharedEnums.LogLevel.Error);
                        }
                        else if (liveSectionProperties.UpdatedSectionProperties == null)
                        {
                            ExceptionLog.Event(
                                "Something went wrong with the API - The system can not parse the data",
                                SharedEnums.LogLevel.Error);
                        }
                        else
                        {
                            tempUpdatedLiveSectionProperties = tempUpdatedLiveSectionProperties.Concat(liveSectionProperties.UpdatedSectionProperties.ToList()).ToList();
                            // The latest page's TotalPages sets how many pages must arrive before
                            // the batch is returned.
                            continuePage = liveSectionProperties.TotalPages;
                            current++;
                        }
                    }
                }

                // Returns an empty list unless every reported page was fetched.
                if (current <= continuePage) return new List<LiveSectionProperty>();
                updatedLiveSectionProperties.AddRange(tempUpdatedLiveSectionProperties);
            }
            catch (Exception ex)
            {
                ErrorMessage = "Cannot download live section property data";
                ExceptionLog.Event(ErrorMessage, ex, SharedEnums.LogLevel.Error);
                return new List<LiveSectionProperty>();
            }

            return updatedLiveSectionProperties;
        }

        /// <summary>
        /// Replaces the local SectionProperty table with the given live records, which carry the
        /// section and property ids they belong to.
        /// </summary>
        public void SyncSectionPropertyData(List<LiveSectionProperty> updatedLiveSectionProperties)
        {
            if (updatedLiveSectionProperties.IsEmpty() || !Session.IsSyncing) return;
            try
            {
                using var context = new Models.Databases.DbContext();
                var originalSectionProperties = context.Set<SectionProperty>().ToList();
                // IsReadOnly is always written as false and IsVisibleOnProfile is converted with
                // ToBoolean; the other fields are copied unchanged.
                var modifiedSectionProperty = updatedLiveSectionProperties.Select(sp => new SectionProperty
                {
                    AdmissionsPlusId = sp.AdmissionsPlusSectionPropertyId,
                    AdmissionsPlusSectionId = sp.AdmissionsPlusSectionId,
                    AdmissionsPlusPropertyId = sp.AdmissionsPlusPropertyId,
                    Code = sp.Code,
                    Name = sp.Name,
                    Position = sp.Position,
                    Model = sp.Model,
                    Note = sp.Note,
                    CustomName = sp.CustomName,
                    Description = sp.Description,
                    TextContent = sp.TextContent,
                    IsReadOnly = false,
                    WordLimit = sp.WordLimit,
                    IsWordLimitEnabled = sp.IsWordLimitEnabled,
                    IsVisibleOnProfile = sp.IsVisibleOnProfile.ToBoolean(),
                    IsCharacterLimitEnabled = sp.IsCharacterLimitEnabled
                });
                context.Set<SectionProperty>().RemoveRange(originalSectionProperties);
                context.Set<SectionProperty>().AddRange(modifiedSectionProperty);

                // Cancelling here drops the staged replacement, leaving the previous section
                // properties in place.
                if (!Session.IsSyncing) return;

                context.SaveChanges();
            }
            catch (Exception ex)
            {
                // Logged only; like the other Sync methods, this never reports failure to its
                // caller.
                ExceptionLog.Event("Cannot update live section property data back to the local database", ex, SharedEnums.LogLevel.Error);
            }
        }
    }
}
