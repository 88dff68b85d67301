// Stand-in glue for System.Data.SQLite.EF6 on the e_sqlite3 native library: the provider's SQL reads
// last_rows_affected(), which only the old SQLite.Interop build had; changes() gives the same value.
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;

namespace SQLite.EF6.Migrations
{
    /// <summary>
    /// Rewrites last_rows_affected() to changes() in the commands EF sends.
    /// </summary>
    public sealed class SqliteCommandInterceptor : IDbCommandInterceptor
    {
        private static void Fix(DbCommand command)
        {
            if (command.CommandText != null && command.CommandText.Contains("last_rows_affected()"))
            {
                command.CommandText = command.CommandText.Replace("last_rows_affected()", "changes()");
            }
        }

        /// <inheritdoc />
        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext) => Fix(command);

        /// <inheritdoc />
        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext) => Fix(command);

        /// <inheritdoc />
        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext) => Fix(command);

        /// <inheritdoc />
        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
        }

        /// <inheritdoc />
        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
        }

        /// <inheritdoc />
        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
        }
    }
}
