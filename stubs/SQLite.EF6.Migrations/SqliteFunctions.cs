// Stand-in glue for System.Data.SQLite.EF6 on the e_sqlite3 native library: the provider's SQL calls CHARINDEX
// (String.Contains/StartsWith/IndexOf) and Reverse (String.EndsWith), which only the old SQLite.Interop build had.
using System;
using System.Data.SQLite;
using System.Globalization;
using System.Threading;

namespace SQLite.EF6.Migrations
{
    /// <summary>
    /// Managed CHARINDEX and Reverse, registered process-wide for every connection opened afterwards.
    /// </summary>
    public static class SqliteFunctions
    {
        private static int _registered;

        /// <summary>
        /// Registers the functions once.
        /// </summary>
        public static void Register()
        {
            if (Interlocked.Exchange(ref _registered, 1) == 0)
            {
                SQLiteFunction.RegisterFunction(typeof(CharIndexFunction));
                SQLiteFunction.RegisterFunction(typeof(ReverseFunction));
            }
        }

        private static bool IsNull(object value) => value == null || value is DBNull;

        /// <summary>
        /// CHARINDEX(find, search[, start]): 1-based ordinal position, 0 when absent or find is empty, NULL in gives NULL.
        /// </summary>
        [SQLiteFunction(Name = "CHARINDEX", Arguments = -1, FuncType = FunctionType.Scalar)]
        public sealed class CharIndexFunction : SQLiteFunction
        {
            /// <inheritdoc />
            public override object Invoke(object[] args)
            {
                if (args.Length < 2 || IsNull(args[0]) || IsNull(args[1]))
                {
                    return DBNull.Value;
                }

                var find = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                var search = Convert.ToString(args[1], CultureInfo.InvariantCulture);
                var start = args.Length > 2 && !IsNull(args[2]) ? Math.Max(1, Convert.ToInt32(args[2], CultureInfo.InvariantCulture)) : 1;
                return find.Length == 0 || start > search.Length ? 0L : (long)(search.IndexOf(find, start - 1, StringComparison.Ordinal) + 1);
            }
        }

        /// <summary>
        /// Reverse(text): the text backwards, NULL in gives NULL.
        /// </summary>
        [SQLiteFunction(Name = "Reverse", Arguments = 1, FuncType = FunctionType.Scalar)]
        public sealed class ReverseFunction : SQLiteFunction
        {
            /// <inheritdoc />
            public override object Invoke(object[] args)
            {
                if (IsNull(args[0]))
                {
                    return DBNull.Value;
                }

                var chars = Convert.ToString(args[0], CultureInfo.InvariantCulture).ToCharArray();
                Array.Reverse(chars);
                return new string(chars);
            }
        }
    }
}
