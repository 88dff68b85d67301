using System.Data.Entity;
using System.Data.SQLite;
using SQLite.EF6.Migrations;

namespace AdmissionsPlus.Models.Context
{
    /// <summary>
    /// Code-based EF6 configuration of the SQLite provider (in place of app.config sections). EF finds it because it
    /// is the only DbConfiguration in the context's assembly.
    /// </summary>
    public class SqliteDbConfiguration : DbConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqliteDbConfiguration"/> class.
        /// </summary>
        public SqliteDbConfiguration()
        {
            this.SetProviderFactory(SqliteProviderServicesShim.ProviderName, SQLiteFactory.Instance);
            this.SetProviderServices(SqliteProviderServicesShim.ProviderName, SqliteProviderServicesShim.Instance);
            this.SetMigrationSqlGenerator(SqliteProviderServicesShim.ProviderName, () => new SqliteMigrationSqlGenerator());
            this.AddInterceptor(new SqliteCommandInterceptor());
            SqliteFunctions.Register();
        }
    }
}
