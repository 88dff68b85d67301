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

namespace AdmissionsPlus.ViewModels
{
    /// <summary>
    /// Holds user-chosen attachments for a support ticket; the latest log file is always appended
    /// when files are gathered.
    /// </summary>
    public class RaiseTicketViewModel : BaseViewModel
    {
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
                // Subject and message are written to the log as typed.
                Log.Event($"Raising ticket with subject: '{subject}' and message: '{message}' to Hubspot");

                // The gathered file list is not used, so success here only means gathering threw
                // no exception.
                GetPostFiles();
                return true;
            }
            catch (Exception ex)
            {
                Log.Event("Could not create Hubspot ticket", ex);
                return false;
            }
        }

        public bool CreateTicket(string teacherEmail, string teacherName, string schoolName, string subject, string message, string category)
        {
            try
            {
                Log.Event($"Raising ticket with teacher email: '{teacherEmail}' - teacher name: '{teacherName}' - schoolName: '{schoolName}' - subject: '{subject}' - message: '{message}' to Hubspot");

                GetPostFiles();
                return true;
            }
            catch (Exception ex)
            {
                Log.Event("Could not create Hubspot ticket", ex);
                return false;
            }
        }

        private List<PostFile> GetPostFiles()
        {
            var postFiles = new List<PostFile>();

            // A cloned list is used so adding the log entry leaves the bound Attachments
            // collection unchanged.
            var uploadFiles = Attachments.Clone().ToList();
            uploadFiles.Add(new Attachment { Name = "Log.txt", Path = Log.GetLatestLogFilePath() });
            foreach (var attachment in uploadFiles)
            {
                // Files that do not exist, including a missing log, are skipped silently.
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
                        // A file that fails to read is logged and left out; the remaining files
                        // are still attached.
                        Log.Event("Cannot attach file: " + attachment.Path, ex);
                    }
                }
            }

            // Entries whose stream came back null are dropped, so the result can be empty.
            return postFiles.Where(f => f.Stream != null).ToList();
        }
    }
}
