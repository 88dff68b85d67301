using AdmissionsPlus.Helpers;
using AdmissionsPlus.Models.Context;
using Common;
using Common.Helpers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.IO;
using Common.Extensions;

using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using Path = System.IO.Path;

namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// Entity Framework context over SQLite. The context owns the connection it creates and
    /// disposes it along with itself.
    /// </summary>
    public class DbContext : System.Data.Entity.DbContext
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance has error.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has error; otherwise, <c>false</c>.
        /// </value>
        public bool HasError { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DbContext"/> class.
		/// </summary>
		/// <param name="nameOrConnectionString"></param>
		public DbContext(string nameOrConnectionString = null) : base(new SQLiteConnection()
		{
			ConnectionString = GetSqliteConnectionString(nameOrConnectionString)
		}, true)
		{
			this.HasError = false;
			// Forces initialization, and with it the migrate-to-latest initializer, when the
			// context is built instead of on the first query. Migration failures therefore surface
			// at construction.
			this.Database.Initialize(false);
		}

		/// <summary>
		/// This method is called when the model for a derived context has been initialized, but
		/// before the model has been locked down and used to initialize the context.  The default
		/// implementation of this method does nothing, but it can be overridden in a derived class
		/// such that the model can be further configured before it is locked down.
		/// </summary>
		/// <param name="modelBuilder">The builder that defines the model for the context being created.</param>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            DbContext.ConfigureEntities(modelBuilder);

			// The initializer is registered while the model is being built. The true argument
			// makes migrations use this context's own connection rather than one from
			// configuration.
			Database.SetInitializer(new MigrateDatabaseToLatestVersion<DbContext, DbContextMigrationsConfiguration>(true));
        }

        /// <summary>
        /// Saves all changes made in this context to the underlying database.
        /// </summary>
        /// <returns>
        /// The number of objects written to the underlying database.
        /// </returns>
        /// <exception cref="T:System.InvalidOperationException">Thrown if the context has been disposed.</exception>
        public override int SaveChanges()
        {
            // Failures are never thrown to the caller. They are reported through -1, HasError and
            // ErrorMessage, so callers must check the return value or HasError.
            try
            {
                // Reset at the start of each call so a failure from an earlier save does not
                // linger.
                this.HasError = false;

                // Checks the file that this context's own connection points at.
                var filePath = new SQLiteConnectionStringBuilder(this.Database.Connection.ConnectionString).DataSource;
                // SQLite would silently create a new empty file if the original were missing. This
                // check stops changes from being written into a blank database.
                if (!File.Exists(filePath))
                {
                    this.HasError = true;
                    this.ErrorMessage = "The local database file is not available. Please restart the application and try again.";
                    Log.Event(this.ErrorMessage);
                    return -1;
                }

                return base.SaveChanges();
            }
            catch (Exception ex)
            {
                this.HasError = true;
                this.ErrorMessage = "Unable to save changes to the local database file with error message " + ex.Message;
                Log.Event(this.ErrorMessage);
                return -1;
            }
        }

		/// <summary>
		/// Configures the entities.
		/// </summary>
		/// <param name="modelBuilder">The model builder.</param>
		private static void ConfigureEntities(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AppSetting>();
            modelBuilder.Entity<ApplicationForm>();
            modelBuilder.Entity<Student>();
            modelBuilder.Entity<Guardian>();
            modelBuilder.Entity<Staff>();
            modelBuilder.Entity<FormGroup>();
            modelBuilder.Entity<Step>();
            modelBuilder.Entity<Section>();
            modelBuilder.Entity<Property>();
            modelBuilder.Entity<SectionProperty>();
            modelBuilder.Entity<PropertyFile>();
            modelBuilder.Entity<StudentSection>();
            modelBuilder.Entity<StudentProperty>();
            modelBuilder.Entity<Qualification>();
            modelBuilder.Entity<PropertyOption>();
            modelBuilder.Entity<ConversionGrade>();
            modelBuilder.Entity<Document>();
            modelBuilder.Entity<Telephone>();
            modelBuilder.Entity<Block>();
            modelBuilder.Entity<Course>();
            modelBuilder.Entity<Class>();
            modelBuilder.Entity<EnrolmentSetting>();
            modelBuilder.Entity<StudentCourse>();
            modelBuilder.Entity<StudentClass>();
            modelBuilder.Entity<ClassBlock>();
            modelBuilder.Entity<DependentCourse>();
            modelBuilder.Entity<CourseSpecificRequirement>();
            modelBuilder.Entity<StudentReference>();
            modelBuilder.Entity<StudentReferenceRecord>();
            modelBuilder.Entity<GeneralRequirement>();
            modelBuilder.Entity<GradeResult>();
            modelBuilder.Entity<SpecificRequirement>();
            modelBuilder.Entity<SpecificRequirementGroup>();
            modelBuilder.Entity<SchoolHistory>();
            modelBuilder.Entity<StudentDetail>();
            modelBuilder.Entity<AdmissionOffer>();
            modelBuilder.Entity<Sibling>();

            // Ignored entities
            modelBuilder.Ignore<ServerFile>();

            // PluralizingTableNameConvention: Entity Framework assumes every table has a plural name.
            // If the table has a singular name, we will need to disable this convention.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        /// <summary>
        /// Gets the SQLite connection string.
        /// </summary>
        /// <param name="databaseFilePath">The database file path.</param>
        /// <returns></returns>
        public static string GetSqliteConnectionString(string databaseFilePath = "")
        {
            // Null or blank input falls back to local.db in the roaming Data folder.
            // Session.DatabaseDirectory overrides that fallback when it is set.
            if (databaseFilePath.IsNullOrWhiteSpace())
            {
                // Get default path
                databaseFilePath = WindowHelpers.GetAppDataRoamingPath("Data", "local.db");
                if (Session.DatabaseDirectory.IsNotNullOrEmpty())
                {
                    databaseFilePath = Path.Combine(Session.DatabaseDirectory, "local.db");
                }
            }

            // Foreign key enforcement is turned on per connection, since SQLite leaves it off by
            // default.
            return new SQLiteConnectionStringBuilder()
            {
                DataSource = databaseFilePath,
                ForeignKeys = true,
            }.ConnectionString;
        }
    }
}
