using System.Collections.Generic;
using System.Windows;

namespace Common.Shared
{
    /// <summary>
    /// State shared across the app's windows and helpers.
    /// </summary>
    public static class SharedObjects
    {
        private static List<Window> _windowLayers;

        /// <summary>
        /// Windows scale factor of the screen; 1 is 100 %.
        /// </summary>
        public static double SystemScale = 1;

        /// <summary>
        /// The app's own zoom factor; 1 is unscaled.
        /// </summary>
        public static double AppScale = 1;

        /// <summary>
        /// HTTP status code, as text, of the last API request; null when no answer came back.
        /// </summary>
        public static string StatusCode;

        /// <summary>
        /// The open windows and dialogs, oldest first; the last one is on top.
        /// </summary>
        /// <remarks>Created on first use, so code that only reads <see cref="StatusCode"/> never loads WPF.</remarks>
        public static List<Window> WindowLayers => _windowLayers ??= new List<Window>();
    }
}
