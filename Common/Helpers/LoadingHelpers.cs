using System;
using Common.Shared;

namespace Common.Helpers
{
    /// <summary>
    /// Lets code without a reference to the loading overlay change the message it shows.
    /// </summary>
    public static class LoadingHelpers
    {
        /// <summary>
        /// Raised by <see cref="UpdateMessage"/> with the text and its kind. It is raised on the caller's thread,
        /// often a pool thread, so the overlay that listens marshals to its own dispatcher.
        /// </summary>
        public static event Action<string, SharedEnums.MessageType> MessageUpdated;

        /// <summary>
        /// Shows <paramref name="message"/> on the loading overlay; an empty message clears it.
        /// </summary>
        public static void UpdateMessage(string message, SharedEnums.MessageType type = SharedEnums.MessageType.Information)
        {
            MessageUpdated?.Invoke(message, type);
        }
    }
}
