using System.Data.Entity.Migrations;

namespace AdmissionsPlus.Models.Context
{
    /// <summary>
    /// Automatic migrations of the local database: the schema follows the entity classes, with no code migrations.
    /// The history's ContextKey is this type's full name, so the name and namespace must stay as they are.
    /// </summary>
    public sealed class DbContextMigrationsConfiguration : DbMigrationsConfiguration<Databases.DbContext>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DbContextMigrationsConfiguration"/> class.
        /// </summary>
        public DbContextMigrationsConfiguration()
        {
            this.AutomaticMigrationsEnabled = true;
            // A removed property or entity drops its column or table instead of stopping the migration.
            this.AutomaticMigrationDataLossAllowed = true;
        }
    }
}
