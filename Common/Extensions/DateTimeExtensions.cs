using System;
using System.Threading.Tasks;

namespace Common.Extensions
{
    /// <summary>
    /// Date and time span helpers.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The date at midnight, so whole days compare.
        /// </summary>
        public static DateTime GetDay(this DateTime dateTime)
        {
            return dateTime.Date;
        }

        /// <summary>
        /// Rounded to the nearest whole second.
        /// </summary>
        public static DateTime Round(this DateTime dateTime)
        {
            var ticks = (dateTime.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond;
            return new DateTime(ticks, dateTime.Kind);
        }

        /// <summary>
        /// Awaitable pause of this length.
        /// </summary>
        public static Task Sleep(this TimeSpan delay)
        {
            return Task.Delay(delay);
        }
    }
}
