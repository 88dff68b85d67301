// Stands in for an EF6 SQLite MigrationSqlGenerator: System.Data.SQLite.EF6 ships none and no served package has one.
// It covers what automatic migrations emit for plain entity tables.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SQLite.EF6.Migrations
{
    /// <summary>
    /// EF6 migration SQL for SQLite: create/drop/rename table, add/drop/rename column, create/drop index, foreign keys
    /// (inlined into CREATE TABLE, as SQLite can't add a constraint later), history rows and raw SQL. Schema prefixes
    /// ("dbo.") are dropped; SQLite has none.
    /// </summary>
    public class SqliteMigrationSqlGenerator : MigrationSqlGenerator
    {
        /// <inheritdoc />
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            ProviderManifest = DbConfiguration.DependencyResolver
                .GetService<DbProviderServices>(SqliteProviderServicesShim.ProviderName)
                .GetProviderManifest(providerManifestToken);

            var operations = migrationOperations.ToList();
            var statements = new List<MigrationStatement>();
            void Add(string sql, bool suppressTransaction = false) =>
                statements.Add(new MigrationStatement { Sql = sql, SuppressTransaction = suppressTransaction });

            foreach (var operation in operations)
            {
                switch (operation)
                {
                    case CreateTableOperation o:
                        Add(CreateTable(o, operations.OfType<AddForeignKeyOperation>().Where(fk => SameTable(fk.DependentTable, o.Name))));
                        break;
                    // A foreign key added to a table that is not created in this same Generate
                    // call produces no SQL. EF's SQL Server generator emits ALTER TABLE ... ADD
                    // CONSTRAINT for the same operation.
                    case AddForeignKeyOperation _:
                    case DropForeignKeyOperation _:
                        // Inlined when the table is created; on an existing table SQLite would need a rebuild.
                        break;
                    case CreateIndexOperation o:
                        Add($"CREATE {(o.IsUnique ? "UNIQUE " : "")}INDEX {Q(IndexName(o.Table, o.Name))} ON {Q(Table(o.Table))} ({string.Join(", ", o.Columns.Select(Q))})");
                        break;
                    case DropIndexOperation o:
                        Add($"DROP INDEX IF EXISTS {Q(IndexName(o.Table, o.Name))}");
                        break;
                    case AddColumnOperation o:
                        Add($"ALTER TABLE {Q(Table(o.Table))} ADD COLUMN {Column(o.Column, true)}");
                        break;
                    case DropColumnOperation o:
                        Add($"ALTER TABLE {Q(Table(o.Table))} DROP COLUMN {Q(o.Name)}");
                        break;
                    case RenameColumnOperation o:
                        Add($"ALTER TABLE {Q(Table(o.Table))} RENAME COLUMN {Q(o.Name)} TO {Q(o.NewName)}");
                        break;
                    case RenameTableOperation o:
                        Add($"ALTER TABLE {Q(Table(o.Name))} RENAME TO {Q(Table(o.NewName))}");
                        break;
                    case DropTableOperation o:
                        Add($"DROP TABLE {Q(Table(o.Name))}");
                        break;
                    case HistoryOperation o:
                        foreach (var tree in o.CommandTrees)
                        {
                            Add(HistorySql(tree));
                        }
                        break;
                    case SqlOperation o:
                        Add(o.Sql, o.SuppressTransaction);
                        break;
                    // Both the drop and the re-add of the same key are skipped, so nothing is
                    // emitted for the pair. EF's SQL Server generator emits a DROP CONSTRAINT
                    // followed by an ADD CONSTRAINT.
                    case DropPrimaryKeyOperation o when operations.OfType<AddPrimaryKeyOperation>().Any(a => SameKey(o, a)):
                    case AddPrimaryKeyOperation a when operations.OfType<DropPrimaryKeyOperation>().Any(d => SameKey(d, a)):
                        // EF re-creates an unchanged key only to rename it.
                        break;
                    // A changed column type, nullability or default never reaches the database
                    // here. EF's SQL Server generator emits ALTER TABLE ... ALTER COLUMN for an
                    // AlterColumnOperation.
                    case AlterColumnOperation _:
                    case RenameIndexOperation _:
                    case MoveTableOperation _:
                    case AlterTableOperation _:
                    case UpdateDatabaseOperation _:
                        // SQLite types are affinities, index names and schemas are cosmetic here.
                        break;
                    default:
                        throw new NotSupportedException("SQLite migrations do not support " + operation.GetType().Name + ".");
                }
            }

            return statements;
        }

        private string CreateTable(CreateTableOperation operation, IEnumerable<AddForeignKeyOperation> foreignKeys)
        {
            var key = operation.PrimaryKey;
            // A single integer identity key must be the rowid alias, which the provider reads back with last_insert_rowid().
            var rowidKey = key != null && key.Columns.Count == 1
                ? operation.Columns.SingleOrDefault(c => c.Name == key.Columns[0] && c.IsIdentity && IsInteger(c.Type))
                : null;

            var parts = operation.Columns.Select(c => c == rowidKey ? Q(c.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL" : Column(c, false)).ToList();
            if (key != null && rowidKey == null)
            {
                parts.Add($"PRIMARY KEY ({string.Join(", ", key.Columns.Select(Q))})");
            }

            foreach (var fk in foreignKeys)
            {
                parts.Add($"FOREIGN KEY ({string.Join(", ", fk.DependentColumns.Select(Q))}) REFERENCES {Q(Table(fk.PrincipalTable))} ({string.Join(", ", fk.PrincipalColumns.Select(Q))})"
                          + (fk.CascadeDelete ? " ON DELETE CASCADE" : ""));
            }

            // The primary key and foreign keys are written without CONSTRAINT names, whereas EF's
            // SQL Server generator names them from the operation (for example PK_dbo.Students).
            return $"CREATE TABLE {Q(Table(operation.Name))} ({string.Join(", ", parts)})";
        }

        private string Column(ColumnModel column, bool addingToExistingTable)
        {
            var sql = new StringBuilder(Q(column.Name)).Append(' ').Append(StoreType(column));
            if (column.IsNullable == false)
            {
                sql.Append(" NOT NULL");
            }

            if (!string.IsNullOrWhiteSpace(column.DefaultValueSql))
            {
                sql.Append(" DEFAULT (").Append(column.DefaultValueSql).Append(')');
            }
            else if (column.DefaultValue != null)
            {
                sql.Append(" DEFAULT ").Append(Literal(column.DefaultValue));
            }
            else if (addingToExistingTable && column.IsNullable == false)
            {
                // SQLite refuses ADD COLUMN ... NOT NULL without a default.
                sql.Append(" DEFAULT ").Append(Literal(column.ClrDefaultValue));
            }

            return sql.ToString();
        }

        private string StoreType(ColumnModel column)
        {
            if (column.IsTimestamp)
            {
                return "blob";
            }

            var name = string.IsNullOrWhiteSpace(column.StoreType)
                ? ProviderManifest.GetStoreType(column.TypeUsage).EdmType.Name
                : column.StoreType;
            if (column.MaxLength.HasValue && column.MaxLength.Value < int.MaxValue && name.EndsWith("char", StringComparison.OrdinalIgnoreCase))
            {
                name += "(" + column.MaxLength.Value.ToString(CultureInfo.InvariantCulture) + ")";
            }
            else if (column.Type == PrimitiveTypeKind.Decimal && (column.Precision.HasValue || column.Scale.HasValue))
            {
                name += $"({column.Precision ?? 18},{column.Scale ?? 0})";
            }

            return name;
        }

        /// <summary>
        /// Migration statements take no parameters, so the history row's values are written as literals.
        /// </summary>
        private static string HistorySql(DbModificationCommandTree tree)
        {
            var set = ((DbScanExpression)tree.Target.Expression).Target;
            var table = Q(string.IsNullOrEmpty(set.Table) ? set.Name : set.Table);
            switch (tree)
            {
                case DbInsertCommandTree insert:
                    var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return $"INSERT INTO {table} ({string.Join(", ", clauses.Select(s => Q(((DbPropertyExpression)s.Property).Property.Name)))}) "
                           + $"VALUES ({string.Join(", ", clauses.Select(s => Literal(((DbConstantExpression)s.Value).Value)))})";
                case DbDeleteCommandTree delete:
                    return $"DELETE FROM {table} WHERE {Predicate(delete.Predicate)}";
                default:
                    throw new NotSupportedException(tree.GetType().Name);
            }
        }

        private static string Predicate(DbExpression expression)
        {
            switch (expression)
            {
                case DbAndExpression and:
                    return $"({Predicate(and.Left)} AND {Predicate(and.Right)})";
                case DbComparisonExpression comparison when comparison.ExpressionKind == DbExpressionKind.Equals:
                    return $"{Predicate(comparison.Left)} = {Predicate(comparison.Right)}";
                case DbPropertyExpression property:
                    return Q(property.Property.Name);
                case DbConstantExpression constant:
                    return Literal(constant.Value);
                default:
                    throw new NotSupportedException("History predicate " + expression.ExpressionKind);
            }
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "1" : "0";
                case byte[] bytes: return "X'" + Convert.ToHexString(bytes) + "'";
                case Guid g: return "X'" + Convert.ToHexString(g.ToByteArray()) + "'";
                case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        private static bool SameKey(PrimaryKeyOperation a, PrimaryKeyOperation b) =>
            SameTable(a.Table, b.Table) && a.Columns.SequenceEqual(b.Columns, StringComparer.OrdinalIgnoreCase);

        private static bool IsInteger(PrimitiveTypeKind kind) =>
            kind == PrimitiveTypeKind.Int32 || kind == PrimitiveTypeKind.Int64 || kind == PrimitiveTypeKind.Int16 || kind == PrimitiveTypeKind.Byte;

        private static string Table(string name) => name.Substring(name.LastIndexOf('.') + 1);

        private static bool SameTable(string a, string b) => string.Equals(Table(a), Table(b), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// SQLite index names are database-wide while EF reuses names such as IX_StudentId per table.
        /// </summary>
        private static string IndexName(string table, string name) => Table(table) + "_" + name;

        private static string Q(string identifier) => "[" + identifier.Replace("]", "]]") + "]";
    }
}
