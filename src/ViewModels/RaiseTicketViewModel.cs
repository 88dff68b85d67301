/*
 * Sends a support ticket to the live-sync server together with the user's attachments and the
 * latest log file. Both CreateTicket overloads log their inputs, build a field map and pass it to
 * SendTicket. SendTicket posts every non-null field and every readable file as one multipart form,
 * and GetPostFiles turns Attachments plus the log file into in-memory streams. Any exception is
 * logged and returned as false, and a refused request also leaves its status code in ErrorMessage.
 */
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.App;
using Common;
using Common.Extensions;
using Common.Models;
using Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using static Common.Shared.SharedEnums;

namespace AdmissionsPlus.ViewModels
{
    public class RaiseTicketViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the files chosen for the ticket; the log file is added at send time and is not
        /// stored here.
        /// </summary>
        private ObservableCollection<Attachment> _attachments;
        public ObservableCollection<Attachment> Attachments
        {
            get { return _attachments; }
            set { SetProperty(ref _attachments, value); }
        }

        public RaiseTicketViewModel()
        {
            Attachments = new ObservableCollection<Attachment>();
        }

        public bool CreateTicket(string subject, string message, string category)
        {
            try
            {
                Log.Event($"Raising ticket with subject: '{subject}' and message: '{message}'");

                // Success means the live-sync server took the ticket with its files.
                return SendTicket(new Dictionary<string, string> { ["subject"] = subject, ["message"] = message, ["category"] = category });
            }
            catch (Exception ex)
            {
                Log.Event("Could not create the support ticket", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the sender's email, name and school as extra fields. Null values among them are
        /// left out of the form rather than sent empty.
        /// </summary>
        public bool CreateTicket(string teacherEmail, string teacherName, string schoolName, string subject, string message, string category)
        {
            try
            {
                Log.Event($"Raising ticket with teacher email: '{teacherEmail}' - teacher name: '{teacherName}' - schoolName: '{schoolName}' - subject: '{subject}' - message: '{message}'");

                return SendTicket(new Dictionary<string, string>
                {
                    ["teacher_email"] = teacherEmail,
                    ["teacher_name"] = teacherName,
                    ["school_name"] = schoolName,
                    ["subject"] = subject,
                    ["message"] = message,
                    ["category"] = category
                });
            }
            catch (Exception ex)
            {
                Log.Event("Could not create the support ticket", ex);
                return false;
            }
        }

        /// <summary>
        /// Posts the fields and the gathered files as one multipart form to the live-sync server, through the proxy
        /// the app configured (HttpClient's default); true when the server took it.
        /// </summary>
        private bool SendTicket(Dictionary<string, string> fields)
        {
            // Disposing the content also disposes the string and stream parts added to it.
            using var content = new MultipartFormDataContent();
            foreach (var field in fields.Where(f => f.Value != null))
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
            foreach (var postFile in GetPostFiles())
            {
                // Every file uses the same key, so the server receives them as one array; the
                // third argument sets each part's file name.
                content.Add(new StreamContent(postFile.Stream), postFile.Key, postFile.Name);
            }

            // The key and secret are URL-escaped, and a null one is sent as an empty value.
            var url = $"{Session.SchoolLiveSyncApiUrl}{Constants.API_LIVE_SYNC_SUPPORT_TICKET}?api_key={Uri.EscapeDataString(Session.LiveSyncApiKey ?? string.Empty)}&api_secret={Uri.EscapeDataString(Session.LiveSyncApiSecret ?? string.Empty)}";
            using var client = new HttpClient();
            // Send is synchronous and blocks the caller until the response arrives. Network
            // failures throw here and are caught by CreateTicket.
            using var response = client.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
            if (!response.IsSuccessStatusCode)
            {
                // A 403 reply, for example, gives "refused with status 403".
                ErrorMessage = $"The support ticket was refused with status {(int)response.StatusCode}";
                Log.Event(ErrorMessage, LogLevel.Error);
                return false;
            }

            return true;
        }

        private List<PostFile> GetPostFiles()
        {
            var postFiles = new List<PostFile>();

            // ToList gives a separate list, so adding the log entry leaves the bound Attachments
            // collection unchanged.
            var uploadFiles = Attachments.Clone().ToList();
            uploadFiles.Add(new Attachment { Name = "Log.txt", Path = Log.GetLatestLogFilePath() });
            foreach (var attachment in uploadFiles)
            {
                // Missing files are skipped silently, and a file that fails to read is logged and
                // skipped, so one bad attachment never stops the ticket.
                if (attachment.Path.IsFileExists())
                {
                    try
                    {
                        postFiles.Add(new PostFile
                        {
                            Key = "support_form_files[]",
                            Name = attachment.Name,
                            Stream = attachment.Path.ToMemoryStream()
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Event("Cannot attach file: " + attachment.Path, ex);
                    }
                }
            }

            // Entries whose stream came back null are dropped.
            return postFiles.Where(f => f.Stream != null).ToList();
        }
    }
}
