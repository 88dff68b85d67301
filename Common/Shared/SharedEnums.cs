namespace Common.Shared
{
    /// <summary>
    /// The enums shared by the apps. Values spelled more than one way are aliases of one value, so every spelling
    /// compares equal.
    /// </summary>
    public static class SharedEnums
    {
        /// <summary>
        /// Level of a log line.
        /// </summary>
        public enum LogLevel
        {
            Debug,
            Info,
            Warning,
            Warn = Warning,
            Error,
            ERROR = Error,
            Alert
        }

        /// <summary>
        /// Kind of a snackbar, validation or loading-overlay message.
        /// </summary>
        public enum MessageType
        {
            Information,
            Info = Information,
            Standard,
            Success,
            Warning,
            Error,
            Failure,
            Alert,
            Confirm,
            Wait
        }

        /// <summary>
        /// How a snackbar message is shown.
        /// </summary>
        public enum MessageMode
        {
            Default
        }

        /// <summary>
        /// Outcome of an API call: success for a 2xx answer, error otherwise.
        /// </summary>
        public enum ApiStatus
        {
            Success,
            SUCCESS = Success,
            Ok = Success,
            Error
        }

        /// <summary>
        /// Status text of an authentication reply; compared by name.
        /// </summary>
        public enum AuthenticationStatus
        {
            FAIL
        }

        /// <summary>
        /// Why a support ticket is raised.
        /// </summary>
        public enum FeedbackType
        {
            DatabaseError,
            Issue,
            NewVersionAvailable,
            Problem,
            ReportProblem,
            Suggestion,
            UploadSendData
        }

        /// <summary>
        /// Layout of the loading overlay.
        /// </summary>
        public enum LoadingMode
        {
            Full,
            FullyVertical,
            Update,
            MessageDark
        }

        /// <summary>
        /// Icon of a desktop notification.
        /// </summary>
        public enum NotificationType
        {
            None,
            Success
        }

        /// <summary>
        /// Result of the update check at start.
        /// </summary>
        public enum UpdaterResponseCodes
        {
            Disabled,
            UpToDate,
            PublicUpdateFound,
            MissingSystemFiles,
            MissingLocalDatabase
        }
    }
}
