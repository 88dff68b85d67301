/*
 * Checks support tickets, the changelog, the update check and the saved connection settings, using
 * the temporary folder and local test server that TestEnvironment builds. Each test seeds the
 * server with a JSON body, drives a view model or static helper, and reads back either what the
 * server received or what the view model exposes. The ticket test seeds an empty body because it
 * only needs the ticket endpoint. The settings test starts no server and works on the settings
 * file alone, nulling the private static _instance field before and after its reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.ViewModels;
using Common.Extensions;
using Common.Settings;
using Common.Shared;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AdmissionsPlus.Tests
{
    /// <summary>
    /// Support tickets, the changelog and the update check against the live-sync server stand-in, and the connection
    /// settings file.
    /// </summary>
    public sealed class SupportAndUpdateTests
    {
        [Fact]
        public void A_support_ticket_reaches_the_server_with_its_fields_and_files()
        {
            using var environment = new TestEnvironment(new JObject());
            var notes = Path.Combine(environment.Directory, "notes.txt");
            File.WriteAllText(notes, "steps to reproduce");
            var viewModel = new RaiseTicketViewModel();
            viewModel.Attachments.Add(new Attachment { Name = "notes.txt", Path = notes });

            // The arguments end up as teacher_email, school_name, subject, message and category on
            // the server, as the tuple assertion below checks field by field.
            Assert.True(viewModel.CreateTicket("ann@school.example", "Ann Lee", "Hill School", "Cannot sync", "It stops at 40%", "Problem"));

            var ticket = environment.Server.SupportTickets.Single();
            Assert.Equal(("Cannot sync", "It stops at 40%", "Problem", "ann@school.example", "Hill School"),
                         (ticket.Fields["subject"], ticket.Fields["message"], ticket.Fields["category"], ticket.Fields["teacher_email"], ticket.Fields["school_name"]));
            // A Log.txt file arrives beside notes.txt even though only notes.txt was attached; the
            // names are sorted so upload order doesn't affect the comparison.
            Assert.Equal(new[] { "Log.txt", "notes.txt" }, ticket.Files.Select(f => f.FileName).OrderBy(n => n));
            // Every uploaded file uses the same multipart field name, brackets included.
            Assert.All(ticket.Files, f => Assert.Equal("support_form_files[]", f.Field));
            Assert.Equal("steps to reproduce", System.Text.Encoding.UTF8.GetString(ticket.Files.Single(f => f.FileName == "notes.txt").Content));

            environment.Server.Stop();
            // With the server stopped, the shorter overload reports the failed upload by returning
            // false rather than throwing.
            Assert.False(viewModel.CreateTicket("Cannot sync", "Again", "Problem"));
        }

        [Fact]
        public void The_updater_finds_a_newer_version_on_the_server_changelog()
        {
            using var environment = new TestEnvironment(JObject.Parse(@"{ 'app_versions': [
                { 'id': '1', 'app_version': '0.9.0', 'date': '2024-01-10', 'description': 'First release' },
                { 'id': '2', 'app_version': '99.1.0', 'date': '2025-03-01', 'description': '•Faster sync\r\nfor big schools\r\n•Fixes' } ] }"));

            var viewModel = new UpdaterViewModel();

            Assert.Empty(viewModel.ErrorMessage);
            Assert.False(viewModel.IsUpToDate);
            Assert.Equal("99.1.0", viewModel.NewVersion);
            // The server lists 0.9.0 first, yet First() yields the 99.1.0 entry whose changes are
            // checked next, so the view model orders versions newest first.
            var latest = viewModel.AppVersions.First();
            Assert.True(latest.IsLatest);
            // The description is split on CRLF: "•Faster sync" becomes a bulleted line with the
            // bullet stripped, "for big schools" an unbulleted continuation, and "•Fixes" another
            // bulleted line.
            Assert.Equal(new[] { (true, "Faster sync"), (false, "for big schools"), (true, "Fixes") }, latest.Changes.Select(c => (c.HasBullet, c.Description)));
        }

        [Fact]
        public void The_update_check_asks_for_a_reinstall_without_the_updater_and_finds_an_update_with_it()
        {
            using var environment = new TestEnvironment(JObject.Parse(@"{ 'app_versions': [ { 'id': '1', 'app_version': '99.0.0', 'date': '2025-03-01', 'description': 'Fixes' } ] }"));
            var updater = Path.Combine(environment.Directory, "Pelvania Enrolment App Updater.exe");

            // No file exists at the updater path yet, so the check stops with MissingSystemFiles.
            Assert.Equal(SharedEnums.UpdaterResponseCodes.MissingSystemFiles, UpdaterViewModel.CheckForUpdates(updater));
            // An empty file at that path is enough for the check to go on and report the server's
            // 99.0.0 as a public update.
            File.WriteAllText(updater, string.Empty);
            Assert.Equal(SharedEnums.UpdaterResponseCodes.PublicUpdateFound, UpdaterViewModel.CheckForUpdates(updater));
        }

        [Fact]
        public void Connection_and_proxy_settings_read_back_with_the_password_stored_encrypted()
        {
            using var environment = new TestEnvironment();
            // The private static _instance field is nulled after saving so the Instance read below
            // is not the object built here, and nulled again in finally so later tests don't see
            // these values.
            var instance = typeof(EnrolmentAppSettings).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            new EnrolmentAppSettings
            {
                AdmissionsPlusCredential = new EnrolmentAppSettings.AdmissionsPlusSetting { Email = "ann@school.example", Token = "t0ken".Encrypt(), Url = "https://hill.school.example/" },
                Proxy = new EnrolmentAppSettings.ProxySetting { Host = "10.0.0.5", Port = "3128", Username = "ann", Password = "pa55word".Encrypt() }
            }.Save();
            instance.SetValue(null, null);

            try
            {
                // The password was saved encrypted, so its plain text must not appear in the file.
                Assert.DoesNotContain("pa55word", File.ReadAllText(EnrolmentAppSettings.FilePath));
                var settings = EnrolmentAppSettings.Instance;
                var proxy = settings.GetProxy();
                // Host and port become an http URI with a trailing slash.
                Assert.Equal(new Uri("http://10.0.0.5:3128/"), proxy.Address);
                // GetProxy decrypts the stored password into the proxy's NetworkCredential.
                Assert.Equal(("ann", "pa55word"), (((NetworkCredential)proxy.Credentials).UserName, ((NetworkCredential)proxy.Credentials).Password));
                Assert.Equal(("ann@school.example", "t0ken"), (settings.AdmissionsPlusCredential.Email, settings.AdmissionsPlusCredential.Token.Decrypt()));
            }
            finally
            {
                instance.SetValue(null, null);
            }
        }
    }
}
