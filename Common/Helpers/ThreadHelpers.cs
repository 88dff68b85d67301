using System;
using System.Threading.Tasks;

namespace Common.Helpers
{
    /// <summary>
    /// Awaitable pauses that leave the calling thread free, so the UI can render in between.
    /// </summary>
    public static class ThreadHelpers
    {
        private const int DEFAULT_SLEEP_MILLISECONDS = 300;

        /// <summary>
        /// A short pause that lets the dispatcher lay out and draw before the next step.
        /// </summary>
        public static Task Sleep()
        {
            return Task.Delay(DEFAULT_SLEEP_MILLISECONDS);
        }

        /// <summary>
        /// Pauses for <paramref name="delay"/>.
        /// </summary>
        public static Task Sleep(TimeSpan delay)
        {
            return Task.Delay(delay);
        }
    }
}
