/*
 * Fetches the app's changelog from the live sync API, splits each description into display lines,
 * and decides whether a newer version than the running assembly exists. The constructor calls
 * GetAppVersions using Session's URL and keys, which SignIn sets. An empty result makes the
 * constructor set an error message, proxy-specific when SharedObjects.StatusCode is "407", and
 * leave the version properties unset. Otherwise it compares the highest server version with the
 * running one. CheckForUpdates builds the view model only when the updater file exists, and maps
 * the outcome to a response code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Models.LiveSync;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Common.ViewModels;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.ViewModels
{
    public class UpdaterViewModel : BaseViewModel
    {
        private ObservableCollection<AppVersion> _appVersions;

        public string CurrentVersion { get; set; }
        public string NewVersion { get; set; }
        public bool IsUpToDate { get; set; }

        public ObservableCollection<AppVersion> AppVersions
        {
            get => _appVersions;
            set => SetProperty(ref _appVersions, value);
        }

        public UpdaterViewModel()
        {
            LoadingHelpers.UpdateMessage("Fetching application versions from servers");

            ErrorMessage = string.Empty;

            GetAppVersions();

            // GetAppVersions leaves the collection empty on every failure path, so empty is
            // treated as an error.
            if (AppVersions.IsEmpty())
            {
                ErrorMessage = SharedObjects.StatusCode == "407" ? "We're sorry. Unexpected error occurred! Please check your Proxy settings." : "We're sorry. Unexpected error occurred!";

                return;
            }

            var thisVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var maxAppVersion = AppVersions.Max(v => v.AssemblyVersion);

            IsUpToDate = maxAppVersion <= thisVersion;
            CurrentVersion = thisVersion.ToShortForm();
            NewVersion = maxAppVersion.ToShortForm();
        }

        /// <summary>
        /// The update check at start: MissingSystemFiles when the updater isn't installed at <paramref name="updaterPath"/>;
        /// otherwise compares the newest version on the server's changelog with the running one.
        /// </summary>
        public static UpdaterResponseCodes CheckForUpdates(string updaterPath)
        {
            if (!File.Exists(updaterPath))
            {
                return UpdaterResponseCodes.MissingSystemFiles;
            }

            var updater = new UpdaterViewModel();
            // An empty version list maps to UpToDate rather than to an error code.
            return updater.AppVersions.IsNotEmpty() && !updater.IsUpToDate ? UpdaterResponseCodes.PublicUpdateFound : UpdaterResponseCodes.UpToDate;
        }

        public void GetAppVersions()
        {
            LoadingHelpers.UpdateMessage("Checking app versions");

            // Reset first so that every early return leaves an empty collection.
            AppVersions = new ObservableCollection<AppVersion>();
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

            try
            {
                var response = Session.SchoolLiveSyncApiUrl.Get<AppVersions>(Constants.API_LIVE_SYNC_APP_VERSIONS, new { api_key = Session.LiveSyncApiKey, api_secret = Session.LiveSyncApiSecret });

                // Only the Error status returns here; any other status falls through to the null
                // and empty check on the body.
                if (response.Status == ApiStatus.Error)
                {
                    Log.All($"Cannot get the update from server: {response.Message}", response.Exception, LogLevel.Error);
                    return;
                }

                var changelogs = response.Response?.Changelogs;

                if (changelogs is null || changelogs.IsEmpty())
                {
                    Log.All("Cannot get the latest version from the API server");
                    return;
                }

                // Process the description to Changes

                foreach (var change in changelogs)
                {
                    // Cleared on every entry; only the top entry after sorting is marked latest.
                    change.IsLatest = false;

                    if (change.Description.IsNullOrWhiteSpace()) continue;


                    // No bullet points handle
                    if(!change.Description.Contains("•"))
                    {
                        change.Changes = new List<AppVersion.Change>
                        {
                            new()
                            {
                                Description = change.Description
                            }
                        };

                        continue;
                    }

                    try
                    {
                        // Has bullet points handle
                        var changeDescriptions = change.Description.Split(new[] { "•" }, StringSplitOptions.RemoveEmptyEntries);
                        change.Changes = changeDescriptions.Select(c => new AppVersion.Change
                        {
                            Description = c.TrimEnd(),
                            HasBullet = true
                        }).ToList();

                        // Text before the first bullet, "Intro" in the example above, is shown
                        // without a bullet.
                        if (!change.Description.TrimStart().StartsWith("•"))
                        {
                            change.Changes.First().HasBullet = false;
                        }


                        // Go deeper
                        var smallerChanges = new List<AppVersion.Change>();

                        foreach (var largeChange in change.Changes)
                        {
                            // A part with an inner line break is split into lines, and only its
                            // first line keeps the part's bullet; "Fix A\r\ndetail" gives a
                            // bulleted "Fix A" and an unbulleted "detail".
                            if (largeChange.Description.Contains("\r\n"))
                            {
                                var tmpSmallerChanges = largeChange.Description.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(c => new AppVersion.Change
                                {
                                    Description = c.TrimEnd(),
                                    HasBullet = false
                                }).ToList();

                                tmpSmallerChanges.First().HasBullet = largeChange.HasBullet;

                                smallerChanges.AddRange(tmpSmallerChanges);
                                continue;
                            }

                            smallerChanges.Add(largeChange);
                        }

                        change.Changes = smallerChanges.Clone();
                    }
                    catch (Exception ex)
                    {
                        // A failure here is logged, and that entry keeps the Changes list from
                        // before the error.
                        Log.Event("Cannot convert to app version small changes", ex, LogLevel.Error);
                    }
                }

                // Compare version to find the latest
                foreach (var appVersion in changelogs)
                {
                    Version version;

                    try
                    {
                        version = new Version(appVersion.Version);
                    }
                    catch (Exception)
                    {
                        version = new Version(0, 0, 0, 0);
                    }

                    appVersion.AssemblyVersion = version;

                    // An entry is current when its short form equals the running assembly's short
                    // form.
                    var isDbVersionLatest = currentVersion.ToShortForm() == version.ToShortForm();
                    appVersion.IsCurrent = isDbVersionLatest;
                }

                // Sorted newest first, so the first entry is the highest version and is marked
                // latest.
                changelogs = changelogs.OrderByDescending(v => v.AssemblyVersion).ToList();

                changelogs.First().IsLatest = true;

                AppVersions = changelogs.ToObservableCollection();
            }
            catch (Exception ex)
            {
                Log.All("Cannot get all app versions from Live Sync server", ex, LogLevel.Error);
            }
        }
    }
}
