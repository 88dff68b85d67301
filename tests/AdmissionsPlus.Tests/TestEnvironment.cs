using System;
using System.IO;
using AdmissionsPlus.Helpers;
using Common.Helpers;
using LiveSyncStub;
using Newtonsoft.Json.Linq;
using Xunit;

// The program keeps its state in statics (Session, the app-data folder), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdmissionsPlus.Tests
{
    /// <summary>
    /// A temporary app-data and database folder and, when a school is given, the live-sync server stand-in holding
    /// it, with the session pointed at it and signed in with its keys. Session.Initialize isn't called: it makes the
    /// snackbar list, a WPF type that can't load on Linux.
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        private readonly string _appDataFolder = WindowHelpers.AppDataFolder;

        public string Directory { get; } = Path.Combine(Path.GetTempPath(), "admissionsplus-tests-" + Guid.NewGuid().ToString("N"));

        public LiveSyncServer Server { get; }

        public TestEnvironment(JObject school = null)
        {
            System.IO.Directory.CreateDirectory(Directory);
            WindowHelpers.AppDataFolder = Directory;
            Session.DatabaseDirectory = Directory;
            if (school == null)
            {
                return;
            }

            Server = new LiveSyncServer();
            Server.Load(school);
            Server.Start();
            Session.SchoolLiveSyncApiUrl = Server.BaseUrl;
            Session.LiveSyncApiKey = Server.ApiKey;
            Session.LiveSyncApiSecret = Server.ApiSecret;
        }

        public void Dispose()
        {
            Server?.Dispose();
            Session.DatabaseDirectory = Session.SchoolLiveSyncApiUrl = Session.LiveSyncApiKey = Session.LiveSyncApiSecret = null;
            WindowHelpers.AppDataFolder = _appDataFolder;
            try
            {
                System.IO.Directory.Delete(Directory, true);
            }
            catch (IOException)
            {
                // SQLite may still hold the file for a moment; the temp folder is left behind then.
            }
        }
    }
}
