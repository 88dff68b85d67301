// Stand-in glue for System.Data.SQLite.EF6 1.0.115.5 on System.Data.SQLite 2.0.4: its provider manifest calls an
// internal SQLiteConnection.ParseConnectionString overload that 2.0.4 no longer has, so the manifest is built here.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace SQLite.EF6.Migrations
{
    /// <summary>
    /// EF6 provider services for System.Data.SQLite 2.0.x: delegates to System.Data.SQLite.EF6's services and builds
    /// the provider manifest without the constructor that fails on 2.0.x.
    /// </summary>
    public sealed class SqliteProviderServicesShim : DbProviderServices
    {
        /// <summary>
        /// The provider invariant name the services, factory and migration SQL generator are registered under.
        /// </summary>
        public const string ProviderName = "System.Data.SQLite";

        /// <summary>
        /// The single instance.
        /// </summary>
        public static readonly SqliteProviderServicesShim Instance = new SqliteProviderServicesShim();

        private static readonly DbProviderServices Inner =
            (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));

        private static readonly Type ManifestType =
            typeof(SQLiteProviderFactory).Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest", true);

        private static readonly ConstructorInfo XmlManifestConstructor = typeof(DbXmlEnabledProviderManifest)
            .GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(XmlReader) }, null);

        private static readonly MethodInfo SetFromOptions =
            ManifestType.GetMethod("SetFromOptions", BindingFlags.Instance | BindingFlags.NonPublic);

        private SqliteProviderServicesShim()
        {
        }

        /// <inheritdoc />
        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
            => Inner.CreateCommandDefinition(providerManifest, commandTree);

        /// <inheritdoc />
        public override DbCommandDefinition CreateCommandDefinition(DbCommand prototype)
            => Inner.CreateCommandDefinition(prototype);

        /// <inheritdoc />
        protected override string GetDbProviderManifestToken(DbConnection connection)
            => Inner.GetProviderManifestToken(connection);

        /// <inheritdoc />
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            var manifest = RuntimeHelpers.GetUninitializedObject(ManifestType);
            using (var stream = ManifestType.Assembly.GetManifestResourceStream("System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml"))
            using (var reader = XmlReader.Create(stream))
            {
                XmlManifestConstructor.Invoke(manifest, new object[] { reader });
            }

            // The token is the connection string; its DateTimeFormat/DateTimeKind/BinaryGUID options shape the manifest.
            SortedList<string, string> options = SQLiteConnection.ParseConnectionString(null, manifestToken ?? string.Empty, false, true, false);
            if (!options.Keys.Any(k => string.Equals(k, "BinaryGUID", StringComparison.OrdinalIgnoreCase)))
            {
                // The connection stores Guids as blobs by default; the manifest must agree or Guid parameters never match.
                options["BinaryGUID"] = "True";
            }

            SetFromOptions.Invoke(manifest, new object[] { options });
            return (DbProviderManifest)manifest;
        }
    }
}
