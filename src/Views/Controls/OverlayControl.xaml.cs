using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common;
using Common.Helpers;
using Common.Shared;

namespace AdmissionsPlus.Views.Controls
{
    /// <summary>
    /// The loading overlay: covers its host with a progress bar, a title and a message. It is shown when created,
    /// so a host that loads on Loaded hides it when done; while shown it also displays what
    /// <see cref="LoadingHelpers.UpdateMessage"/> reports.
    /// </summary>
    public partial class OverlayControl : UserControl
    {
        #region Private Members

        private static readonly SolidColorBrush DarkBackground = new SolidColorBrush(Color.FromArgb(0xB3, 0, 0, 0));

        private Brush _messageForeground = SharedConstants.COLOR_TEXT;

        #endregion Private Members

        #region Constructors

        public OverlayControl()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// True while the overlay is visible.
        /// </summary>
        public bool IsShowing => Visibility == Visibility.Visible;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Shows the overlay with <paramref name="message"/> (none when null); the title stays as it is.
        /// </summary>
        public void ShowLoading(string message = null)
        {
            UpdateMessage(message);
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the overlay with a title and a message of the given kind.
        /// </summary>
        public void ShowLoading(string title, string message, SharedEnums.MessageType? messageType = null)
        {
            UpdateTitle(title);
            UpdateMessage(message, messageType ?? SharedEnums.MessageType.Information);
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the overlay.
        /// </summary>
        public void HideLoading()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the title; an empty title hides it.
        /// </summary>
        public void UpdateTitle(string title)
        {
            TxblTitle.Text = title ?? string.Empty;
            TxblTitle.Visibility = string.IsNullOrWhiteSpace(title) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Sets the message; errors and failures show in red, successes in green.
        /// </summary>
        public void UpdateMessage(string message, SharedEnums.MessageType messageType = SharedEnums.MessageType.Information)
        {
            TxblMessage.Text = message ?? string.Empty;
            TxblMessage.Foreground = messageType switch
            {
                SharedEnums.MessageType.Error or SharedEnums.MessageType.Failure => SharedConstants.COLOR_RED,
                SharedEnums.MessageType.Success => SharedConstants.COLOR_GREEN,
                _ => _messageForeground
            };
        }

        /// <summary>
        /// Full lays the progress bar beside the texts on white, FullyVertical and Update stack them, and MessageDark
        /// stacks them in white on a dark cover. A transparent overlay lets its host show through.
        /// </summary>
        public void SwitchMode(SharedEnums.LoadingMode loadingMode, bool isTransparent = false)
        {
            var isDark = loadingMode == SharedEnums.LoadingMode.MessageDark;
            SpnContent.Orientation = loadingMode == SharedEnums.LoadingMode.Full ? Orientation.Horizontal : Orientation.Vertical;
            GrdOverlay.Background = isDark ? DarkBackground : isTransparent ? SharedConstants.COLOR_LIGHT_OVERLAY : SharedConstants.COLOR_WHITE;
            _messageForeground = isDark ? SharedConstants.COLOR_WHITE : SharedConstants.COLOR_TEXT;
            TxblTitle.Foreground = _messageForeground;
            TxblMessage.Foreground = _messageForeground;
        }

        #endregion Methods

        #region Events

        private void OverlayControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadingHelpers.MessageUpdated -= LoadingHelpers_OnMessageUpdated;
            LoadingHelpers.MessageUpdated += LoadingHelpers_OnMessageUpdated;
        }

        private void OverlayControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            LoadingHelpers.MessageUpdated -= LoadingHelpers_OnMessageUpdated;
        }

        /// <summary>
        /// Raised on the reporting thread; only an overlay that is showing takes the message.
        /// </summary>
        private void LoadingHelpers_OnMessageUpdated(string message, SharedEnums.MessageType messageType)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (IsShowing)
                    {
                        UpdateMessage(message, messageType);
                    }
                }));
            }
            catch (Exception ex)
            {
                Log.Event("Cannot update loading message", ex, SharedEnums.LogLevel.Error);
            }
        }

        #endregion Events
    }
}
