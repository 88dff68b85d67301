/*
 * Code-behind for a dialog that collects a support ticket, either a problem report or a feature
 * request, and sends it through the view model. The constructor's feedback type picks the category
 * string, the title and the response panel content. Startup is staged: Loaded shows a loading
 * overlay and starts a one-second timer, and the first tick stops the timer and runs LoadData,
 * which builds the view model off the UI thread, binds it and reveals the form. Send validates the
 * fields, runs CreateTicket on a worker thread, shows the response or error panel, and turns the
 * button into Close. Attachments live in the view model's collection, capped by count and by
 * per-file size.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Humanizer;
using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.App;
using AdmissionsPlus.Views.Controls;
using Telerik.Windows.Controls;
using Common;
using Common.Extensions;
using Common.Helpers;
using Common.Shared;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Image = System.Windows.Controls.Image;
using ListBox = System.Windows.Controls.ListBox;
using TextBox = System.Windows.Controls.TextBox;
using View = AdmissionsPlus.ViewModels.RaiseTicketViewModel;

namespace AdmissionsPlus.Views.Dialogs
{
    public partial class RaiseTicketDialog
    {
        #region Init

        /// <summary>
        /// Null until LoadData assigns it on the timer tick; the attachment and send handlers read
        /// its Attachments collection and CreateTicket from it.
        /// </summary>
        public View RaiseTicketViewModel;

        /// <summary>
        /// Checked before each file is added, so the attachment list never grows past this count
        /// through BtnAttachFile_OnClick.
        /// </summary>
        private const int MAX_UPLOAD_FILES = 10;
        /// <summary>
        /// Per-file limit in megabytes, compared with each file's length converted through
        /// Humanizer's ByteSize.
        /// </summary>
        private const double MAX_FILE_SIZE = 20;

        /// <summary>
        /// True when the session has no user token; the teacher email, name and school are then
        /// validated and sent with the ticket.
        /// </summary>
        private bool _isNoToken = false;
        /// <summary>
        /// Set once a send attempt has finished, and from then on BtnSend closes the dialog.
        /// </summary>
        private bool _isSent = false;

        /// <summary>
        /// Set at the end of LoadData, so that a repeated Loaded event does not show the loader and
        /// start a new timer again.
        /// </summary>
        private bool _isDataLoaded = false;
        private DispatcherTimer _loadingTimer;

        /// <summary>
        /// Set only in the constructors; it stays null if the feedback type matches neither switch
        /// case.
        /// </summary>
        private readonly string _category;

        /// <summary>
        /// Runs from the timer tick. The view model is constructed on a thread-pool thread so its
        /// setup does not block the UI, then assigned to DataContext after the await, back on the
        /// UI thread. Focus goes to the first field the user must fill: the teacher email when
        /// there is no token, otherwise the subject.
        /// </summary>
        private async void LoadData()
        {
            Log.Event("Loading data");

            _isNoToken = Session.UserToken.IsNullOrWhiteSpace();
            GrdTeacherInformation.Visibility = _isNoToken.ToVisibility();

            await Task.Run(() => RaiseTicketViewModel = new View());
            DataContext = RaiseTicketViewModel;

            GrdOverlay.Hide(keepSpace: false);
            await ThreadHelpers.Sleep();
            OvcLoading.HideLoading();

            _isDataLoaded = true;

            if (_isNoToken)
                TxtTeacherEmail.Focus();
            else
                TxtSubject.Focus();

            Log.Event("Loaded data");
        }

        /// <summary>
        /// Background priority sits below render and input work, so the tick, and with it LoadData,
        /// runs only after the dispatcher has handled that higher-priority work.
        /// </summary>
        private void InitTimers() // HACK: to make sure the app loaded completely
        {
            Log.Event("Initializing timers");

            _loadingTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = 1.Seconds()
            };
            _loadingTimer.Tick += LoadingTimer_OnTick;
            _loadingTimer.Start();
        }

        /// <summary>
        /// True after any completed send, including one where CreateTicket returned false and the
        /// error panel was shown.
        /// </summary>
        public bool IsSent()
        {
            return _isSent;
        }
        #endregion

        #region Main

        /// <summary>
        /// Same setup as the single-argument constructor, plus an optional switch of the window
        /// background to the shared light overlay colour. The Suggestion case also gives the
        /// response image a fixed height and maximum width and adds top margin to the message.
        /// </summary>
        public RaiseTicketDialog(SharedEnums.FeedbackType feedbackType, bool isTransparent)
        {
            InitializeComponent();
            Log.Event("Initialized");
            
            switch (feedbackType)
            {
                case SharedEnums.FeedbackType.Problem:
                    _category = "PRODUCT_ISSUE";
                    Title = "Report a problem";
                    ImgResponse.Source = new System.Windows.Media.Imaging.BitmapImage
                        (new Uri("pack://application:,,,/Assets/Images/Support.png"));
                    TxblResponseMessage.Text = "Thank you for contacting us!";
                    TxblResponseDescription.Text = "We'll get back to you within the next 24 hours.";
                    break;

                case SharedEnums.FeedbackType.Suggestion:
                    _category = "FEATURE_REQUEST";
                    Title = "Suggest a feature";
                    ImgResponse.Source = new System.Windows.Media.Imaging.BitmapImage
                        (new Uri("pack://application:,,,/Assets/Images/Idea.png"));
                    TxblResponseMessage.Text = "Thank you for your suggestion!";
                    TxblResponseDescription.Text =
                        "We appreciate the time and effort you have taken to share your ideas with us.";
                    ImgResponse.Height = 240;
                    ImgResponse.MaxWidth = 240;
                    TxblResponseMessage.Margin = new Thickness(0, 32, 0, 8);
                    break;
            }

            if (isTransparent) Background = SharedConstants.COLOR_LIGHT_OVERLAY;
        }
        /// <summary>
        /// Identical to the two-argument constructor with isTransparent false, so the background is
        /// left unchanged.
        /// </summary>
        public RaiseTicketDialog(SharedEnums.FeedbackType feedbackType)
        {
            InitializeComponent();
            Log.Event("Initialized");

            switch (feedbackType)
            {
                case SharedEnums.FeedbackType.Problem:
                    _category = "PRODUCT_ISSUE";
                    Title = "Report a problem";
                    ImgResponse.Source = new System.Windows.Media.Imaging.BitmapImage
                        (new Uri("pack://application:,,,/Assets/Images/Support.png"));
                    TxblResponseMessage.Text = "Thank you for contacting us!";
                    TxblResponseDescription.Text = "We'll get back to you within the next 24 hours.";
                    break;

                case SharedEnums.FeedbackType.Suggestion:
                    _category = "FEATURE_REQUEST";
                    Title = "Suggest a feature";
                    ImgResponse.Source = new System.Windows.Media.Imaging.BitmapImage
                        (new Uri("pack://application:,,,/Assets/Images/Idea.png"));
                    TxblResponseMessage.Text = "Thank you for your suggestion!";
                    TxblResponseDescription.Text =
                        "We appreciate the time and effort you have taken to share your ideas with us.";
                    ImgResponse.Height = 240;
                    ImgResponse.MaxWidth = 240;
                    TxblResponseMessage.Margin = new Thickness(0, 32, 0, 8);
                    break;
            }
        }

        private void RaiseTicketDialog_OnInitialized(object sender, EventArgs e)
        {
            // Sets the window size to 960 by 640 during initialization, before the window is first
            // loaded.
            Width = 960;
            Height = 640;

            BdrAttachments.Show();
        }

        /// <summary>
        /// Shows the loader and defers the data load to the timer, which runs only until data has
        /// loaded once.
        /// </summary>
        private void RaiseTicketDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isDataLoaded) return;
            Log.Event("Loaded");

            OvcLoading.ShowLoading();
            InitTimers();
        }

        private void RaiseTicketDialog_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Log.Event("Unloaded");
            // Releases this dialog's snackbar from the helper when the window unloads.
            SnackbarHelpers.Untrack(SnbRaiseTicket);
        }
        #endregion

        #region Events

        private void BtnRemoveAttachment_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button RemoveAttachment is OnClick");

            // The Attachment to remove is taken from the clicked button's DataContext; any other
            // sender or context is ignored.
            if (!(sender is RadButton btn)) return;
            if (!(btn.DataContext is Attachment attachment)) return;

            if (RaiseTicketViewModel.Attachments.Contains(attachment))
                RaiseTicketViewModel.Attachments.Remove(attachment);
        }
        /// <summary>
        /// Does double duty as the Close button once a send has finished. Validation runs in order
        /// and stops at the first failure with a snackbar warning. The teacher fields are checked
        /// only when there is no token, the email both for emptiness and for format.
        /// </summary>
        private async void BtnSend_OnClick(object sender, RoutedEventArgs e)
        {
            if (_isSent)
            {
                Log.Event("Button Close is OnClick");

                Close();
                return;
            }

            Log.Event("Button Send is OnClick");

            #region Validation

            if (_isNoToken)
            {
                if (!TxtTeacherEmail.Validate(SnbRaiseTicket, "The email cannot be empty!", type: SharedEnums.MessageType.Warning, setFocus: true))
                {
                    Log.Event("The teacher email is empty!", SharedEnums.LogLevel.Warn);
                    return;
                }
                if (!TxtTeacherEmail.Text.IsValidEmailAddress())
                {
                    SnbRaiseTicket.ShowMessage("The email is invalid format", SharedEnums.MessageType.Warning);
                    TxtTeacherEmail.Focus();
                    Log.Event("The teacher email is invalid format!", SharedEnums.LogLevel.Warn);
                    return;
                }
                if (!TxtTeacherName.Validate(SnbRaiseTicket, "The name cannot be empty!", type: SharedEnums.MessageType.Warning, setFocus: true))
                {
                    Log.Event("The teacher name is empty!", SharedEnums.LogLevel.Warn);
                    return;
                }
                if (!TxtSchoolName.Validate(SnbRaiseTicket, "The school name cannot be empty!", type: SharedEnums.MessageType.Warning, setFocus: true))
                {
                    Log.Event("The school name is empty!", SharedEnums.LogLevel.Warn);
                    return;
                }
            }
            if (!TxtSubject.Validate(SnbRaiseTicket, "The subject cannot be empty!", type: SharedEnums.MessageType.Warning, setFocus: true))
            {
                Log.Event("The subject is empty!", SharedEnums.LogLevel.Warn);
                return;
            }
            if (!TxtMessage.Validate(SnbRaiseTicket, "The message cannot be empty!", type: SharedEnums.MessageType.Warning, setFocus: true))
            {
                Log.Event("The message is empty!", SharedEnums.LogLevel.Warn);
                return;
            }
            #endregion

            // Values are read and trimmed here, on the UI thread, because the worker lambda below
            // cannot read WPF controls from another thread.
            string teacherEmail = TxtTeacherEmail.Text.Trim();
            string teacherName = TxtTeacherName.Text.Trim();
            string schoolName = TxtSchoolName.Text.Trim();
            string subject = TxtSubject.Text.Trim();
            string message = TxtMessage.Text.Trim();

            OvcLoading.ShowLoading();
            await ThreadHelpers.Sleep();

            await Task.Run(() =>
            {
                // Picks the overload: without a token, the teacher's email, name and school go
                // with the ticket; otherwise only the subject, message and category are sent.
                bool raiseTicketResult = _isNoToken
                    ? RaiseTicketViewModel.CreateTicket(teacherEmail, teacherName, schoolName, subject, message, _category)
                    : RaiseTicketViewModel.CreateTicket(subject, message, _category);
                
                // Dispatcher.Invoke is needed because the panels must be changed on the UI thread,
                // while this lambda runs on the thread pool.
                Dispatcher.Invoke(() =>
                {
                    if (!raiseTicketResult)
                        GrdError.Show();
                    else
                        GrdResponse.Show();
                });
            });
            // Runs whether or not the ticket was created, so the button becomes Close after both
            // the response and the error panel.
            BtnSend.Content = "CLOSE";
            _isSent = true;
            await ThreadHelpers.Sleep();
            OvcLoading.HideLoading();
        }

        /// <summary>
        /// Adds the chosen files to the view model's attachments. For each file it stops with a
        /// warning once the count limit is reached, skips a path already attached, and skips any
        /// file over the size limit, noting that one occurred. Every other file is added. For
        /// example, with 8 files attached and 4 picked, two are added and the limit warning appears
        /// on the third.
        /// </summary>
        private void BtnAttachFile_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Event("Button AttachFile is OnClick");

            OpenFileDialog dialog = new OpenFileDialog
            {
                Multiselect = true,
                CheckFileExists = true,
                CheckPathExists = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            bool fileSizeOverLimit = false;
            if (dialog.ShowDialog().ToBoolean())
            {
                foreach (string filePath in dialog.FileNames)
                {
                    if (RaiseTicketViewModel.Attachments.Count >= MAX_UPLOAD_FILES)
                    {
                        SnbRaiseTicket.ShowMessage($"You can only upload a maximum of {MAX_UPLOAD_FILES} files", SharedEnums.MessageType.Warning);
                        break;
                    }

                    // Duplicates are matched by exact path string, and are skipped without a
                    // message.
                    if (RaiseTicketViewModel.Attachments.Any(a => a.Path == filePath)) continue;

                    FileInfo fileInfo = new FileInfo(filePath);
                    if (fileInfo.Length.Bytes().Megabytes > MAX_FILE_SIZE)
                    {
                        fileSizeOverLimit = true;
                        continue;
                    }

                    Attachment attachment = new Attachment
                    {
                        Name = filePath.ToFileName(),
                        Path = filePath
                    };
                    RaiseTicketViewModel.Attachments.Add(attachment);
                }

                // Shown once after the loop, no matter how many files were too large.
                if (fileSizeOverLimit)
                    SnbRaiseTicket.ShowMessage($"You can only send up to {MAX_FILE_SIZE} MB in attachments",
                        SharedEnums.MessageType.Warning);
            }
        }
        /// <summary>
        /// Stops and drops the timer so that this tick is its last. If stopping throws, the error
        /// is logged and a new timer is started, and LoadData is still called on this tick.
        /// </summary>
        private void LoadingTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                _loadingTimer.Stop();
                _loadingTimer = null;
            }
            catch (Exception ex)
            {
                Log.Event("Loading timer crashed. Try to initialize again", ex, SharedEnums.LogLevel.Error);
                InitTimers();
            }

            LoadData();
        }

        /// <summary>
        /// Turns vertical wheel movement into horizontal scrolling of the attachment list: a
        /// negative Delta, scrolling down, moves two lines right, and anything else moves two lines
        /// left.
        /// </summary>
        private void LsbAttachments_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(LsbAttachments.FindChildByType<ScrollViewer>() is ScrollViewer scroll)) return;
            if (e.Delta < 0)
            {
                scroll.LineRight();
                scroll.LineRight();
            }
            else
            {
                scroll.LineLeft();
                scroll.LineLeft();
            }
        }
        #endregion
    }
}
